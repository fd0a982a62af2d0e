// Part of SqlServerStandIn, a stand-in for SQL Server (see Program.cs): one client connection. It reads
// TDS messages (PRELOGIN, LOGIN7, SQL batch, RPC sp_executesql, transaction-manager requests), runs the
// statements on PostgreSQL and answers with TDS tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    public class TdsConnection
    {
        // packet types
        private const byte PT_BATCH = 1, PT_RPC = 3, PT_REPLY = 4, PT_ATTN = 6, PT_TRAN = 14, PT_LOGIN = 16, PT_PRELOGIN = 18;
        // tokens
        private const byte TK_COLMETA = 0x81, TK_ERROR = 0xAA, TK_LOGINACK = 0xAD, TK_ROW = 0xD1, TK_ENV = 0xE3;
        private const byte TK_RETSTATUS = 0x79, TK_DONE = 0xFD, TK_DONEPROC = 0xFE, TK_DONEINPROC = 0xFF;
        // DONE status and commands
        private const int DN_MORE = 0x01, DN_ERROR = 0x02, DN_COUNT = 0x10, DN_ATTN = 0x20;
        private const int CMD_SELECT = 0xC1, CMD_OTHER = 0xC3;
        // data types
        private const byte TY_INTN = 0x26, TY_DECN = 0x6A, TY_NUMN = 0x6C, TY_FLTN = 0x6D, TY_DATETIMN = 0x6F;
        private const byte TY_NTEXT = 0x63, TY_VARCHAR = 0xA7, TY_NVARCHAR = 0xE7;
        // Japanese_CI_AS: LCID 0x0411 (code page 932), case, kana and width insensitive
        private static readonly byte[] COLLATION = { 0x11, 0x04, 0xD0, 0x00, 0x00 };
        private static readonly DateTime BASE_DATE = new DateTime( 1900, 1, 1 );
        // T-SQL that PostgreSQL says otherwise: string literals pass, @@IDENTITY, @name parameters
        private static readonly Regex RX_TOKEN = new Regex( @"'(?:[^']|'')*'|@@IDENTITY\b|@(\w+)", RegexOptions.IgnoreCase );
        private static readonly Regex RX_DELETE = new Regex( @"^\s*delete\s+(?!from\b)", RegexOptions.IgnoreCase );

        private TcpClient p_client;
        private NetworkStream p_net;
        private string p_strPg;
        private NpgsqlConnection p_pg;
        private Encoding p_enc932 = Encoding.GetEncoding( 932 );
        private int p_intPacketSize = 4096;
        private long p_lngTranId = 0;
        private bool p_bInTran = false;
        private MemoryStream p_outBuf = new MemoryStream();
        private BinaryWriter w;
        private byte[] p_msg;
        private int p_pos;

        public TdsConnection( TcpClient client, string strPg )
        {
            p_client = client;
            p_net = client.GetStream();
            p_strPg = strPg;
            w = new BinaryWriter( p_outBuf, Encoding.Unicode );
        }

        public void Run()
        {
            try {
                byte type, status;
                while( ReadMessage( out type, out status ) ) {
                    // A reset only rolls back an open transaction and acknowledges the reset. SQL
                    // Server's reset also clears the rest of the session state, such as temporary
                    // tables and SET options. Here that state stays on the PostgreSQL connection.
                    if( ( status & 0x18 ) != 0 ) {
                        /* a pooled connection was taken again: reset it */
                        if( p_bInTran )
                            Pg( "ROLLBACK" );
                        p_bInTran = false;
                        EnvBytes( 18, new byte[0], new byte[0] );
                        }
                    switch( type ) {
                        case PT_PRELOGIN: PreLogin(); break;
                        case PT_LOGIN: Login(); break;
                        case PT_BATCH: SkipHeaders(); Execute( Encoding.Unicode.GetString( p_msg, p_pos, p_msg.Length - p_pos ), null, false ); break;
                        case PT_RPC: Rpc(); break;
                        case PT_TRAN: Transaction(); break;
                        // An attention is only acknowledged. Each request has already run to its
                        // end before the next message is read, whereas SQL Server stops the
                        // request that is running.
                        case PT_ATTN: Done( TK_DONE, DN_ATTN, 0, 0 ); break;
                        default: throw new InvalidDataException( "packet type " + type );
                        }
                    if( p_outBuf.Length > 0 )
                        Send();
                    }
                }
            catch( Exception ex ) {
                Console.Error.WriteLine( "SqlServerStandIn: " + ex.Message );
                }
            finally {
                if( p_pg != null )
                    p_pg.Dispose();
                p_client.Close();
                }
        }

        //
        // packets
        //
        private bool ReadMessage( out byte type, out byte status )
        {
            MemoryStream ms = new MemoryStream();
            byte[] hdr = new byte[8];
            type = 0;
            status = 0;
            bool bFst = true;
            do {
                if( !ReadFull( hdr ) )
                    return( false );
                if( bFst ) {
                    type = hdr[0];
                    status = hdr[1];
                    bFst = false;
                    }
                byte[] body = new byte[( ( hdr[2] << 8 ) | hdr[3] ) - 8];
                if( !ReadFull( body ) )
                    return( false );
                ms.Write( body, 0, body.Length );
                } while( ( hdr[1] & 1 ) == 0 );
            p_msg = ms.ToArray();
            p_pos = 0;
            return( true );
        }

        private bool ReadFull( byte[] buf )
        {
            int n = 0;
            while( n < buf.Length ) {
                int r = p_net.Read( buf, n, buf.Length - n );
                if( r == 0 )
                    return( false );
                n += r;
                }
            return( true );
        }

        private void Send()
        {
            /* the whole reply in one write: Mono's SqlClient stalls on a packet header that comes alone */
            byte[] data = p_outBuf.ToArray();
            MemoryStream ms = new MemoryStream();
            int max = p_intPacketSize - 8;
            byte id = 1;
            int off = 0;
            do {
                int len = Math.Min( max, data.Length - off );
                bool bLast = off + len >= data.Length;
                byte[] hdr = { PT_REPLY, (byte)( bLast ? 1 : 0 ), (byte)( ( len + 8 ) >> 8 ), (byte)( len + 8 ), 0, 0, id++, 0 };
                ms.Write( hdr, 0, 8 );
                ms.Write( data, off, len );
                off += len;
                } while( off < data.Length );
            p_net.Write( ms.GetBuffer(), 0, (int)ms.Length );
            p_outBuf.SetLength( 0 );
        }

        //
        // PRELOGIN and LOGIN7
        //
        private void PreLogin()
        {
            /* VERSION 11.0, ENCRYPTION not supported, INSTOPT ok, THREADID, MARS off */
            byte[][] opts = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int off = opts.Length * 5 + 1;
            for( int ii = 0; ii < opts.Length; ii++ ) {
                w.Write( (byte)ii );
                BigEndian( off );
                BigEndian( opts[ii].Length );
                off += opts[ii].Length;
                }
            w.Write( (byte)0xFF );
            foreach( byte[] opt in opts )
                w.Write( opt );
        }

        /// <summary>
        /// Only the requested packet size is read from LOGIN7. The user name and password are never
        /// checked, so any login succeeds once PostgreSQL opens, unlike SQL Server, which refuses
        /// unknown logins.
        /// </summary>
        private void Login()
        {
            int intSize = BitConverter.ToInt32( p_msg, 8 );
            p_pg = new NpgsqlConnection( p_strPg );
            p_pg.Open();
            EnvStr( 1, p_pg.Database, "master" );
            EnvBytes( 7, COLLATION, new byte[0] );
            EnvStr( 4, intSize.ToString(), p_intPacketSize.ToString() );
            string strProg = "SqlServerStandIn";
            w.Write( TK_LOGINACK );
            w.Write( (ushort)( 10 + strProg.Length * 2 ) );
            w.Write( (byte)1 );
            w.Write( new byte[] { 0x74, 0, 0, 4 } );
            BVarChar( strProg );
            w.Write( new byte[] { 11, 0, 0, 0 } );
            Done( TK_DONE, 0, 0, 0 );
            /* the LOGINACK still goes out in packets of the old size */
            Send();
            p_intPacketSize = intSize;
        }

        //
        // requests
        //
        private void SkipHeaders()
        {
            p_pos = BitConverter.ToInt32( p_msg, 0 );
        }

        /// <summary>
        /// Every RPC is run as sp_executesql, whatever procedure id or name it carries. The first
        /// parameter is the statement, the second (the declarations) is skipped, and the rest
        /// become named values. SQL Server runs the named procedure and sends output parameters
        /// back, which this stub never does.
        /// </summary>
        private void Rpc()
        {
            SkipHeaders();
            int len = U16();
            if( len == 0xFFFF )
                U16(); /* procedure id: 10 is sp_executesql, the only one SqlClient sends here */
            else
                p_pos += len * 2;
            U16(); /* option flags */
            List<object> lst = new List<object>();
            Dictionary<string, object> prms = new Dictionary<string, object>( StringComparer.OrdinalIgnoreCase );
            while( p_pos < p_msg.Length ) {
                string strName = Encoding.Unicode.GetString( p_msg, p_pos + 1, p_msg[p_pos] * 2 );
                p_pos += 1 + p_msg[p_pos] * 2 + 1; /* name, status flags */
                object val = ReadValue();
                if( lst.Count >= 2 )
                    prms[strName.TrimStart( '@' )] = val;
                lst.Add( val );
                }
            Execute( (string)lst[0], prms, true );
        }

        /// <summary>
        /// Only begin, commit and rollback are served, and any other request comes back as an
        /// error. The isolation level carried by a begin request is never read, unlike SQL Server,
        /// which applies it.
        /// </summary>
        private void Transaction()
        {
            SkipHeaders();
            int intReq = U16();
            byte[] tran = BitConverter.GetBytes( p_lngTranId );
            try {
                switch( intReq ) {
                    case 5: /* begin */
                        Pg( "BEGIN" );
                        p_bInTran = true;
                        tran = BitConverter.GetBytes( ++p_lngTranId );
                        EnvBytes( 8, tran, new byte[0] );
                        break;
                    case 7: /* commit */
                    case 8: /* rollback */
                        Pg( intReq == 7 ? "COMMIT" : "ROLLBACK" );
                        p_bInTran = false;
                        EnvBytes( (byte)( intReq == 7 ? 9 : 10 ), new byte[0], tran );
                        break;
                    default:
                        throw new InvalidDataException( "transaction request " + intReq );
                    }
                Done( TK_DONE, 0, 0, 0 );
                }
            catch( Exception ex ) {
                Error( ex );
                Done( TK_DONE, DN_ERROR, 0, 0 );
                }
        }

        private void Pg( string strSql )
        {
            using( NpgsqlCommand cmd = new NpgsqlCommand( strSql, p_pg ) )
                cmd.ExecuteNonQuery();
        }

        //
        // a statement on PostgreSQL
        //
        private void Execute( string strSql, Dictionary<string, object> prms, bool bRpc )
        {
            byte tkDone = bRpc ? TK_DONEINPROC : TK_DONE;
            List<object> lstVal = new List<object>();
            Dictionary<string, int> dicPos = new Dictionary<string, int>( StringComparer.OrdinalIgnoreCase );
            // Only two T-SQL forms are rewritten: @@IDENTITY becomes lastval(), and a delete
            // without FROM gets one. All other T-SQL reaches PostgreSQL unchanged, so it runs only
            // where PostgreSQL accepts the same text.
            string strPg = RX_TOKEN.Replace( strSql, m => {
                if( m.Value[0] == '\'' )
                    return( m.Value );
                if( !m.Groups[1].Success )
                    return( "lastval()" );
                int ipos;
                if( !dicPos.TryGetValue( m.Groups[1].Value, out ipos ) ) {
                    object val;
                    if( prms == null || !prms.TryGetValue( m.Groups[1].Value, out val ) )
                        return( m.Value );
                    lstVal.Add( val );
                    ipos = dicPos[m.Groups[1].Value] = lstVal.Count;
                    }
                return( "$" + ipos );
                } );
            strPg = RX_DELETE.Replace( strPg, "delete from " );
            try {
                using( NpgsqlCommand cmd = new NpgsqlCommand( strPg, p_pg ) ) {
                    foreach( object val in lstVal ) {
                        /* untyped, so that PostgreSQL converts the text as the column needs */
                        cmd.Parameters.Add( new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = ToPgText( val ) } );
                        }
                    using( NpgsqlDataReader rdr = cmd.ExecuteReader() ) {
                        do {
                            if( rdr.FieldCount > 0 )
                                Result( rdr, strSql, tkDone );
                            } while( rdr.NextResult() );
                        int intNum = rdr.RecordsAffected;
                        if( intNum >= 0 )
                            Done( tkDone, DN_COUNT | ( bRpc ? DN_MORE : 0 ), CMD_OTHER, intNum );
                        else if( !bRpc )
                            Done( TK_DONE, 0, 0, 0 );
                        }
                    }
                }
            catch( Exception ex ) {
                Error( ex );
                Done( tkDone, DN_ERROR | ( bRpc ? DN_MORE : 0 ), 0, 0 );
                }
            if( bRpc ) {
                w.Write( TK_RETSTATUS );
                w.Write( 0 );
                Done( TK_DONEPROC, 0, 0, 0 );
                }
        }

        private static object ToPgText( object val )
        {
            if( val == null )
                return( DBNull.Value );
            if( val is DateTime )
                return( ( (DateTime)val ).ToString( "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture ) );
            return( Convert.ToString( val, CultureInfo.InvariantCulture ) );
        }

        private void Error( Exception ex )
        {
            int intNo = 50000;
            PostgresException pe = ex as PostgresException;
            string strMsg = pe != null ? pe.MessageText : ex.Message;
            if( pe != null ) {
                switch( pe.SqlState ) {
                    case PostgresErrorCodes.UniqueViolation: intNo = 2627; break;
                    case PostgresErrorCodes.ForeignKeyViolation: intNo = 547; break;
                    case PostgresErrorCodes.NotNullViolation: intNo = 515; break;
                    }
                }
            string strSrv = "SqlServerStandIn";
            w.Write( TK_ERROR );
            w.Write( (ushort)( 4 + 1 + 1 + 2 + strMsg.Length * 2 + 1 + strSrv.Length * 2 + 1 + 4 ) );
            w.Write( intNo );
            w.Write( (byte)1 );     /* state */
            w.Write( (byte)16 );    /* class: an error the user can mend */
            w.Write( (ushort)strMsg.Length );
            w.Write( Encoding.Unicode.GetBytes( strMsg ) );
            BVarChar( strSrv );
            BVarChar( "" );
            w.Write( 1 );           /* line */
        }

        //
        // a result set: COLMETADATA, ROWs, DONE
        //
        private void Result( NpgsqlDataReader rdr, string strSql, byte tkDone )
        {
            // Column types come from the values, not the schema. Integers become intn, decimals
            // get precision 38 and the largest scale found in the rows, and anything unknown
            // becomes nvarchar(max). SQL Server reports each column's declared type, length,
            // precision and scale. All rows are read before any token is written.
            int cnt = rdr.FieldCount;
            List<object[]> rows = new List<object[]>();
            while( rdr.Read() ) {
                object[] row = new object[cnt];
                rdr.GetValues( row );
                rows.Add( row );
                }
            byte[] types = new byte[cnt];
            byte[] scales = new byte[cnt];
            w.Write( TK_COLMETA );
            w.Write( (ushort)cnt );
            for( int ii = 0; ii < cnt; ii++ ) {
                Type t = rdr.GetFieldType( ii );
                w.Write( 0 );               /* user type */
                w.Write( (ushort)1 );       /* nullable */
                if( t == typeof( int ) || t == typeof( short ) || t == typeof( long ) ) {
                    types[ii] = TY_INTN;
                    scales[ii] = (byte)( t == typeof( long ) ? 8 : 4 );
                    w.Write( TY_INTN );
                    w.Write( scales[ii] );
                    }
                else if( t == typeof( decimal ) ) {
                    types[ii] = TY_DECN;
                    foreach( object[] row in rows ) {
                        if( row[ii] is decimal )
                            scales[ii] = Math.Max( scales[ii], (byte)( ( decimal.GetBits( (decimal)row[ii] )[3] >> 16 ) & 0xFF ) );
                        }
                    w.Write( new byte[] { TY_DECN, 17, 38, scales[ii] } );
                    }
                else if( t == typeof( double ) || t == typeof( float ) ) {
                    types[ii] = TY_FLTN;
                    w.Write( new byte[] { TY_FLTN, 8 } );
                    }
                else if( t == typeof( DateTime ) ) {
                    types[ii] = TY_DATETIMN;
                    w.Write( new byte[] { TY_DATETIMN, 8 } );
                    }
                else {
                    /* everything else as nvarchar(max) */
                    types[ii] = TY_NVARCHAR;
                    w.Write( TY_NVARCHAR );
                    w.Write( (ushort)0xFFFF );
                    w.Write( COLLATION );
                    }
                BVarChar( ColumnName( rdr.GetName( ii ), strSql ) );
                }
            foreach( object[] row in rows ) {
                w.Write( TK_ROW );
                for( int ii = 0; ii < cnt; ii++ )
                    WriteValue( types[ii], scales[ii], row[ii] );
                }
            Done( tkDone, DN_MORE | DN_COUNT, CMD_SELECT, rows.Count );
        }

        // PostgreSQL folds names to lower case; SQL Server keeps them as written, and this schema's are upper case
        private static string ColumnName( string strName, string strSql )
        {
            Match m = Regex.Match( strSql, @"\b" + Regex.Escape( strName ) + @"\b", RegexOptions.IgnoreCase );
            return( m.Success ? m.Value : strName.ToUpperInvariant() );
        }

        private void WriteValue( byte type, byte scale, object val )
        {
            bool bNull = val == null || val is DBNull;
            switch( type ) {
                case TY_INTN:
                    w.Write( bNull ? (byte)0 : scale );
                    if( bNull )
                        break;
                    if( scale == 8 )
                        w.Write( Convert.ToInt64( val ) );
                    else
                        w.Write( Convert.ToInt32( val ) );
                    break;
                case TY_DECN:
                    w.Write( (byte)( bNull ? 0 : 17 ) );
                    if( bNull )
                        break;
                    decimal dec = (decimal)val;
                    BigInteger big = new BigInteger( decimal.Truncate( Math.Abs( dec ) * (decimal)Math.Pow( 10, scale ) ) );
                    byte[] mag = new byte[16];
                    byte[] raw = big.ToByteArray();
                    Array.Copy( raw, mag, Math.Min( raw.Length, 16 ) );
                    w.Write( (byte)( dec < 0 ? 0 : 1 ) );
                    w.Write( mag );
                    break;
                case TY_FLTN:
                    w.Write( (byte)( bNull ? 0 : 8 ) );
                    if( !bNull )
                        w.Write( Convert.ToDouble( val ) );
                    break;
                case TY_DATETIMN:
                    w.Write( (byte)( bNull ? 0 : 8 ) );
                    if( bNull )
                        break;
                    DateTime dt = (DateTime)val;
                    w.Write( ( dt.Date - BASE_DATE ).Days );
                    w.Write( (uint)Math.Min( dt.TimeOfDay.TotalMilliseconds * 0.3, 25919999 ) );
                    break;
                default:
                    if( bNull ) {
                        w.Write( ulong.MaxValue );
                        break;
                        }
                    byte[] data = Encoding.Unicode.GetBytes( Convert.ToString( val, CultureInfo.InvariantCulture ) );
                    w.Write( (ulong)data.Length );
                    if( data.Length > 0 ) {
                        w.Write( data.Length );
                        w.Write( data );
                        }
                    w.Write( 0 );
                    break;
                }
        }

        //
        // a parameter's value as SqlClient sends it
        //
        private object ReadValue()
        {
            byte type = p_msg[p_pos++];
            int len;
            switch( type ) {
                case TY_INTN:
                case TY_DATETIMN:
                    p_pos++; /* max length */
                    len = p_msg[p_pos++];
                    if( len == 0 )
                        return( null );
                    p_pos += len;
                    int at = p_pos - len;
                    if( type == TY_DATETIMN )
                        return( BASE_DATE.AddDays( BitConverter.ToInt32( p_msg, at ) ).AddMilliseconds( Math.Round( BitConverter.ToUInt32( p_msg, at + 4 ) / 0.3 ) ) );
                    return( len == 4 ? BitConverter.ToInt32( p_msg, at ) : (object)BitConverter.ToInt64( p_msg, at ) );
                case TY_NUMN: /* SqlDbType.Decimal */
                    byte scale = p_msg[p_pos + 2];
                    p_pos += 3;
                    len = p_msg[p_pos++];
                    if( len == 0 )
                        return( null );
                    byte[] mag = new byte[len];
                    Array.Copy( p_msg, p_pos + 1, mag, 0, len - 1 );
                    decimal dec = (decimal)new BigInteger( mag ) / (decimal)Math.Pow( 10, scale );
                    dec = p_msg[p_pos] == 0 ? -dec : dec;
                    p_pos += len;
                    return( dec );
                case TY_NVARCHAR:
                case TY_VARCHAR:
                case TY_NTEXT: /* a statement of over 4000 characters */
                    bool bLong = type == TY_NTEXT;
                    int max = bLong ? BitConverter.ToInt32( p_msg, p_pos ) : U16();
                    p_pos += ( bLong ? 4 : 0 ) + 5; /* collation */
                    Encoding enc = type == TY_VARCHAR ? p_enc932 : Encoding.Unicode;
                    byte[] data;
                    if( max == 0xFFFF && !bLong ) {
                        data = ReadPlp();
                        }
                    else {
                        len = bLong ? BitConverter.ToInt32( p_msg, p_pos ) : U16();
                        p_pos += bLong ? 4 : 0;
                        if( len == -1 || ( !bLong && len == 0xFFFF ) )
                            return( null );
                        data = new byte[len];
                        Array.Copy( p_msg, p_pos, data, 0, len );
                        p_pos += len;
                        }
                    return( data == null ? null : enc.GetString( data ) );
                default:
                    throw new InvalidDataException( "parameter type 0x" + type.ToString( "X2" ) );
                }
        }

        private byte[] ReadPlp()
        {
            ulong total = BitConverter.ToUInt64( p_msg, p_pos );
            p_pos += 8;
            if( total == ulong.MaxValue )
                return( null );
            MemoryStream ms = new MemoryStream();
            int len;
            while( ( len = BitConverter.ToInt32( p_msg, p_pos ) ) != 0 ) {
                ms.Write( p_msg, p_pos + 4, len );
                p_pos += 4 + len;
                }
            p_pos += 4;
            return( ms.ToArray() );
        }

        private int U16()
        {
            p_pos += 2;
            return( BitConverter.ToUInt16( p_msg, p_pos - 2 ) );
        }

        //
        // tokens
        //
        private void Done( byte token, int status, int cmd, long count )
        {
            w.Write( token );
            w.Write( (ushort)status );
            w.Write( (ushort)cmd );
            w.Write( count );
        }

        private void EnvStr( byte type, string strNew, string strOld )
        {
            w.Write( TK_ENV );
            w.Write( (ushort)( 3 + ( strNew.Length + strOld.Length ) * 2 ) );
            w.Write( type );
            BVarChar( strNew );
            BVarChar( strOld );
        }

        private void EnvBytes( byte type, byte[] newVal, byte[] oldVal )
        {
            w.Write( TK_ENV );
            w.Write( (ushort)( 3 + newVal.Length + oldVal.Length ) );
            w.Write( type );
            w.Write( (byte)newVal.Length );
            w.Write( newVal );
            w.Write( (byte)oldVal.Length );
            w.Write( oldVal );
        }

        private void BVarChar( string str )
        {
            w.Write( (byte)str.Length );
            w.Write( Encoding.Unicode.GetBytes( str ) );
        }

        private void BigEndian( int n )
        {
            w.Write( (byte)( n >> 8 ) );
            w.Write( (byte)n );
        }
    }
}
