/*
 * Implements ILog by appending plain text to VehiclesDbUpdateClientApp.log. The relative name
 * resolves against the process's current directory, not the executable's folder. Each method opens
 * the file in Append mode, which creates it if absent, writes its lines plus a blank separator
 * line and closes it, so no handle is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using DRAROTEC.BancaDati.Update;

namespace VehiclesDbUpdateClientApp {
    class Log : ILog {
        #region ILog Members
        public void ReportException(Exception ex) {
            // Logs with an empty function name.
            ReportException(ex, "");
        }
        public void ReportException(Exception ex, string functionName) {
            var oLogFile = new StreamWriter(File.Open("VehiclesDbUpdateClientApp.log", FileMode.Append));
            oLogFile.WriteLine("{0} Eccezione - funzione: {1}", DateTime.Now, functionName);
            // Walks the InnerException chain from the outermost exception inward, writing message,
            // HResult and type for each level.
            while (ex != null) {
                oLogFile.WriteLine(ex.Message);
                oLogFile.WriteLine("HResult=" + ex.HResult);
                oLogFile.WriteLine("Type=" + ex.GetType());
                // Se la Exception è un' errore di connessione di .Net 
                // esegui il report di altre informazioni 
                if (ex is SocketException) {
                    SocketException se = ex as SocketException;
                    if (se != null) {
                        oLogFile.WriteLine("ErrorCode=" + se.ErrorCode);
                        oLogFile.WriteLine("NativeErrorCode=" + se.NativeErrorCode);
                        oLogFile.WriteLine("SocketErrorCode=" + se.SocketErrorCode);
                    }
                }
                ex = ex.InnerException;
            }
            oLogFile.WriteLine("");
            oLogFile.Close();
        }
        #endregion

        #region ILog Members
        public void ReportInstalledUpdates(List<VehiclesDbUpdate> installedUpdates) {
            StreamWriter oLogFile = new StreamWriter(File.Open("VehiclesDbUpdateClientApp.log", FileMode.Append));
            // One line per update number. An empty list writes only the blank separator.
            foreach (VehiclesDbUpdate vehiclesDbUpdate in installedUpdates) {
                oLogFile.WriteLine(string.Format("Installato aggiornamento n. {0}", vehiclesDbUpdate.Number));
            }
            oLogFile.WriteLine("");
            oLogFile.Close();
        }
        #endregion

        #region ILog Members
        public void ReportMessage(string message) {
            StreamWriter oLogFile = new StreamWriter(File.Open("VehiclesDbUpdateClientApp.log", FileMode.Append));
            oLogFile.WriteLine(message);
            oLogFile.WriteLine("");
            oLogFile.Close();
        }
        #endregion

        #region ILog Members
        public void ReportMessageWithTimestamp(string message) {
            StreamWriter oLogFile = new StreamWriter(File.Open("VehiclesDbUpdateClientApp.log", FileMode.Append));
            // DateTime.Now is formatted with the current culture's default pattern.
            message = string.Format("{0} {1}", DateTime.Now, message);
            oLogFile.WriteLine(message);
            oLogFile.WriteLine("");
            oLogFile.Close();
        }
        #endregion
    }
}
