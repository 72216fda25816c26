using System;
using System.IO;
using DRAROTEC.BancaDati.Update.Client;
using Xunit;

namespace VehiclesDbUpdateClientApp.Tests
{
    /// <summary>
    /// Tests in one xunit collection don't run in parallel, which these need since they share the
    /// database and folders.
    /// </summary>
    [Collection("stand-ins")]
    public class DatabaseUpdateTests
    {
        private readonly StandIns standIns;

        public DatabaseUpdateTests(StandIns standIns)
        {
            this.standIns = standIns;
            standIns.Reset();
            StandIns.Execute("INSERT INTO parti (par_cod, par_descr) VALUES (1, 'uno')");
        }

        /// <summary>Publishes N_usvdu.7z: N_usvdu/N_usvdu.sql with the given lines, then NewWus and F3d.</summary>
        private void PublishDatabaseUpdate(int number, string suffix = "", params string[] sqlLines)
        {
            string folder = Path.Combine(standIns.WorkFolder, number + "_usvdu");
            Directory.CreateDirectory(Path.Combine(folder, "NewWus"));
            Directory.CreateDirectory(Path.Combine(folder, "F3d"));
            // Given SQL lines replace the default pair, which sets part 1's description to
            // 'versione N' and the version to N; the suffix, such as _enc, names both the SQL file
            // and the archive.
            File.WriteAllLines(Path.Combine(folder, number + "_usvdu" + suffix + ".sql"), sqlLines.Length > 0 ? sqlLines : new[]
            {
                String.Format("UPDATE parti SET par_descr = 'versione {0}' WHERE par_cod = 1", number),
                String.Format("UPDATE [version] SET [version] = {0}", number)
            });
            File.WriteAllText(Path.Combine(folder, "NewWus", "wus" + number + ".dat"), "wus " + number);
            File.WriteAllText(Path.Combine(folder, "F3d", "f3d" + number + ".dat"), "f3d " + number);
            standIns.Publish(number + "_usvdu" + suffix + ".7z", number + "_usvdu");
        }

        private static VehiclesDbUpdateClient NewClient()
        {
            // Tests take one client per step, so downloadedUpdates and installedDatabaseUpdates
            // show only that step's work.
            return new VehiclesDbUpdateClient { log = new Log() };
        }

        [Fact]
        public void DownloadFetchesEachPublishedVersion()
        {
            PublishDatabaseUpdate(2);
            PublishDatabaseUpdate(3);
            Assert.False(VehiclesDbUpdateClient.HaveDatabaseUpdatesBeenDownloaded());

            VehiclesDbUpdateClient client = NewClient();
            client.DownloadDatabaseUpdates();

            Assert.Equal(new[] { 2, 3 }, client.downloadedUpdates);
            Assert.Equal(File.ReadAllBytes(Path.Combine(standIns.PublishedFolder, "3_usvdu.7z")),
                File.ReadAllBytes(Path.Combine(standIns.DownloadFolder, "3_usvdu.7z")));
            Assert.True(VehiclesDbUpdateClient.HaveDatabaseUpdatesBeenDownloaded());
            // The version is still 1: downloading installs nothing.
            Assert.Equal(1, StandIns.Scalar("SELECT TOP 1 version FROM [version]"));
        }

        [Fact]
        public void UpdateInstallsTheDownloadedVersions()
        {
            PublishDatabaseUpdate(2);
            PublishDatabaseUpdate(3);
            NewClient().DownloadDatabaseUpdates();

            // A client other than the downloader installs, so Update works from the archives on
            // disk, not from the downloading client's lists.
            VehiclesDbUpdateClient client = NewClient();
            client.Update();

            Assert.Equal(new[] { 2, 3 }, client.installedDatabaseUpdates);
            Assert.Equal(3, StandIns.Scalar("SELECT TOP 1 version FROM [version]"));
            Assert.Equal("versione 3", StandIns.Scalar("SELECT par_descr FROM parti WHERE par_cod = 1"));
            // Each archive's NewWus and F3d folders land under BancaDatiPath: wus2 comes from
            // version 2, f3d3 from version 3, and the description ends as version 3 set it.
            Assert.Equal("wus 2", File.ReadAllText(Path.Combine(standIns.BancaDatiPath, "NewWus", "wus2.dat")));
            Assert.Equal("f3d 3", File.ReadAllText(Path.Combine(standIns.BancaDatiPath, "F3d", "f3d3.dat")));
        }

        [Fact]
        public void DownloadAndInstallTogetherLeaveNoUpdates()
        {
            PublishDatabaseUpdate(2);
            VehiclesDbUpdateClient client = NewClient();
            Assert.True(client.ExistDatabaseUpdates());

            client.DownloadDatabaseUpdates();
            client.Update();

            Assert.Equal(new[] { 2 }, client.downloadedUpdates);
            Assert.Equal(new[] { 2 }, client.installedDatabaseUpdates);
            // Once 2 is installed, a new client finds nothing left to fetch.
            Assert.False(NewClient().ExistDatabaseUpdates());
        }

        [Fact]
        public void MissingRemoteArchiveIsLoggedAndThrown()
        {
            PublishDatabaseUpdate(3);

            // With 3 published but not 2, the archive between the database's version 1 and 3 is
            // missing on the server; the WebException is logged, then rethrown.
            Assert.ThrowsAny<System.Net.WebException>(() => NewClient().DownloadDatabaseUpdates());
            Assert.Contains("Eccezione - funzione: DownloadUpdate", StandIns.LogText());
        }

        [Fact]
        public void InstallStopsAtALocalArchiveOfAnotherSize()
        {
            PublishDatabaseUpdate(2);
            PublishDatabaseUpdate(3);
            NewClient().DownloadDatabaseUpdates();
            // One extra byte makes the local archive for 3 differ in size from the published one.
            File.AppendAllText(Path.Combine(standIns.DownloadFolder, "3_usvdu.7z"), "x");

            VehiclesDbUpdateClient client = NewClient();
            client.Update();

            // Version 2 installs, then the install stops at 3 and the database stays at 2.
            Assert.Equal(new[] { 2 }, client.installedDatabaseUpdates);
            Assert.Equal(2, StandIns.Scalar("SELECT TOP 1 version FROM [version]"));
            Assert.Contains("dimensioni diverse", StandIns.LogText());
        }

        [Fact]
        public void DatabaseWithoutVersionIsLeftAlone()
        {
            PublishDatabaseUpdate(2);
            // Without [version] the client cannot read the database's version; it logs this and
            // neither downloads nor installs, and no exception escapes.
            StandIns.Execute("DROP TABLE [version]");
            try
            {
                VehiclesDbUpdateClient client = NewClient();
                client.DownloadDatabaseUpdates();
                client.Update();

                Assert.Empty(client.downloadedUpdates);
                Assert.Empty(client.installedDatabaseUpdates);
                Assert.Contains("MyDatabaseVersion() Eccezione", StandIns.LogText());
            }
            finally
            {
                // The table is recreated so the shared database keeps its schema for later tests.
                StandIns.Execute("CREATE TABLE [version] ([version] INT NOT NULL)");
            }
        }

        [Fact]
        public void FailingSqlLineIsLoggedWithItsNumberAndThrown()
        {
            // The first line succeeds and the second names a table that does not exist.
            PublishDatabaseUpdate(2, "", "UPDATE [version] SET [version] = 2", "UPDATE tabella_inesistente SET x = 1");
            VehiclesDbUpdateClient client = NewClient();
            client.DownloadDatabaseUpdates();

            Assert.ThrowsAny<Exception>(() => client.Update());
            Assert.Contains("errore eseguendo la linea n. 2", StandIns.LogText());
            // Version 2 is not counted as installed, though its first line ran.
            Assert.Empty(client.installedDatabaseUpdates);
        }

        [Fact]
        public void EncryptedDatabaseNeedsItsKeyAndTakesTheEncryptedArchives()
        {
            // The three _enc columns make the database an encrypted one for the client.
            StandIns.Execute("ALTER TABLE parti ADD par_cod_costr_enc VARBINARY(256)");
            StandIns.Execute("ALTER TABLE parti ADD par_descr_enc VARBINARY(256)");
            StandIns.Execute("ALTER TABLE parti ADD par_prezzo_enc VARBINARY(256)");
            try
            {
                PublishDatabaseUpdate(2, "_enc");
                // With no key_bancadati2 key in the database, both download and install fail.
                Assert.ThrowsAny<Exception>(() => NewClient().DownloadDatabaseUpdates());
                Assert.ThrowsAny<Exception>(() => NewClient().Update());

                StandIns.Execute("CREATE SYMMETRIC KEY key_bancadati2 WITH ALGORITHM = AES_256 ENCRYPTION BY PASSWORD = 'chiave'");
                VehiclesDbUpdateClient client = NewClient();
                client.DownloadDatabaseUpdates();
                client.Update();

                Assert.Equal(new[] { 2 }, client.installedDatabaseUpdates);
                Assert.Equal(2, StandIns.Scalar("SELECT TOP 1 version FROM [version]"));
            }
            finally
            {
                // The columns and the key are dropped so later tests get the plain schema back.
                StandIns.Execute("ALTER TABLE parti DROP COLUMN par_cod_costr_enc");
                StandIns.Execute("ALTER TABLE parti DROP COLUMN par_descr_enc");
                StandIns.Execute("ALTER TABLE parti DROP COLUMN par_prezzo_enc");
                StandIns.Execute("DROP SYMMETRIC KEY key_bancadati2");
            }
        }
    }
}
