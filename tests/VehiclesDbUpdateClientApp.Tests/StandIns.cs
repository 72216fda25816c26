/*
 * Starts, for the whole test collection, three servers: a TdsServer on the port in the BancaDati
 * connection string, loaded from BancaDati.sql; the web service at the first client endpoint,
 * serving PublishedFolder; and vsftpd rooted at the ftp folder. Tests call Reset first, set up
 * data through Execute and Publish, and read results through Scalar and LogText. Dispose stops the
 * servers in reverse order of starting and removes the tree. Test parallelization is turned off
 * for the assembly, since all tests share these servers, tables and one log file.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VehiclesDbUpdateClientApp.Tests
{
    /// <summary>
    /// Starts the stand-ins at the addresses App.config names - the SQL Server stand-in, the update
    /// web service stand-in and vsftpd - over a fresh test-data folder, where the build points
    /// downloadFolder and BancaDatiPath.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        /// <summary>
        /// Publish passes this to 7z as its -p option for the encrypted part archives.
        /// </summary>
        public const string ArchivePassword = "ARCHIVE_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// All generated data sits under test-data in the test binaries folder.
        /// </summary>
        private readonly string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-data");
        private readonly TdsServer sqlServer;
        private readonly ServiceHost webService;
        private readonly Process ftpServer;

        public StandIns()
        {
            // Removes any tree left by an earlier run, so each run starts empty.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            string ftpRoot = Path.Combine(root, "ftp");
            // The published folder lies under the FTP root, so vsftpd and the web service both see
            // every archive Publish writes.
            PublishedFolder = Path.Combine(ftpRoot, ConfigurationManager.AppSettings["ftpServerFolder"]);
            // DownloadFolder and BancaDatiPath are used as configured, not combined with root.
            DownloadFolder = ConfigurationManager.AppSettings["downloadFolder"];
            BancaDatiPath = ConfigurationManager.AppSettings["BancaDatiPath"];
            WorkFolder = Path.Combine(root, "work");
            // This empty folder is given to vsftpd as its secure_chroot_dir.
            string emptyFolder = Path.Combine(root, "empty");
            foreach (string folder in new[] { PublishedFolder, DownloadFolder, BancaDatiPath, WorkFolder, emptyFolder })
                Directory.CreateDirectory(folder);

            var sql = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["BancaDati"].ConnectionString);
            // The port is the text after the comma in Data Source, so "host,14330" gives 14330. A
            // Data Source with no comma throws IndexOutOfRangeException here.
            sqlServer = new TdsServer(int.Parse(sql.DataSource.Split(',')[1]), Path.Combine(root, "BancaDati.db"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BancaDati.sql"));
            sqlServer.Start();

            var client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            // Only the first endpoint in system.serviceModel/client is used as the service
            // address.
            webService = VehiclesDbUpdateWebServiceStandIn.VehiclesDbUpdateWebService.Start(client.Endpoints[0].Address.ToString(), PublishedFolder);

            int ftpPort = new Uri(ConfigurationManager.AppSettings["ftpServer"]).Port;
            string conf = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vsftpd.conf");
            // anon_root sends anonymous logins to ftpRoot, and the -o options override the
            // matching settings in vsftpd.conf.
            ftpServer = Process.Start(new ProcessStartInfo("vsftpd",
                String.Format("{0} -olisten_port={1} -oanon_root={2} -osecure_chroot_dir={3}", conf, ftpPort, ftpRoot, emptyFolder))
            { UseShellExecute = false });
            // Process.Start does not wait for vsftpd to listen, so the half-second sleep gives it
            // time before the first test connects.
            System.Threading.Thread.Sleep(500);
        }

        public string PublishedFolder { get; private set; }
        public string DownloadFolder { get; private set; }
        public string BancaDatiPath { get; private set; }
        public string WorkFolder { get; private set; }

        /// <summary>Empties the folders and the tables, and sets the database at version 1.</summary>
        public void Reset()
        {
            foreach (string folder in new[] { PublishedFolder, DownloadFolder, BancaDatiPath, WorkFolder })
            {
                // Download and BancaDati folders are emptied too, so no file from an earlier test
                // remains.
                Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
            }
            // The tables are emptied and the version set back to 1, and each test then inserts its
            // own rows.
            Execute("DELETE FROM aggiornamenti; DELETE FROM parti; DELETE FROM [version]; INSERT INTO [version] VALUES (1)");
            // The log sits in the current directory, the same relative path LogText reads.
            File.Delete("VehiclesDbUpdateClientApp.log");
        }

        public static int Execute(string sql)
        {
            // A new connection is opened for each call, so each statement runs on its own. The
            // return value is the count of affected rows.
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["BancaDati"].ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["BancaDati"].ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                // ExecuteScalar gives the first column of the first row, null when there are no
                // rows, and DBNull.Value for a NULL value.
                return command.ExecuteScalar();
            }
        }

        public static string LogText()
        {
            // Returns an empty string when no log has been written, so a Contains check fails
            // rather than throws.
            return File.Exists("VehiclesDbUpdateClientApp.log") ? File.ReadAllText("VehiclesDbUpdateClientApp.log") : "";
        }

        /// <summary>Packs the given file or folder of WorkFolder into a 7z archive in the published folder.</summary>
        public void Publish(string archiveName, string content, string password = null)
        {
            string archive = Path.Combine(PublishedFolder, archiveName);
            // Removing an old archive first keeps 7z's "a" command from adding to it.
            File.Delete(archive);
            // With a password the arguments read: a -bd -p<password> "<published>/11.iup.7z"
            // "11.iup.txt". -bd turns off the progress display, and content is resolved against
            // WorkingDirectory.
            var psi = new ProcessStartInfo("7z", String.Format("a -bd {0}\"{1}\" \"{2}\"", password == null ? "" : "-p" + password + " ", archive, content))
            {
                WorkingDirectory = WorkFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(psi))
            {
                // Output is read to the end before waiting, so 7z cannot block on a full pipe.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A failed pack fails the calling test at once.
                Assert.Equal(0, process.ExitCode);
            }
        }

        public void Dispose()
        {
            // vsftpd is stopped only if it is still running.
            if (!ftpServer.HasExited)
                ftpServer.Kill();
            webService.Close();
            sqlServer.Stop();
            // The tree is deleted last, after all three servers have been stopped.
            Directory.Delete(root, true);
        }
    }

    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
    }
}
