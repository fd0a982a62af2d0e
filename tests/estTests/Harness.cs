/*
 * Runs this assembly's xUnit tests inside an ASP.NET application domain hosted on the site
 * directory, and lets those tests send requests to the site and read the responses in the same
 * process. Main creates a Runner in the hosted domain, and the Runner runs every test there. A
 * test calls TestPage.Run, which fills TestPage's static Setup and Job. SiteRequest.Get then sends
 * test.aspx through HttpRuntime and waits for the request to end. The page's OnInit runs Setup and
 * attaches Job to Load, keeping any exception for Run to rethrow. That shared static state relies
 * on tests running one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using ralvatecCommCls;
using Xunit;
using Xunit.Runners;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace estTests
{
    // Starts Mono's ASP.NET runtime on site/ (this program sits in site/bin) and runs the tests inside it
    public static class Program
    {
        public static int Main( string[] args )
        {
            // The assembly sits in site/bin, so the first call gives the bin directory and the
            // second gives its parent: .../site/bin/estTests.exe becomes .../site/bin, then
            // .../site.
            string strSite = Path.GetDirectoryName( Path.GetDirectoryName( typeof( Program ).Assembly.Location ) );
            // The host creates the Runner inside the new application domain and returns a proxy to
            // it, which is why Runner derives from MarshalByRefObject.
            Runner runner = (Runner)ApplicationHost.CreateApplicationHost( typeof( Runner ), "/", strSite );
            return( runner.Run() );
        }
    }

    public class Runner : MarshalByRefObject
    {
        public int Run()
        {
            int intPass = 0, intFail = 0;
            ManualResetEvent done = new ManualResetEvent( false );
            // Without an app domain of their own, the tests run in this hosted domain, where
            // HttpRuntime can process the requests that SiteRequest sends.
            using( AssemblyRunner ar = AssemblyRunner.WithoutAppDomain( typeof( Runner ).Assembly.Location ) ) {
                ar.OnTestPassed = info => { intPass++; };
                ar.OnTestFailed = info => {
                    intFail++;
                    Console.WriteLine( "FAIL " + info.TestDisplayName + ": " + info.ExceptionMessage + "\n" + info.ExceptionStackTrace );
                    };
                ar.OnExecutionComplete = info => done.Set();
                ar.Start();
                // The completion event fires before the runner reports Idle, so the loop waits for
                // Idle before the using block disposes the runner.
                done.WaitOne();
                while( ar.Status != AssemblyRunnerStatus.Idle )
                    Thread.Sleep( 50 );
                }
            Console.WriteLine( intPass + " passed, " + intFail + " failed" );
            // Returns 1 on any failure and also when nothing passed, so a run that found no tests
            // counts as failed; 0 passed and 0 failed gives 1.
            return( intFail > 0 || intPass == 0 ? 1 : 0 );
        }
    }

    // One request to the test site, answered in this process
    public class SiteRequest : SimpleWorkerRequest
    {
        /// <summary>
        /// EndOfRequest sets this, and Get waits on it, so status, headers and body are complete
        /// before a test reads them.
        /// </summary>
        private ManualResetEvent p_done = new ManualResetEvent( false );
        /// <summary>
        /// Stays 200 unless the runtime sends another status, such as 302 for a redirect.
        /// </summary>
        public int Status = 200;
        /// <summary>
        /// Case-insensitive, so tests can look up Cache-Control or Location in any casing; a header
        /// sent twice keeps its last value.
        /// </summary>
        public Dictionary<string, string> Headers = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
        public StringWriter Body;

        /// <summary>
        /// The query string is empty, and the response body is written into sw, which tests read
        /// back through Body.
        /// </summary>
        private SiteRequest( string strPage, StringWriter sw ) : base( strPage, "", sw )
        {
            Body = sw;
        }

        public static SiteRequest Get( string strPage )
        {
            SiteRequest req = new SiteRequest( strPage, new StringWriter() );
            HttpRuntime.ProcessRequest( req );
            req.p_done.WaitOne();
            return( req );
        }

        // a current browser, so that pages render their uplevel script
        public override string GetKnownRequestHeader( int index )
        {
            // Only the user agent is replaced; every other known header comes from the base
            // request.
            return( index == HeaderUserAgent ? "Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0 Safari/537.36" : base.GetKnownRequestHeader( index ) );
        }

        public override void SendStatus( int statusCode, string statusDescription )
        {
            Status = statusCode;
        }

        public override void SendKnownResponseHeader( int index, string value )
        {
            // Turns the header index into its name, so tests can look headers up by name.
            Headers[GetKnownResponseHeaderName( index )] = value;
        }

        public override void EndOfRequest()
        {
            base.EndOfRequest();
            p_done.Set();
        }
    }

    // The page a test runs its job in: a PageEx, as a site's pages are
    public class TestPage : obsaTo.PageEx, IRequiresSessionState
    {
        /// <summary>
        /// The port comes from the environment variable when it is set, and is 1433 otherwise.
        /// </summary>
        public static readonly string ConnStr = "Data Source=127.0.0.1," +
            ( Environment.GetEnvironmentVariable( "STANDIN_PORT" ) ?? "1433" ) + ";User ID=est;Password=est";
        /// <summary>
        /// These are static because the runtime creates the page itself; a test sets them before
        /// the request and reads them after it.
        /// </summary>
        public static Action<TestPage> Setup;
        public static Action<TestPage> Job;
        public static bool JobRan;
        private static Exception p_jobErr;
        public HtmlForm Form1 = new HtmlForm();

        protected override void OnInit( EventArgs e )
        {
            Form1.ID = "Form1";
            Controls.Add( Form1 );
            // The application settings and Setup run before base.OnInit, so the connection string,
            // the session values and any ReqLvl are already in place when PageEx's own init runs.
            Application[estC.APP_CONNSTR] = ConnStr;
            Application[estC.APP_FUNCUSER] = "dbo";
            if( Setup != null )
                Setup( this );
            // The job runs only if the page reaches Load, so a redirect by PageEx leaves JobRan
            // false. An exception is stored rather than thrown, so Run can hand it to the test
            // instead of the request ending in an error response.
            Load += ( s, a ) => {
                JobRan = true;
                try { Job( this ); }
                catch( Exception ex ) { p_jobErr = ex; }
                };
            base.OnInit( e );
        }

        // A request whose session holds the level and group; the job runs at the page's Load
        public static SiteRequest Run( Action<TestPage> job, int intLvl = 13, string strGrp = "G1", Action<TestPage> setup = null )
        {
            Setup = p => {
                p.Session[estC.LOGIN_USERLVL] = intLvl;
                p.Session[estC.LOGIN_USERGRP] = strGrp;
                if( setup != null )
                    setup( p );
                };
            Job = job;
            JobRan = false;
            p_jobErr = null;
            SiteRequest req = SiteRequest.Get( "test.aspx" );
            // The page's exception becomes the inner exception, so its stack trace shows in the
            // test failure.
            if( p_jobErr != null )
                throw new Exception( "in the page: " + p_jobErr.Message, p_jobErr );
            // A custom setup may make PageEx redirect, as the ReqLvl tests expect, so only a run
            // without one is required to reach Load.
            if( setup == null )
                Assert.True( JobRan, "the page's Load did not run" );
            return( req );
        }

        // The job's estComCls
        public static void Com( Action<estComCls> job, int intLvl = 13, string strGrp = "G1" )
        {
            Run( p => job( p.cCom ), intLvl, strGrp );
        }
    }

    // An ItemTemplate that adds one control
    public class Tpl : ITemplate
    {
        /// <summary>
        /// InstantiateIn calls this once per item, so each row gets its own new control, not a
        /// shared one.
        /// </summary>
        private Func<Control> p_make;

        public Tpl( Func<Control> make )
        {
            p_make = make;
        }

        public void InstantiateIn( Control container )
        {
            container.Controls.Add( p_make() );
        }
    }
}
