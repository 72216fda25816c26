// Stand-in for the update web service (not to be had on these machines): IVehiclesDbUpdateWebService
// over WCF basicHttpBinding, every answer computed from the published-updates folder that the FTP
// server serves: N_usvdu.7z / N_usvdu_enc.7z database updates, N.iup.7z / N.fup.7z parts updates,
// and catalogo.txt with a "N|name|description|yyyy-MM-dd" line for each parts update.
// Usage: VehiclesDbUpdateWebServiceStandIn.exe ADDRESS PUBLISHED_FOLDER
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DRAROTEC.BancaDati.Update;

namespace VehiclesDbUpdateWebServiceStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class VehiclesDbUpdateWebService : IVehiclesDbUpdateWebService
    {
        private readonly string publishedFolder;

        public VehiclesDbUpdateWebService(string publishedFolder)
        {
            this.publishedFolder = publishedFolder;
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: VehiclesDbUpdateWebServiceStandIn.exe ADDRESS PUBLISHED_FOLDER");
                Environment.Exit(2);
            }
            Start(args[0], args[1]);
            Console.WriteLine("Update web service stand-in at {0}, serving {1}", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(string address, string publishedFolder)
        {
            var host = new ServiceHost(new VehiclesDbUpdateWebService(publishedFolder), new Uri(address));
            host.AddServiceEndpoint(typeof(IVehiclesDbUpdateWebService), new BasicHttpBinding(), "");
            // Mono's ServiceHost.Open leaves an ambient transaction on the thread that opens it,
            // which SqlClient would then enlist in: open it on a thread of its own.
            Task.Factory.StartNew(host.Open, TaskCreationOptions.LongRunning).Wait();
            return host;
        }

        public List<VehiclesDbUpdate> GetUpdates(int UpdateNumber, int SentinelSerialNumber)
        {
            Dictionary<int, string[]> catalog = ReadCatalog();
            return Numbers(@"^(\d+)\.[if]up\.7z$").Distinct().Where(n => n > UpdateNumber).OrderBy(n => n)
                .Select(n =>
                {
                    string[] entry;
                    catalog.TryGetValue(n, out entry);
                    return new VehiclesDbUpdate
                    {
                        Number = n,
                        Type = (int)VehiclesDbUpdate.UpdateTypes.PartsUpdate,
                        Size = FileSize(n + ".iup.7z"),
                        SizeFull = FileSize(n + ".fup.7z"),
                        Name = entry != null ? entry[1] : null,
                        Description = entry != null && entry.Length > 2 ? entry[2] : null,
                        Date = entry != null && entry.Length > 3 ? DateTime.Parse(entry[3], CultureInfo.InvariantCulture) : (DateTime?)null
                    };
                })
                .ToList();
        }

        public int LastPublicVersion()
        {
            return Numbers(@"^(\d+)_usvdu(_enc)?\.7z$").DefaultIfEmpty(0).Max();
        }

        public int? FirstEncryptedVersion()
        {
            List<int> encrypted = Numbers(@"^(\d+)_usvdu_enc\.7z$").ToList();
            return encrypted.Count == 0 ? (int?)null : encrypted.Min();
        }

        private IEnumerable<int> Numbers(string pattern)
        {
            return Directory.GetFiles(publishedFolder)
                .Select(path => Regex.Match(Path.GetFileName(path), pattern))
                .Where(match => match.Success)
                .Select(match => int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
        }

        private int FileSize(string fileName)
        {
            var file = new FileInfo(Path.Combine(publishedFolder, fileName));
            return file.Exists ? (int)file.Length : 0;
        }

        private Dictionary<int, string[]> ReadCatalog()
        {
            string path = Path.Combine(publishedFolder, "catalogo.txt");
            var catalog = new Dictionary<int, string[]>();
            if (!File.Exists(path))
                return catalog;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split('|');
                int number;
                if (int.TryParse(fields[0], out number))
                    catalog[number] = fields;
            }
            return catalog;
        }
    }
}
