// Stand-in for SQL Server (not to be had on these machines): listens for TDS on 127.0.0.1 and
// keeps the data in a SQLite file. Usage: SqlServerStandIn.exe PORT DATABASE_FILE [SCHEMA_SCRIPT]
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe PORT DATABASE_FILE [SCHEMA_SCRIPT]");
                Environment.Exit(2);
            }
            var server = new TdsServer(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : null);
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, data in {1}", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
