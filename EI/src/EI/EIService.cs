/*
 * Two WCF service contracts. IWorker runs named services on byte payloads, synchronously or
 * returning an int, and can be shut down. IRoad receives start notifications and timed log
 * messages.
 */
using System;
using System.ServiceModel;

namespace EI
{
    [ServiceContract]
    public interface IWorker
    {
        [OperationContract]
        Byte[] CallService(string part_name, string svc_name, Byte[] dataStream);

        [OperationContract]
        int CallServiceAsync(string part_name, string svc_name, Byte[] dataStream);

        [OperationContract]
        void Shutdown(bool gracefully);
    }

    [ServiceContract]
    public interface IRoad
    {
        [OperationContract]
        void InformWorkStarted(string name, int flag, string msg);

        [OperationContract]
        void WriteLog(DateTime logTime, string msg);
    }
}
