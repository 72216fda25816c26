/*
 * Logging contract that reports exceptions (with or without a function name), lists of installed
 * updates, and plain or timestamped messages.
 */
using System;
using System.Collections.Generic;
using DRAROTEC.BancaDati.Update;

public interface ILog {
  void ReportException(Exception ex);
  void ReportException(Exception ex, string functionName);
  void ReportInstalledUpdates(List<VehiclesDbUpdate> installedUpdates);
  void ReportMessage(string message);
  void ReportMessageWithTimestamp(string message);
}
