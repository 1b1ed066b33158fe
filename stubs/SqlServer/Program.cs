// SQL Server stand-in (not SQL Server): a small TDS 7.4 listener on 127.0.0.1 that hands every statement
// of the POS programs on to PostgreSQL. Each TDS connection gets its own PostgreSQL connection, logged in with
// the SQL login's user, password and database. Written from the MS-TDS documentation for what these clients send.
// Usage: dotnet SqlServerStandIn.dll [port] [postgresHost]
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 14330;
            var postgresHost = args.Length > 1 ? args[1] : "127.0.0.1";
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, PostgreSQL at {1}", port, postgresHost);
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => new TdsSession(client, postgresHost).Run());
            }
        }
    }
}
