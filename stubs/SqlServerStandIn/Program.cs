// SqlServerStandIn: a stand-in for SQL Server, not SQL Server. SQL Server cannot be had here, so this small
// server speaks the server side of TDS 7.4 as far as Mono's SqlClient uses it for ralvatecCommCls, and hands
// each statement on to PostgreSQL (the schema in ralvatecCommCls/sql). One TDS connection is one
// PostgreSQL connection.
//   usage: SqlServerStandIn [port] [postgres connection string]
//   (or STANDIN_PORT and STANDIN_PG; defaults 1433 and the README's database)
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main( string[] args )
        {
            Encoding.RegisterProvider( CodePagesEncodingProvider.Instance );
            string strPort = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable( "STANDIN_PORT" ) ?? "1433";
            string strPg = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable( "STANDIN_PG" )
                ?? "Host=127.0.0.1;Username=est;Password=est;Database=est";
            TcpListener listener = new TcpListener( IPAddress.Loopback, int.Parse( strPort ) );
            listener.Start();
            Console.WriteLine( "SqlServerStandIn listening on 127.0.0.1:" + strPort );
            while( true ) {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run( () => new TdsConnection( client, strPg ).Run() );
                }
        }
    }
}
