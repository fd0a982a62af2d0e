/*
 * Checks what PageEx does for a request. With a live session it runs the page's Load, writes the
 * footer-clearing script and sends a no-cache header. Without a session, or when the level fails
 * ReqLvl, it answers 302 before Load. The clrFMsg and NoCache flags switch off the script and the
 * header.
 */
using Xunit;

namespace estTests
{
    // PageEx guards a page
    public class PageExTests
    {
        [Fact]
        public void LiveSessionRunsThePageWithCComAndFooterClearing()
        {
            SiteRequest req = TestPage.Run( p => Assert.NotNull( p.cCom ) );
            Assert.True( TestPage.JobRan );
            Assert.Equal( 200, req.Status );
            Assert.Contains( "getElementById('MsgID').innerHTML = '&nbsp'", req.Body.ToString() );
            Assert.Contains( "no-cache", req.Headers["Cache-Control"] );
        }

        [Fact]
        public void NoSessionGoesToTimeOutPage()
        {
            // With Setup cleared, no session values are written, so the page has no login.
            TestPage.Setup = null;
            TestPage.JobRan = false;
            SiteRequest req = SiteRequest.Get( "test.aspx" );
            Assert.Equal( 302, req.Status );
            Assert.EndsWith( "estTimeOutErr.htm", req.Headers["Location"] );
            Assert.False( TestPage.JobRan );
        }

        [Theory]
        [InlineData( 6, 4, true )]
        [InlineData( 6, 1, false )]
        [InlineData( 5, 5, true )]
        [InlineData( 4, 5, false )]
        [InlineData( 0, 0, true )]
        public void ReqLvlIsABitMaskOfTheSessionLevel( int intLvl, int intReq, bool bPass )
        {
            // Passes only when every bit of ReqLvl is set in the session level. For example, 6 & 4
            // = 4 passes, 6 & 1 = 0 fails, 4 & 5 = 4 is not 5 and fails, and a ReqLvl of 0 always
            // passes.
            SiteRequest req = TestPage.Run( p => { }, intLvl, "G1", p => p.ReqLvl = intReq );
            Assert.Equal( bPass, TestPage.JobRan );
            if( !bPass ) {
                Assert.Equal( 302, req.Status );
                Assert.EndsWith( "estUserLvlErr.htm", req.Headers["Location"] );
                }
        }

        [Fact]
        public void ClrFMsgAndNoCacheCanBeTurnedOff()
        {
            SiteRequest req = TestPage.Run( p => { }, 13, "G1", p => { p.clrFMsg = false; p.NoCache = false; } );
            Assert.True( TestPage.JobRan );
            Assert.DoesNotContain( "MsgID", req.Body.ToString() );
            // Holds either when the header is absent or when it lacks no-cache.
            Assert.False( req.Headers.ContainsKey( "Cache-Control" ) && req.Headers["Cache-Control"].Contains( "no-cache" ) );
        }
    }
}
