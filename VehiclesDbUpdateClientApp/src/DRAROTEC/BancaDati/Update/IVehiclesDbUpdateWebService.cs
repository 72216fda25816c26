/*
 * WCF service contract with three operations: one returns a list of VehiclesDbUpdate for an update
 * number and a serial number, the others return an int and a nullable int.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace DRAROTEC.BancaDati.Update {
  [ServiceContract]
  public interface IVehiclesDbUpdateWebService {
    [OperationContract]
    List<VehiclesDbUpdate> GetUpdates(int UpdateNumber, int SentinelSerialNumber);
    [OperationContract]
    int LastPublicVersion();
    [OperationContract]
    int? FirstEncryptedVersion();
  }
}
