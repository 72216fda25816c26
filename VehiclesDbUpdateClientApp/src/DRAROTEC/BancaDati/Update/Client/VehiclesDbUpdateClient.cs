using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Data.SqlClient;
using System.Text;
using System.Configuration;
using DRAROTEC.BancaDati.Vehicles.Client;
using System.Windows.Threading;
using SevenZip;

namespace DRAROTEC.BancaDati.Update.Client 
{
    public class VehiclesDbUpdateClient
    {
        private SqlConnection connection;
        private List<VehiclesDbUpdate> availabePartsUpdates;
        private List<VehiclesDbUpdate> DownloadedPartsUpdates;
        public List<VehiclesDbUpdate> installedPartsUpdates;
        private VehiclesClientDbModel.BancaDatiEntities DatabaseContext;
        public ILog log;
        private string bancadatiConnectionString;
        private string efBancadatiConnectionString;
        private bool _databaseEncyptedVersion;
        private bool _keyBancadatiExist;
        private List<int> _downloadedUpdates;
        private List<int> _installedDatabaseUpdates;
        private string _encryptionSuffix = "";

        private bool databaseEncyptedVersion { get { return _databaseEncyptedVersion; } }
        private bool keyBancadatiExist { get { return _keyBancadatiExist; } }
        private string encryptionSuffix { get { return _encryptionSuffix; } }
        public List<int> downloadedUpdates { get { return _downloadedUpdates; } }
        public List<int> installedDatabaseUpdates { get { return _installedDatabaseUpdates; } }


        public VehiclesDbUpdateClient()
        {

            SqlConnectionStringBuilder BuilderSql;
            System.Data.EntityClient.EntityConnectionStringBuilder BuilderEF;

            BuilderSql = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["BancaDati"].ConnectionString);
            BuilderSql.Password = "DB_PASSWORD_PLACEHOLDER";
            bancadatiConnectionString = BuilderSql.ToString();

            BuilderEF = new System.Data.EntityClient.EntityConnectionStringBuilder(ConfigurationManager.ConnectionStrings["BancaDatiEntities"].ConnectionString);
            BuilderSql = new SqlConnectionStringBuilder(BuilderEF.ProviderConnectionString);
            BuilderSql.Password = "DB_PASSWORD_PLACEHOLDER";
            BuilderEF.ProviderConnectionString = BuilderSql.ConnectionString;
            efBancadatiConnectionString = BuilderEF.ConnectionString;

            DownloadedPartsUpdates = new List<VehiclesDbUpdate>();
            installedPartsUpdates = new List<VehiclesDbUpdate>();
            log = null;
            _downloadedUpdates = new List<int>();
            _installedDatabaseUpdates = new List<int>();

            openBancadatiConnections();
            _databaseEncyptedVersion = IsDatabaseEncyptedVersion();
            if (_databaseEncyptedVersion == true)
            {
                _encryptionSuffix = "_enc";
                _keyBancadatiExist = KeyBancadatiExists();
            }
        }

        ~VehiclesDbUpdateClient()
        {
            this.connection = null;
        }


        private void openBancadatiConnections()
        {
            try
            {

                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
                connection = new SqlConnection(bancadatiConnectionString);
                connection.Open();


                if (DatabaseContext != null)
                {
                    DatabaseContext = null;
                }
                DatabaseContext = new VehiclesClientDbModel.BancaDatiEntities(efBancadatiConnectionString);
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ReportException(ex, "openBancadatiConnections");
                throw;
            }
        }


        private void closeBancadatiConnections()
        {
            try
            {
                if (connection != null)
                    connection.Close();
                if (DatabaseContext != null)
                {
                    if (DatabaseContext.Database.Connection != null)
                        DatabaseContext.Database.Connection.Close();
                    DatabaseContext = null;
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ReportException(ex, "closeBancadatiConnections");
            }
        }


        private int LastVehiclesDbUpdateNumber()
        {
            int lastVehiclesDbUpdateNumber = 0;

            SqlCommand command = new SqlCommand(
                "SELECT TOP 1 agg_cod FROM aggiornamenti WHERE agg_tipo = 5 ORDER BY agg_cod DESC"
                , this.connection);

            SqlDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                lastVehiclesDbUpdateNumber = (int)reader[0];
            }
            reader.Close();
            return lastVehiclesDbUpdateNumber;
        }


        private List<VehiclesDbUpdate> AvailabeUpdates(int lastUpdateNumber)
        {
            VehiclesDbUpdateWebServiceClient webclient = new VehiclesDbUpdateWebServiceClient();
            List<VehiclesDbUpdate> updates = webclient.GetUpdates(lastUpdateNumber, 0);
            updates.Sort((VehiclesDbUpdate u1, VehiclesDbUpdate u2) => { return u1.Number.CompareTo(u2.Number); });
            return updates;
        }


        /// <summary>
        /// Costruisce il nome file di aggiornamento parti
        /// </summary>
        /// <param name="Update">
        /// Record contenente i dati dell'aggiornamento parti
        /// </param>
        /// <returns>
        /// Il nome file di aggiornamento parti
        /// </returns>
        private string PartsUpdateFileName(VehiclesDbUpdate Update)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat("{0}", Update.Number);
            sb.Append(".iup.7z");
            return sb.ToString();
        }


        /// <summary>
        /// Costruisce il nome file di aggiornamento parti completo
        /// </summary>
        /// <param name="Update">
        /// Record contenente i dati dell'aggiornamento parti
        /// </param>
        /// <returns>
        /// Il nome file di aggiornamento parti completo
        /// </returns>
        private string FullPartsUpdateFileName(VehiclesDbUpdate Update)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.AppendFormat("{0}", Update.Number);
            sb.Append(".fup.7z");
            return sb.ToString();
        }


        /// <summary>
        /// Restituisce il nome file dell'aggiornamento parti, insieme al percorso locale
        /// </summary>
        /// <param name="Update">
        /// Record contenente i dati dell'aggiornamento parti
        /// </param>
        /// <returns>
        /// Il nome file dell'aggiornamento parti, insieme al percorso locale
        /// </returns>
        private string LocalPartsUpdateFileName(VehiclesDbUpdate Update)
        {
            // determino il percorso locale
            string localFolder = ConfigurationManager.AppSettings["downloadFolder"];
            // determino il nome file completo in base al tipo
            string fileName;
            if (Update.Type == (int)VehiclesDbUpdate.UpdateTypes.PartsUpdate)
            {
                fileName = PartsUpdateFileName(Update);
            }
            else
            {
                fileName = FullPartsUpdateFileName(Update);
            }
            // restituisco il percorso locale composto al percorso appena determinato
            return Path.Combine(localFolder, fileName);
        }


        /// <summary>
        /// Restituisce il nome file dell'aggiornamento parti, insieme al percorso server
        /// </summary>
        /// <param name="Update">
        /// Record contenente i dati dell'aggiornamento parti
        /// </param>
        /// <returns>
        /// Il nome file dell'aggiornamento parti, insieme al percorso server
        /// </returns>
        private Uri PartsUpdateFtpUriServerAddress(VehiclesDbUpdate Update)
        {
            // determino l'indirizzo ftp server
            string ftpServerAddress = ConfigurationManager.AppSettings["ftpServer"];
            // determino il percorso del folder
            string folderName = ConfigurationManager.AppSettings["ftpServerFolder"];
            string fileName;
            // determino il nome file completo in base al tipo
            if (Update.Type == (int)VehiclesDbUpdate.UpdateTypes.PartsUpdate)
            {
                fileName = PartsUpdateFileName(Update);
            }
            else
            {
                fileName = FullPartsUpdateFileName(Update);
            }
            return new Uri(new Uri(new Uri(ftpServerAddress), folderName), fileName);
        }


        /// <summary>
        /// Scarico l'aggiornamento parti ed i dati del server di aggiornamento in locale
        /// </summary>
        /// <param name="Update">
        /// Record contenente i dati dell'aggiornamento parti
        /// </param>
        /// <exception cref="System.Net.WebException">
        /// ftp server not available
        /// </exception>
        private void DownloadPartsUpdate(VehiclesDbUpdate Update)
        {
            WebClient ftpClient = new WebClient();
            ftpClient.Credentials = new NetworkCredential("anonymous", "cliente@updates.example"); 
            try
            {
                byte[] updateFileData = ftpClient.DownloadData(PartsUpdateFtpUriServerAddress(Update));
                File.WriteAllBytes(LocalPartsUpdateFileName(Update), updateFileData);
            }
            catch (WebException webex)
            {
                if (log != null)
                    log.ReportException(webex, "DownloadPartsUpdate:");
                throw;
            }
        }


        /// <summary>
        /// Calcola la dimensione totale degli aggiornamenti da scaricare
        /// </summary>
        /// <param name="Updates">
        /// Lista di record contenenti i dati degli aggiornamenti parti da scaricare
        /// </param>
        /// <returns>
        /// La dimensione totale degli aggiornamenti da scaricare
        /// </returns>
        private int PartsUpdatesTotalSize(List<VehiclesDbUpdate> Updates)
        {
            int size = 0;

            foreach (VehiclesDbUpdate Update in Updates)
            {
                size += Update.Size;
            }
            return size;
        }


        /// <summary>
        /// Ricava la dimensione dell'ultimo aggiornamento completo
        /// </summary>
        /// <param name="Updates">
        /// Lista di record contenenti i dati degli aggiornamenti parti da scaricare
        /// </param>
        /// <returns>
        /// La dimensione dell'ultimo aggiornamento completo
        /// </returns>
        private int LastPartsUpdateFullSize(List<VehiclesDbUpdate> Updates)
        {
            VehiclesDbUpdate lastPartsUpdate = Updates.Last();
            if (lastPartsUpdate == null)
                return 0;
            return lastPartsUpdate.SizeFull;
        }


        /// <summary>
        /// Scarica gli aggiornamenti parti
        /// </summary>
        /// <param name="Updates">
        /// Lista di record contenenti i dati degli aggiornamenti parti da scaricare
        /// </param>
        private void DownloadPartsUpdates(List<VehiclesDbUpdate> Updates)
        {
            DownloadedPartsUpdates.Clear();

            // controllo se conviene scaricare una serie di aggiornamenti, o l'ultimo aggiornamento che è completo
            if (PartsUpdatesTotalSize(Updates) < LastPartsUpdateFullSize(Updates))
            {
                foreach (VehiclesDbUpdate Update in Updates)
                {
                    DownloadPartsUpdate(Update);
                    DownloadedPartsUpdates.Add(Update);
                }
            }
            else // se è minore, scarico solo l'ultimo aggiornamento, che comprende anche i precedenti
            {
                VehiclesDbUpdate LastPartsUpdate = Updates.Last();

                if (LastPartsUpdate != null)
                    LastPartsUpdate.Type = (int)VehiclesDbUpdate.UpdateTypes.FullPartsUpdate;

                DownloadPartsUpdate(LastPartsUpdate);
                DownloadedPartsUpdates.Add(LastPartsUpdate);
            }
        }


        /// <summary>
        /// Estrae l'aggiornamento parti compresso
        /// </summary>
        /// <param name="update">
        /// Record contenente i dati dell'aggiornamento parti
        /// </param>
        /// <returns>
        /// Il file estratto come MemoryStream o null se si sono verificati errori
        /// </returns>
        private MemoryStream ExtractPartsUpdateFile(VehiclesDbUpdate update)
        {

            // prendo il percorso del file zip
            string inputArchiveFile = LocalPartsUpdateFileName(update);
            // creo un MemoryStream per l'output di SevenZipExtractor
            MemoryStream outputMemoryStream = new MemoryStream();

            // creo un SevenZipExtractor
            using (SevenZipExtractor extractor = new SevenZipExtractor(inputArchiveFile, "ARCHIVE_PASSWORD_PLACEHOLDER"))
            {
                // controllo se ci sono più file nell'archivio
                if (extractor.ArchiveFileNames.Count() != 1)
                {
                    return null;
                }

                // Estraggo il singolo file con indice 0, di lunghezza parametrica
                // Se non metto parametri, estrae l'intero file, qualunque sia la dimensione
                extractor.ExtractFile(0, outputMemoryStream);
            }

            // devo riportare il puntatore all'inizio del MemoryStream
            outputMemoryStream.Seek(0, SeekOrigin.Begin);
            return outputMemoryStream;
        } 


        /// <summary>
        /// Costruisce il comando di aggiornamento in linguaggio sql
        /// </summary>
        /// <param name="line">
        /// Linea con i dati nel formato: codice|mnemonico modello|prezzo|descrizione
        /// </param>
        /// <returns>
        /// Il comando di aggiornamento in linguaggio sql
        /// </returns>
        private static string BuildUpdateCommand(string line)
        {
            StringBuilder commandsb = new StringBuilder(200);

            StringBuilder values = new StringBuilder(200);

            // le 4 parti sono separate dal carattere pipe '|'
            char[] pipe = new char[] { '|' };
            // estraggo le 4 parti di interesse
            string[] parts = line.Split(pipe);
            // le parti devono essere 4: errore, passo oltre
            if (parts.Count() != 4)
            {
                return "";
            }

            // prelevo le 4 parti: codice, miodel e codice miodel, prezzo, descrizione
            string id = parts[0];
            string vehicleId = parts[1];
            string price = parts[2];
            string description = parts[3];

            try
            {
                // controllo se l'id è corretto
                // se non lo è salto la riga
                int.Parse(id);
            }
            catch (Exception)
            {
                return "";
            }

            if (!String.IsNullOrEmpty(vehicleId))
            {
                string vehicleIdType = "";
                if (vehicleId != "NULL")
                    vehicleIdType = "'";
                values.AppendFormat("par_cod_costr = {1}{0}{1}",
                    vehicleId.Replace("'", "''"), vehicleIdType);
            }

            if (!String.IsNullOrEmpty(price))
            {
                try
                {
                    // controllo se il prezzo è corretto
                    // se non lo è salto la riga
                    if (price != "NULL")
                        decimal.Parse(price);
                    if (values.Length > 0)
                        values.Append(", ");
                    values.AppendFormat("par_prezzo = {0}", price);
                }
                catch (Exception )
                {
                    return "";
                }
            }

            if (!String.IsNullOrEmpty(description))
            {
                string descriptionType = "";
                if (description != "NULL")
                    descriptionType = "'";
                if (values.Length > 0)
                    values.Append(", ");
                values.AppendFormat("par_descr = {1}{0}{1}",
                    description.Replace("'", "''"), descriptionType);
            }

            if (!String.IsNullOrEmpty(values.ToString()))
            {
                commandsb.AppendFormat("UPDATE parti SET {0} WHERE par_cod = {1}", values.ToString(), id);
            }
            return commandsb.ToString();
        }



        /// <summary>
        /// Aggiorna le parti usando i dati da un file sequenziale
        /// </summary>
        /// <param name="inputStream">
        /// File sequenziale contenente l'aggiornamento parti
        /// </param>
        private void UpdateParts(Stream inputStream)
        {
            string line;
            int i = 0;


            // apro lo stream, ma forzo il controllo del BOM, 
            // altrimenti windows 7 fa il parsing male della prima riga
            using (StreamReader TextStream = new StreamReader(inputStream))
            {
                while (TextStream.Peek() >= 0)
                {
                    //leggo una linea
                    //linea nel formato: codice|mnemonico modello|prezzo|descrizione

                    line = TextStream.ReadLine();
                    i++;

                    if (String.IsNullOrWhiteSpace(line))
                    {
                        if (log != null)
                            log.ReportMessage(line);
                        continue;
                    }
                    
                    // costruisco il comando di aggiornamento
                    String updatecommands = BuildUpdateCommand(line);

                    if (String.IsNullOrWhiteSpace(updatecommands))
                    {
                        if (log != null)
                            log.ReportMessage(String.Format("{0} Linea n. {1}: nessun dato da aggiornare", DateTime.Now, i));
                        continue;
                    }

                    // eseguo il comando preparato
                    SqlCommand command;

                    try
                    {
                        command = new SqlCommand(updatecommands, this.connection);
                        // eseguo l'aggiornamento
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        log.ReportMessage(String.Format("{0} Errore linea n. {1}", DateTime.Now, i));
                        throw;
                    }
                }
            }
        }


        /// <summary>
        /// Scrive i dati dell'aggiornamento parti effettuato
        /// </summary>
        /// <param name="update">
        /// Record contenente i dati dell'aggiornamento parti
        /// </param>
        private void WriteInstalledPartsUpdate(VehiclesDbUpdate update)
        {
            VehiclesClientDbModel.Aggiornamento install;
            install = new VehiclesClientDbModel.Aggiornamento();
            install.Cod = update.Number;
            install.Nome = update.Name;
            install.Descrizione = update.Description;
            install.Size = update.Size;
            install.Data = update.Date;
            install.Tipo = (byte)update.Type;
            DatabaseContext.Aggiornamenti.Add(install);
            DatabaseContext.SaveChanges();
        }


        /// <summary>
        /// Installa l'aggiornamento parti
        /// </summary>
        /// <param name="update">
        /// Record contenente i dati dell'aggiornamento parti
        /// </param>
        private void InstallPartsUpdate(VehiclesDbUpdate update)
        {
            MemoryStream updateData = ExtractPartsUpdateFile(update);
            UpdateParts(updateData);
            WriteInstalledPartsUpdate(update);
            installedPartsUpdates.Add(update);
        }


        /// <summary>
        /// Installa gli aggiornamenti parti
        /// </summary>
        private void InstallPartsUpdates()
        {
            foreach (VehiclesDbUpdate DownloadedUpdate in DownloadedPartsUpdates)
            {
                log.ReportMessage(String.Format("{0} Inizio aggiornamento parti n. {1}", DateTime.Now, DownloadedUpdate.Number));
                InstallPartsUpdate(DownloadedUpdate);
                log.ReportMessage(String.Format("{0} Fine aggiornamento parti n. {1}", DateTime.Now, DownloadedUpdate.Number));
            }
        }


        /// <summary>
        /// Aggiorna le parti (nuova dotazione) dei veicoli
        /// </summary>
        public void UpdateParts()
        {
            int lastVehiclesDbUpdateNumber = 0;

            openBancadatiConnections();

            try
            {
                // ricavo l'ultimo aggiornamento di veicoli installato nella base dati locale
                lastVehiclesDbUpdateNumber = LastVehiclesDbUpdateNumber();

                // ricavo la lista degli aggiornamenti disponibili
                availabePartsUpdates = AvailabeUpdates(lastVehiclesDbUpdateNumber);
                if (availabePartsUpdates != null && availabePartsUpdates.Count != 0)
                {
                    // scarico gli aggiornamenti parti
                    DownloadPartsUpdates(availabePartsUpdates);
                    // installo gli aggiornamenti parti
                    InstallPartsUpdates();
                }
            }
            catch (Exception)
            {
                closeBancadatiConnections();
                throw;
            }
            closeBancadatiConnections();
        }


        /// <summary>
        /// Restituisce la versione della base dati locale
        /// </summary>
        /// <returns>La versione della base dati</returns>
        private int MyDatabaseVersion()
        {
            int myDatabaseVersion = -1;

            try
            {
                SqlCommand command = new SqlCommand(
                    "SELECT TOP 1 version FROM [version]", this.connection);

                SqlDataReader reader = command.ExecuteReader();
                if (reader.Read())
                {
                    myDatabaseVersion = (int)reader[0];
                }
                reader.Close();
            }
            catch (SqlException sqlEx)
            {
                log.ReportMessage(String.Format("{0} MyDatabaseVersion() Eccezione: {1}", DateTime.Now,  sqlEx.Message)); 
            }
            catch (Exception)
            {
                throw;
            }

            return myDatabaseVersion;
        }


        /// <summary>
        /// Verifica se la bancadati installata utilizza crittografia
        /// </summary>
        /// <returns>True se la bancadati installata utilizza crittografia</returns>
        private bool IsDatabaseEncyptedVersion()
        {
            try
            {
                // verifica l'esistenza dei campi par_cod_costr_enc, par_descr_enc, par_prezzo_enc nella tabella parti
                // i nomi di colonne maiuscoli o minuscoli non fanno differenza
                return  DRAROTEC.Data.SqlClient.SqlClientUtility.ExistsRows(this.connection,
                            "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'parti' AND (COLUMN_NAME = 'par_cod_costr_enc')")
                        && DRAROTEC.Data.SqlClient.SqlClientUtility.ExistsRows(this.connection,
                            "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'parti' AND (COLUMN_NAME = 'par_descr_enc')")
                        && DRAROTEC.Data.SqlClient.SqlClientUtility.ExistsRows(this.connection,
                            "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'parti' AND (COLUMN_NAME = 'par_prezzo_enc')");
            }
            catch (SqlException sqlEx)
            {
                if (log != null)
                    log.ReportMessage(String.Format("{0} IsDatabaseEncyptedVersion() Eccezione SqlException: {1}", DateTime.Now, sqlEx.Message));
                throw new Exception("{0} IsDatabaseEncyptedVersion() Eccezione: non è stato possibile determinare il tipo di bancadati installata. Per ulteriori informazioni vedere file di log.", sqlEx);
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ReportMessage(String.Format("{0} IsDatabaseEncyptedVersion() Eccezione Exception: {1}", DateTime.Now, ex.Message));
                throw new Exception("{0} IsDatabaseEncyptedVersion() Eccezione: non è stato possibile determinare il tipo di bancadati installata. Per ulteriori informazioni vedere file di log.", ex);
            }
        }


        /// <summary>
        /// Verifica se è stata installata la chiave simmetrica per la bancadati crittografata
        /// </summary>
        /// <returns>True se è stata installata la chiave bancadati</returns>
        private bool KeyBancadatiExists()
        {
            try
            {
                // verifica l'esistenza della chiave simmetrica key_bancadati2
                return DRAROTEC.Data.SqlClient.SqlClientUtility.ExistsRows(this.connection,
                            "SELECT * FROM sys.symmetric_keys WHERE name = 'key_bancadati2'");
            }
            catch (SqlException sqlEx)
            {
                if (log != null)
                    log.ReportMessage(String.Format("{0} IsDatabaseEncyptedVersion() Eccezione SqlException: {1}", DateTime.Now, sqlEx.Message));
                throw new Exception("{0} KeyBancadatiExists() Eccezione: non è stato possibile determinare l'esistenza della chiave simmetrica key_bancadati. Per ulteriori informazioni vedere file di log.", sqlEx);
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ReportMessage(String.Format("{0} IsDatabaseEncyptedVersion() Eccezione Exception: {1}", DateTime.Now, ex.Message));
                throw new Exception("{0} KeyBancadatiExists() Eccezione: non è stato possibile determinare l'esistenza della chiave simmetrica key_bancadati. Per ulteriori informazioni vedere file di log.", ex);
            }
        }

        /// <summary>
        /// Restituisce l'ultima versione della base dati disponibile pubblicamente
        /// </summary>
        /// <returns>L'ultima versione della base dati disponibile pubblicamente</returns>
        private int LastPublicVersion()
        {
            int lastPublicVersion = -1;
            VehiclesDbUpdateWebServiceClient webclient = new VehiclesDbUpdateWebServiceClient();
            lastPublicVersion = webclient.LastPublicVersion();
            return lastPublicVersion;
        }


        /// <summary>
        /// Restituisce il nome file di aggiornamento database 
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome file di aggiornamento
        /// </returns>
        private string CompressedUpdateFileName(int updateNumber)
        {
            return String.Format("{0}_usvdu{1}.7z", updateNumber, this.encryptionSuffix);
        }


        /// <summary>
        /// Restituisce il nome file di aggiornamento database in fase di scaricamento
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome file di aggiornamento in fase di scaricamento
        /// </returns>
        private string CompressedTempDownloadingUpdateFileName(int updateNumber)
        {
            return String.Format("{0}_usvdu{1}.7z.usdownload", updateNumber, this.encryptionSuffix);
        }


        /// <summary>
        /// Restituisce il nome temporaneo dell'aggiornamento del database senza il path
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome temporaneo dell'aggiornamento del database
        /// </returns>
        private string UpdateTempFolder(int updateNumber)
        {
            return String.Format("{0}_usvdu", updateNumber);
        }


        /// <summary>
        /// Restituisce il nome temporaneo dell'aggiornamento scaricato del database senza il path
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome temporaneo dell'aggiornamento scaricato del database
        /// </returns>
        private string UpdateOkTempFolder(int updateNumber)
        {
            return String.Format("{0}_usvdu.ok", updateNumber);
        }


        /// <summary>
        /// Restituisce il path del nome file temporaneo dell'aggiornamento del database
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il path del nome file temporaneo dell'aggiornamento del database
        /// </returns>
        private string LocalUpdateTempPath(int updateNumber)
        {
            return Path.Combine(ConfigurationManager.AppSettings["downloadFolder"], UpdateTempFolder(updateNumber));
        }


        /// <summary>
        /// Restituisce il path del nome file temporaneo dell'aggiornamento scaricato del database
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il path del nome file temporaneo dell'aggiornamento scaricato del database
        /// </returns>
        private string LocalUpdateOkTempPath(int updateNumber)
        {
            return Path.Combine(ConfigurationManager.AppSettings["downloadFolder"], UpdateOkTempFolder(updateNumber));
        }


        /// <summary>
        /// Restituisce il nome del file di aggiornamento database senza percorso locale
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome del file di aggiornamento database senza percorso locale
        /// </returns>
        private string UpdateFileName(int updateNumber)
        {
            return String.Format("{0}_usvdu{1}.sql", updateNumber, this.encryptionSuffix);
        }


        /// <summary>
        /// Restituisce il nome del percorso del file di aggiornamento database
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome del percorso del file di aggiornamento database
        /// </returns>
        private string LocalUpdateDirectory(int updateNumber)
        {
            return LocalUpdateTempPath(updateNumber);
        }


        /// <summary>
        /// Restituisce il nome del percorso del file NewWus
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome del percorso del file di aggiornamento database
        /// </returns>
        private string LocalUpdateNewWusDirectory(int updateNumber)
        {
            return Path.Combine(LocalUpdateTempPath(updateNumber), "NewWus");
        }


        /// <summary>
        /// Restituisce il nome del percorso del file F3d
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome del percorso del file di aggiornamento database
        /// </returns>
        private string LocalUpdateFile3dDirectory(int updateNumber)
        {
            return Path.Combine(LocalUpdateTempPath(updateNumber), "F3d");
        }


        /// <summary>
        /// Restituisce il path dei file newwus di digitalizzazione
        /// </summary>
        /// <returns>
        /// Il nome del path dei file newwus di digitalizzazione
        /// </returns>
        private string NewWusDirectory()
        {
            string BancaDatiPath = ConfigurationManager.AppSettings["BancaDatiPath"];
            if (String.IsNullOrWhiteSpace(BancaDatiPath))
                return BancaDatiPath;// path dell'eseguibile
            else
                return Path.Combine(BancaDatiPath, "NewWus");
        }


        /// <summary>
        /// Restituisce il path dei file F3d
        /// </summary>
        /// <returns>
        /// Il nome del path dei file F3d
        /// </returns>
        private string File3dDirectory()
        {
            string BancaDatiPath = ConfigurationManager.AppSettings["BancaDatiPath"];
            if (String.IsNullOrWhiteSpace(BancaDatiPath))
                return BancaDatiPath;// path dell'eseguibile
            else
                return Path.Combine(BancaDatiPath, "F3d");
        }


        /// <summary>
        /// Restituisce il nome del percorso del file di aggiornamento database
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome del percorso del file di aggiornamento database
        /// </returns>
        private string UpdateOkFolder(int updateNumber)
        {
            return LocalUpdateOkTempPath(updateNumber);
        }


        /// <summary>
        /// Restituisce il percorso locale per il download dei file di aggiornamento
        /// </summary>
        /// <returns>
        /// Il nome del percorso locale per il download dei file di aggiornamento
        /// </returns>
        private string DownloadFolder()
        {
            // determino il percorso locale
            return ConfigurationManager.AppSettings["downloadFolder"];
        }

        /// <summary>
        /// Restituisce il nome del file di aggiornamento database compresso insieme al percorso locale
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome del file di aggiornamento database compresso insieme al percorso locale
        /// </returns>
        private string LocalCompressedUpdateFileName(int updateNumber)
        {
            // determino il percorso locale
            string localFolder = ConfigurationManager.AppSettings["downloadFolder"];
            // determino il nome file
            string fileName = CompressedUpdateFileName(updateNumber);
            return Path.Combine(localFolder, fileName);
        }


        /// <summary>
        /// Restituisce il nome del file di aggiornamento database compresso scaricato insieme al percorso locale
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome del file di aggiornamento database compresso scaricato insieme al percorso locale
        /// </returns>
        private string LocalCompressedDownloadingUpdateFileName(int updateNumber)
        {
            // determino il percorso locale
            string localFolder = ConfigurationManager.AppSettings["downloadFolder"];
            // determino il nome file
            string fileName = CompressedTempDownloadingUpdateFileName(updateNumber);
            return Path.Combine(localFolder, fileName);
        }


        /// <summary>
        /// Restituisce il nome del file di aggiornamento database insieme al percorso locale
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome del file di aggiornamento database insieme al percorso locale
        /// </returns>
        private string LocalUpdatePathName(int updateNumber)
        {
            string updateFileName = UpdateFileName(updateNumber);
            return Path.Combine(LocalUpdateDirectory(updateNumber), updateFileName);
        }


        /// <summary>
        /// Restituisce il nome del file di aggiornamento database insieme al percorso server
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il nome del file di aggiornamento database insieme al percorso server
        /// </returns>
        private Uri UpdateFtpUriServerAddress(int updateNumber)
        {
            // determino l'indirizzo ftp server
            string ftpServerAddress = ConfigurationManager.AppSettings["ftpServer"];
            // determino il percorso del folder
            string folderName = ConfigurationManager.AppSettings["ftpServerFolder"];
            // determino il nome file completo in base al tipo
            string updateFileName = CompressedUpdateFileName(updateNumber);
            return new Uri(new Uri(new Uri(ftpServerAddress), folderName), updateFileName);
        }


        /// <summary>
        /// Restituisce la dimensione in byte di un file su un server Ftp
        /// </summary>
        /// <param name="ftpFileAddress">
        /// Indirizzo del file su server Ftp
        /// </param>
        /// <returns>
        /// La dimensione in byte del file
        /// </returns>
        private long FtpFileSize(Uri ftpFileAddress)
        {
            // ftpFileAddress An instance of System.Uri containing the URI to the file or resource for which file size is returned.
            // If the URI does not begin with ftp:// then an exception will be thrown
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpFileAddress);
            request.Proxy = null;  
            request.Credentials = new NetworkCredential("anonymous", "cliente@updates.example");
            request.Method = WebRequestMethods.Ftp.GetFileSize;
            FtpWebResponse response = (FtpWebResponse)request.GetResponse();
            // The value of the ContentLength property is set after a request is made with Method set to either GetFileSize or ListDirectoryDetails. 
            // If Method is set to another value, this property returns -1. 
            long size = response.ContentLength;
            response.Close();
            return size;
        }


        /// <summary>
        /// Restituisce true se il file esiste e la sua dimensione corrisponde a quello remoto
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Indica se il file esiste e la sua dimensione corrisponde a quello remoto
        /// </returns>
        private bool CheckUpdateFile(int updateNumber)
        {
            // ricavo il path del file da scaricare in locale
            var localUpdateFile = LocalCompressedUpdateFileName(updateNumber);
            // ricavo l'indirizzo ftp del file
            var remoteUpdateFile = UpdateFtpUriServerAddress(updateNumber);
            long remoteFileyte = 0;   // dimensione del file remoto
            long localFileByte = 0;   // dimensione del file locale
            try {
                // leggo la dimensione del file remoto
                remoteFileyte = FtpFileSize(remoteUpdateFile);
                // se il file locale esiste leggo la sua dimensione
                if (File.Exists(localUpdateFile))
                {
                    FileInfo localFileInfo = new FileInfo(localUpdateFile);
                    localFileByte = localFileInfo.Length;
                } else {
                    log.ReportMessageWithTimestamp("Il file locale non esiste");
                    return false;
                }
                // se è vuoto ritorno subito false
                if (localFileByte == 0) {
                    log.ReportMessageWithTimestamp("Il file locale è vuoto");
                    return false;
                }
                // se le due dimensioni sono uguali il file locale è valido - ritorno subito true
                if (remoteFileyte == localFileByte) { 
                    return true; 
                }    
                // altrimenti sono diversi
                log.ReportMessageWithTimestamp("Il file locale e quello remoto hanno dimensioni diverse");
            }catch (WebException Webex)
            {
                if (log != null)
                    log.ReportException(Webex, "CheckUpdateFile");
                // in caso di problemi con l'ftp, si ripropaga l'eccezione
                throw;
            }
            // sono diversi ritorno false
            return false;
        }

        /// <summary>
        /// Scarica l'aggiornamento database in locale
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        private void DownloadUpdate(int updateNumber)
        {
            // ricavo il path del file da scaricare in locale
            var localUpdateFile = LocalCompressedUpdateFileName(updateNumber);
            // ricavo il path temporaneo del file da scaricare in locale durante il download
            var localDownloadingUpdateFile = LocalCompressedDownloadingUpdateFileName(updateNumber);
            // ricavo l'indirizzo ftp del file
            var remoteUpdateFile = UpdateFtpUriServerAddress(updateNumber);
            long remoteFileyte = 0;   // dimensione del file remoto
            long localFileByte = 0;   // dimensione del file locale
            try {
                // leggo la dimensione del file remoto
                remoteFileyte = FtpFileSize(remoteUpdateFile);
                // se il file locale esiste leggo la sua dimensione
                if (File.Exists(localUpdateFile))
                {
                    FileInfo localFileInfo = new FileInfo(localUpdateFile);
                    localFileByte = localFileInfo.Length;
                }
                // se le due dimensioni sono uguali il file locale è valido - esco
                if (remoteFileyte == localFileByte) { 
                    return; 
                }    
                // se il file locale esiste lo cancello
                if (File.Exists(localUpdateFile) == true)
                    File.Delete(localUpdateFile);
                // scarico il file aggiornamento dal server ftp in locale
                byte[] updateFileData;

                WebClient ftpClient = new WebClient();
                ftpClient.Credentials = new NetworkCredential("anonymous", "cliente@updates.example"); 
                updateFileData =
                    ftpClient.DownloadData(remoteUpdateFile);
                File.WriteAllBytes(localDownloadingUpdateFile, updateFileData);
                File.Move(localDownloadingUpdateFile, localUpdateFile);
                _downloadedUpdates.Add(updateNumber);
            }
            catch (WebException webex)
            {
                if (log != null)
                    log.ReportException(webex, "DownloadUpdate");
                throw;
            }
        }


        /// <summary>
        /// Scarica gli aggiornamenti database in locale
        /// </summary>
        ///<param name="myVersion">La versione attuale del database</param>
        ///<param name="lastPublicVersion">L'ultima versione del database</param>
        private void DownloadUpdates(int myVersion, int lastPublicVersion)
        {

            _downloadedUpdates.Clear();

            while (myVersion < lastPublicVersion)
            {
                myVersion += 1;

                DownloadUpdate(myVersion);
            }
        }

        /// <summary>
        /// Estrae l'aggiornamento database compresso
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        /// <returns>
        /// Il file estratto come FileStream
        /// </returns>
        private Stream ExtractUpdateFile(int updateNumber)
        {

            // prendo il percorso del file zip
            string inputArchiveFile = LocalCompressedUpdateFileName(updateNumber);
            // creo un SevenZipExtractor
            SevenZipExtractor extractor = new SevenZipExtractor(inputArchiveFile, "ARCHIVE_PASSWORD_PLACEHOLDER");
            // prendo il percorso del file
            string outputFile = LocalUpdatePathName(updateNumber);
            // creo un FileStream per l'output di SevenZipExtractor
            FileStream outputMemoryStream = new FileStream(outputFile, FileMode.Create);

            // Estraggo il singolo file con indice 0, di lunghezza parametrica
            // Se non metto parametri, estrae l'intero file, qualunque sia la dimensione
            extractor.ExtractFile(0, outputMemoryStream);

            // devo riportare il puntatore all'inizio del MemoryStream
            outputMemoryStream.Seek(0, SeekOrigin.Begin);
            return outputMemoryStream;
        }


        /// <summary>
        /// Estrae l'aggiornamento database compresso nella cartella di download
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        private void ExtractUpdateFile2(int updateNumber)
        {

            // prendo il percorso del file zip
            string inputArchiveFile = LocalCompressedUpdateFileName(updateNumber);

            // creo un SevenZipExtractor
            SevenZipExtractor extractor = new SevenZipExtractor(inputArchiveFile);

            try
            {
                extractor.ExtractArchive(DownloadFolder());
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ReportException(ex, "ExtractUpdateFile2");
                throw;
            }

        }


        /// <summary>
        /// Aggiorna i dati del database usando un file sequenziale
        /// </summary>
        /// <param name="file">
        /// Il file sequenziale con i comandi di update del database
        /// </param>
        private void UpdateDatabase(Stream file)
        {
            string line;

            int lineNumber = 0;
            try
            {
                using (StreamReader TextStream = new StreamReader(file))
                {
                    while (TextStream.Peek() >= 0)
                    {
                        line = TextStream.ReadLine();
                        SqlCommand command = new SqlCommand(line, this.connection);
                        lineNumber++;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ReportMessage(String.Format("{0} Funzione UpdateDatabase: errore eseguendo la linea n. {1} motivo: {2}", DateTime.Now, lineNumber, ex.ToString()));
                throw;
            }
        }


        /// <summary>
        /// Aggiorna i dati del database usando un file sequenziale
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        private void UpdateDatabase(int updateNumber)
        {
            try
            {
                FileStream file = new FileStream(LocalUpdatePathName(updateNumber), FileMode.Open);
                UpdateDatabase(file);
                file.Close();
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ReportException(ex, "UpdateDatabase");
                throw;
            }
        }


        private void CopyDirectory(string source, string target)
        {
            var diSource = new DirectoryInfo(source);
            if (!diSource.Exists)
                throw new DirectoryNotFoundException("La cartella non esiste o non può essere trovata: " + source);

            DirectoryInfo[] directories = diSource.GetDirectories();
            if (!Directory.Exists(target)) {
                Directory.CreateDirectory(target);
            }

            foreach (FileInfo file in diSource.GetFiles())
                file.CopyTo(Path.Combine(target, file.Name), true);

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in directories)
            {
                CopyDirectory(diSourceSubDir.FullName, Path.Combine(target, diSourceSubDir.Name));
            }
        }


        private void CopyUpdateFiles(int updateNumber)
        {
            try
            {
                // determino il percorso di installazione del server
                string installedNewWusDirectory = NewWusDirectory();
                string installedFile3dDirectory = File3dDirectory();
                // creo le cartelle se non esistono
                Directory.CreateDirectory(installedNewWusDirectory);
                Directory.CreateDirectory(installedFile3dDirectory);
                // copio le cartelle in locale di download, a installlazione avvenuta
                CopyDirectory(this.LocalUpdateNewWusDirectory(updateNumber), installedNewWusDirectory);
                CopyDirectory(this.LocalUpdateFile3dDirectory(updateNumber), installedFile3dDirectory);
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ReportException(ex, "CopyUpdateFiles");
            }
        }


        /// <summary>
        /// Cancella il file zip di aggiornamento del database scaricato
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        private void RemoveCompressedUpdateFile(int updateNumber)
        {
            try
            {
                File.Delete(LocalCompressedUpdateFileName(updateNumber));
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ReportException(ex, "RemoveCompressedUpdateFile");
            }
        }


        /// <summary>
        /// Rinomina la cartella temporanea estratta dall'aggiornamento
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        private void RenameUpdateDirectory(int updateNumber)
        {
            try
            {
                Directory.Move(LocalUpdateTempPath(updateNumber), LocalUpdateOkTempPath(updateNumber));
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ReportException(ex, "RenameUpdateDirectory");
            }
        }

        /// <summary>
        /// Cancella la cartella temporanea estratta dall'aggiornamento
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        private void RemoveUpdateDirectory(int updateNumber)
        {
            File.Delete(LocalUpdateTempPath(updateNumber));
        }


        /// <summary>
        /// Installa l'aggiornamento database
        /// </summary>
        /// <param name="updateNumber">
        /// Numero dell'aggiornamento
        /// </param>
        private void InstallUpdate(int updateNumber)
        {
            Stream updateData = ExtractUpdateFile(updateNumber);
            UpdateDatabase(updateData);
        }


        private void InstallUpdate2(int updateNumber)
        {
            ExtractUpdateFile2(updateNumber);
            UpdateDatabase(updateNumber);
            CopyUpdateFiles(updateNumber);
            _installedDatabaseUpdates.Add(updateNumber);
        }


        /// <summary>
        /// Installa gli aggiornamenti database
        /// </summary>
        ///<param name="myVersion">La versione attuale del database</param>
        ///<param name="lastPublicVersion">L'ultima versione del database</param>
        private void InstallUpdates(int myVersion, int lastPublicVersion)
        {
            while (myVersion < lastPublicVersion)
            {
                myVersion += 1;
                log.ReportMessage(String.Format("{0} Inizio aggiornamento n. {1}", DateTime.Now, myVersion));

                string localUpdateFile = LocalCompressedUpdateFileName(myVersion);
                if (File.Exists(localUpdateFile) && CheckUpdateFile(myVersion))
                {
                    InstallUpdate2(myVersion);
                }
                else
                {
                    log.ReportMessage(String.Format("{0} File {1} non trovato/non ancora scaricato/non corretto. Installazione interrotta", DateTime.Now, localUpdateFile));
                    break;
                }
                log.ReportMessage(String.Format("{0} Fine aggiornamento n. {1}", DateTime.Now, myVersion));
            }

        }


        /// <summary>
        /// Aggiorna il database locale
        /// </summary>
        public void Update()
        {
            int myDatabaseVersion = 0; 
            int lastPublicVersion = 0;

            // se la bancadati è crittografata me assicuro che sia installata la chiave simmetrica per decodificarla
            if (_databaseEncyptedVersion == true && _keyBancadatiExist == false )
            {
                throw new Exception(String.Format("{0} Update() Impossibile scaricare gli aggiornamentine: chiave simmetrica non trovata", DateTime.Now));
            }

            openBancadatiConnections();
            try
            {
                // determino la versione attuale del database
                myDatabaseVersion = MyDatabaseVersion();
                if (myDatabaseVersion == -1)
                {
                    return;
                }

                // determino l'ultima versione pubblica della bancadati
                // qualora il database sia crittografato e non sia stata installata la chiave bancadati (_keyBancadatiExist == false)
                // non scarico alcun file per non mandare in eccezione la dll
                // E' lo stesso motivo per cui controllo _databaseEncyptedVersion in condizione and nell'if successivo
                lastPublicVersion = LastPublicVersion();
                if (myDatabaseVersion < lastPublicVersion)
                {
                    // scarico e installo gli aggiornamenti
                    InstallUpdates(myDatabaseVersion, lastPublicVersion);
                }
            }
            catch (Exception ex)
            {
                log.ReportException(ex, "UpdateDatabase");
                closeBancadatiConnections();
                throw;
            }
            closeBancadatiConnections();
        }


        /// <summary>
        /// Scarica gli aggiornamenti database
        /// </summary>
        public void DownloadDatabaseUpdates()
        {
            int myDatabaseVersion = 0;
            int lastPublicVersion = 0;


            // se la bancadati è crittografata me assicuro che sia installata la chiave simmetrica per decodificarla
            if (_databaseEncyptedVersion == true && _keyBancadatiExist == false)
            {
                throw new Exception(String.Format("{0} DownloadDatabaseUpdates() Impossibile scaricare gli aggiornamentine: chiave simmetrica non trovata", DateTime.Now));
            }

            openBancadatiConnections();

            try
            {

                // determino la versione attuale del database
                myDatabaseVersion = MyDatabaseVersion();
                if (myDatabaseVersion == -1)
                    // NB: carenza di dati nella base dati
                    return;

                // determino l'ultima versione pubblica della bancadati
                // qualora il database sia crittografato e non sia stata installata la chiave bancadati (_keyBancadatiExist == false)
                // non scarico alcun file per non mandare in eccezione la dll
                // E' lo stesso motivo per cui controllo _databaseEncyptedVersion in condizione and nell'if successivo
                lastPublicVersion = LastPublicVersion();

                // ho un aggiornamento da scaricare?
                if (myDatabaseVersion < lastPublicVersion)
                {
                    // scarico gli aggiornamenti
                    DownloadUpdates(myDatabaseVersion, lastPublicVersion);
                }
            }
            catch (Exception ex)
            {
                log.ReportException(ex, "DownloadDatabaseUpdates");
                closeBancadatiConnections();
                throw;
            }
            closeBancadatiConnections();
        }


        /// <summary>
        /// Verifica se esistono aggiornamenti database
        /// </summary>
        /// <returns>
        /// True se esistono aggiornamenti database
        /// </returns>
        public bool ExistDatabaseUpdates()
        {
            int myDatabaseVersion = 0;
            int lastPublicVersion = 0;

            openBancadatiConnections();

            try
            {

                // determino la versione attuale del database
                myDatabaseVersion = MyDatabaseVersion();
                if (myDatabaseVersion == -1)
                    // NB: carenza di dati nella base dati
                    return false;

                // determino l'ultima versione pubblica della bancadati
                // qualora il database sia crittografato e non sia stata installata la chiave bancadati (_keyBancadatiExist == false)
                // non scarico alcun file per non mandare in eccezione la dll
                // E' lo stesso motivo per cui controllo _databaseEncyptedVersion in condizione and nell'if successivo
                lastPublicVersion = LastPublicVersion();

                // ho un aggiornamento da scaricare?
                if (myDatabaseVersion < lastPublicVersion)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.ReportException(ex, "ExistDatabaseUpdates");
            }
            finally
            {
                closeBancadatiConnections();
            }
            return false;
        }


        /// <summary>
        /// Verifica se sono stati scaricati aggiornamenti database
        /// </summary>
        /// <returns>
        /// True se sono stati scaricati aggiornamenti database
        /// </returns>
        public bool ExistDownloadedDatabaseUpdates()
        {
            int myDatabaseVersion = 0;
            int lastPublicVersion = 0;

            openBancadatiConnections();

            try
            {

                // determino la versione attuale del database
                myDatabaseVersion = MyDatabaseVersion();
                if (myDatabaseVersion == -1)
                    // NB: carenza di dati nella base dati
                    return false;

                // determino l'ultima versione pubblica della bancadati
                // qualora il database sia crittografato e non sia stata installata la chiave bancadati (_keyBancadatiExist == false)
                // non scarico alcun file per non mandare in eccezione la dll
                // E' lo stesso motivo per cui controllo _databaseEncyptedVersion in condizione and nell'if successivo
                lastPublicVersion = LastPublicVersion();

                // ho un aggiornamento da scaricare?
                if (myDatabaseVersion < lastPublicVersion)
                {
                    string update = LocalCompressedUpdateFileName(myDatabaseVersion + 1);
                    if (File.Exists(update))
                        return true;
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ReportException(ex, "ExistDatabaseUpdates");
            }
            finally
            {
                closeBancadatiConnections();
            }
            return false;
        }


        /// <summary>
        /// Verifica se sono stati scaricati aggiornamenti database
        /// </summary>
        /// <returns>
        /// True se sono stati scaricati aggiornamenti database
        /// </returns>
        public static bool HaveDatabaseUpdatesBeenDownloaded()
        {
            VehiclesDbUpdateClient UpdateClient;

            UpdateClient = new VehiclesDbUpdateClient();
            return UpdateClient.ExistDownloadedDatabaseUpdates();
        }

    }
}
