/*
 * Tests VehiclesDbUpdateClient.UpdateParts against the shared StandIns fixture. Each test
 * publishes encrypted 7z archives of pipe-separated part lines and appends a catalogue line for
 * each. It then runs one update and reads back the parti and aggiornamenti tables, the download
 * folder and the log. Every update number is published twice, as iup and fup, and Filler makes one
 * variant large, so that each test expects the smaller variant to be installed.
 */
using System;
using System.IO;
using System.Linq;
using DRAROTEC.BancaDati.Update;
using DRAROTEC.BancaDati.Update.Client;
using Xunit;

namespace VehiclesDbUpdateClientApp.Tests
{
    /// <summary>
    /// Joining this collection makes xUnit pass every test the single StandIns instance, so the
    /// servers start only once for all tests in the collection.
    /// </summary>
    [Collection("stand-ins")]
    public class PartsUpdateTests
    {
        private readonly StandIns standIns;
        /// <summary>
        /// The fixed seed 7 makes the filler letters the same on every run, so archive contents and
        /// test outcomes repeat.
        /// </summary>
        private readonly Random random = new Random(7);

        public PartsUpdateTests(StandIns standIns)
        {
            this.standIns = standIns;
            // xUnit builds a new instance for each test, so this reset and seeding run before
            // every test. Parts 1 to 6 get maker code M1 to M6, prices 1.00 to 6.00 and
            // descriptions from 'parte 1' to 'parte 6'.
            standIns.Reset();
            for (int code = 1; code <= 6; code++)
                StandIns.Execute(String.Format("INSERT INTO parti VALUES ({0}, 'M{0}', {0}.00, 'parte {0}')", code));
            // Records update 10 as already present, and the published updates are numbered 11 and
            // 12 above it.
            StandIns.Execute("INSERT INTO aggiornamenti (agg_cod, agg_nome, agg_tipo) VALUES (10, 'Aggiornamento 10', 5)");
        }

        /// <summary>Lines for codes that no part has, of random text, to make an archive large.</summary>
        private string[] Filler(int count)
        {
            // Codes start at 1000, well above the seeded 1 to 6, so filler lines match no part.
            // For count 200 they run from 1000 to 1199, each with 40 random lowercase letters.
            return Enumerable.Range(1000, count)
                .Select(code => code + "|X|1|" + String.Concat(Enumerable.Range(0, 40).Select(i => (char)('a' + random.Next(26)))))
                .ToArray();
        }

        /// <summary>Publishes N.extension.7z, encrypted, holding one text file of the given lines.</summary>
        private void PublishParts(int number, string extension, params string[] lines)
        {
            // For number 11 and extension iup, the text file is 11.iup.txt and the archive is
            // 11.iup.7z.
            string file = number + "." + extension + ".txt";
            File.WriteAllLines(Path.Combine(standIns.WorkFolder, file), lines);
            standIns.Publish(number + "." + extension + ".7z", file, StandIns.ArchivePassword);
            // Each call appends one catalogue line whose name and description carry the number and
            // whose date's day equals it. That day is what the agg_data assertion for 12 relies
            // on.
            File.AppendAllText(Path.Combine(standIns.PublishedFolder, "catalogo.txt"),
                String.Format("{0}|Aggiornamento {0}|Parti {0}|2026-11-{0}\n", number));
        }

        private static VehiclesDbUpdateClient UpdateParts()
        {
            // A new client per call means installedPartsUpdates lists only what that single run
            // installed.
            var client = new VehiclesDbUpdateClient { log = new Log() };
            client.UpdateParts();
            return client;
        }

        private static object Part(int code, string column)
        {
            // Column and code are pasted into the SQL text, and a NULL column comes back as
            // DBNull.Value.
            return StandIns.Scalar(String.Format("SELECT {0} FROM parti WHERE par_cod = {1}", column, code));
        }

        [Fact]
        public void SmallerIncrementalUpdatesAreInstalledInTurn()
        {
            PublishParts(11, "iup", "1|A11|11.00|prima", "2|B11|21.00|seconda");
            PublishParts(11, "fup", Filler(200));
            PublishParts(12, "iup", "1|A12|12.00|terza");
            PublishParts(12, "fup", Filler(200));

            // Both iup archives are small and both fup archives large, so the test expects 11 and
            // then 12 to be installed as incremental updates.
            VehiclesDbUpdateClient client = UpdateParts();

            Assert.Equal(new[] { 11, 12 }, client.installedPartsUpdates.Select(u => u.Number));
            // Part 1 ends with the values from 12, the later update, while part 2, which only 11
            // touches, keeps what 11 wrote.
            Assert.Equal("A12", Part(1, "par_cod_costr"));
            Assert.Equal(12.00m, Part(1, "par_prezzo"));
            Assert.Equal("seconda", Part(2, "par_descr"));
            Assert.Equal("Aggiornamento 12", StandIns.Scalar("SELECT agg_nome FROM aggiornamenti WHERE agg_cod = 12"));
            Assert.Equal((byte)VehiclesDbUpdate.UpdateTypes.PartsUpdate, StandIns.Scalar("SELECT agg_tipo FROM aggiornamenti WHERE agg_cod = 12"));
            Assert.Equal(new DateTime(2026, 11, 12), StandIns.Scalar("SELECT agg_data FROM aggiornamenti WHERE agg_cod = 12"));
            // The large fup archive that was not chosen must not remain in the download folder.
            Assert.False(File.Exists(Path.Combine(standIns.DownloadFolder, "12.fup.7z")));

            // A second run finds nothing new, so no installed update is installed again.
            Assert.Empty(UpdateParts().installedPartsUpdates);
        }

        [Fact]
        public void SmallerFullUpdateIsInstalledAlone()
        {
            PublishParts(11, "iup", Filler(200));
            PublishParts(11, "fup", "1|A11|11.00|prima");
            PublishParts(12, "iup", Filler(200));
            PublishParts(12, "fup", "1|F12|12.00|completo");

            VehiclesDbUpdateClient client = UpdateParts();

            // With the fup of 12 smaller, the test expects 12 alone and no trace of 11 in the
            // installed list.
            Assert.Equal(new[] { 12 }, client.installedPartsUpdates.Select(u => u.Number));
            Assert.Equal("F12", Part(1, "par_cod_costr"));
            Assert.Equal((byte)VehiclesDbUpdate.UpdateTypes.FullPartsUpdate, StandIns.Scalar("SELECT agg_tipo FROM aggiornamenti WHERE agg_cod = 12"));
            // Only the chosen archive may remain in the download folder.
            Assert.Equal(new[] { "12.fup.7z" }, Directory.GetFiles(standIns.DownloadFolder).Select(Path.GetFileName));
        }

        [Fact]
        public void LinesSetNullsQuotesAndSkipWhatIsMissingOrWrong()
        {
            PublishParts(11, "iup",
                "1|NULL|NULL|NULL",
                "2|O'B|22.50|L'olio",
                "3||33|",
                "X4|Z|1|codice errato",
                "4|Z|prezzo|prezzo errato",
                "5|||",
                "",
                "6|tre|parti");
            PublishParts(11, "fup", Filler(200));

            VehiclesDbUpdateClient client = UpdateParts();

            Assert.Single(client.installedPartsUpdates);
            Assert.Equal(DBNull.Value, Part(1, "par_cod_costr"));
            Assert.Equal(DBNull.Value, Part(1, "par_prezzo"));
            Assert.Equal(DBNull.Value, Part(1, "par_descr"));
            Assert.Equal("O'B", Part(2, "par_cod_costr"));
            Assert.Equal(22.50m, Part(2, "par_prezzo"));
            Assert.Equal("L'olio", Part(2, "par_descr"));
            Assert.Equal("M3", Part(3, "par_cod_costr"));
            Assert.Equal(33m, Part(3, "par_prezzo"));
            Assert.Equal("parte 3", Part(3, "par_descr"));
            Assert.Equal("M4", Part(4, "par_cod_costr"));
            Assert.Equal("parte 6", Part(6, "par_descr"));
            string log = StandIns.LogText();
            foreach (int line in new[] { 4, 5, 6, 8 })
                Assert.Contains(String.Format("Linea n. {0}: nessun dato da aggiornare", line), log);
        }
    }
}
