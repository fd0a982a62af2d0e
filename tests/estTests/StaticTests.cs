/*
 * Calls estComCls's static conversions and checks, and clsCrypt, directly without any request. It
 * pins the output each one gives for typical, empty and null input.
 */
using System;
using System.Data;
using System.Drawing;
using ralvatecCommCls;
using Xunit;

namespace estTests
{
    // estComCls's conversions and clsCrypt, called as a page calls them
    public class StaticTests
    {
        [Fact]
        public void ToStrFormatsByType()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add( "N" );
            dt.Rows.Add( "12345" );
            // Reads row 0, column N of the table and formats it with type 2, which groups
            // thousands: "12345" becomes "12,345".
            Assert.Equal( "12,345", estComCls.ToStr( dt, 0, "N", 2 ) );
            // The second argument picks the format: 1 gives plain digits, 3 groups thousands, 4
            // keeps up to two decimals (1234.567 becomes 1234.57), and 2 groups thousands and
            // rounds to a whole number (1234.5 becomes 1,235).
            Assert.Equal( "1234", estComCls.ToStr( 1234, 1 ) );
            Assert.Equal( "1,234", estComCls.ToStr( 1234, 3 ) );
            Assert.Equal( "1234.57", estComCls.ToStr( 1234.567, 4 ) );
            Assert.Equal( "1,235", estComCls.ToStr( 1234.5, 2 ) );
            Assert.Equal( "1.5", estComCls.ToStr( (object)"1.5", 4 ) );
            // DBNull formats as "0" rather than as an empty string.
            Assert.Equal( "0", estComCls.ToStr( (object)DBNull.Value, 1 ) );
        }

        [Fact]
        public void NumbersConvertAndNullsReadAsZero()
        {
            // Commas are removed before parsing. Empty text and null give 0, and a boxed long is
            // accepted.
            Assert.Equal( 1234, estComCls.ToInt( "1,234" ) );
            Assert.Equal( 0, estComCls.ToInt( "" ) );
            Assert.Equal( 0, estComCls.ToInt( (object)null ) );
            Assert.Equal( 42, estComCls.ToInt( (object)42L ) );
            Assert.Equal( -1.5, estComCls.ToDouble( "-1.5" ) );
            Assert.Equal( 0, estComCls.ToDouble( "" ) );
            Assert.Equal( 0m, estComCls.ToDecimal( DBNull.Value ) );
            Assert.Equal( 2.25m, estComCls.ToDecimal( "2.25" ) );
            // Only the first numeric run survives, with its sign, commas and point; the later 9 is
            // dropped. Text with no digits gives "".
            Assert.Equal( "-1,234.5", estComCls.TrimNum( "約-1,234.5円と9" ) );
            Assert.Equal( "", estComCls.TrimNum( "なし" ) );
            // Negative values map to red, and zero to black.
            Assert.Equal( Color.Red, estComCls.ToColorRed( -1 ) );
            Assert.Equal( Color.Black, estComCls.ToColorRed( 0 ) );
        }

        [Fact]
        public void FlagsConvertBothWays()
        {
            Assert.Equal( 1, estComCls.BtoI( true ) );
            Assert.Equal( 0, estComCls.notBtoI( true ) );
            Assert.False( estComCls.ItoB( 0 ) );
            // Any nonzero value reads as true, including negative ones.
            Assert.True( estComCls.ItoB( -3 ) );
            Assert.True( estComCls.notItoB( 0 ) );
            Assert.True( estComCls.CtoB( "1" ) );
            Assert.True( estComCls.CtoB( "true" ) );
            Assert.False( estComCls.CtoB( "0" ) );
            Assert.False( estComCls.CtoB( DBNull.Value ) );
            Assert.Equal( "1", estComCls.BtoC( true ) );
            Assert.Equal( "0", estComCls.BtoC( false ) );
        }

        [Fact]
        public void HtmlNullAndTableChecks()
        {
            // Escapes markup and adds <br> before each CRLF while keeping the CRLF itself.
            Assert.Equal( "&lt;a&gt;<br>\r\nb", estComCls.ToHtml( "<a>\r\nb" ) );
            Assert.True( estComCls.IsNull( null ) );
            Assert.True( estComCls.IsNull( DBNull.Value ) );
            Assert.True( estComCls.IsNull( "" ) );
            Assert.False( estComCls.IsNull( 0 ) );
            DataTable dt = new DataTable();
            Assert.False( estComCls.IsValidDT( null ) );
            // A table with no rows counts as invalid, just like null.
            Assert.False( estComCls.IsValidDT( dt ) );
            dt.Columns.Add( "A" );
            dt.Rows.Add( "x" );
            Assert.True( estComCls.IsValidDT( dt ) );
        }

        // clsCrypt
        [Fact]
        public void CryptEncodesDecodesAndHashes()
        {
            clsCrypt crypt = new clsCrypt( "見積鍵2026" );
            byte[] enc = crypt.DesEncode( "見積もり" );
            // The test expects a 16-byte output for this input, a round trip back to the same
            // text, and different bytes under a different key.
            Assert.Equal( 16, enc.Length );
            Assert.Equal( "見積もり", crypt.DesDecode( enc ) );
            Assert.NotEqual( enc, new clsCrypt( "別の鍵2026" ).DesEncode( "見積もり" ) );
            clsCrypt crypt8 = new clsCrypt( "abcdefgh" );
            // An 8-character key must also round-trip.
            Assert.Equal( "見積もり", crypt8.DesDecode( crypt8.DesEncode( "見積もり" ) ) );
            // MD5 comes back as lowercase hex, and empty input gives "" rather than the hash of
            // nothing.
            Assert.Equal( "ce1473cf80c6b3fda8e3dfc006adc315", crypt.Md5EncodeStr( "abc" ) );
            Assert.Equal( "", crypt.Md5EncodeStr( "" ) );
        }
    }
}
