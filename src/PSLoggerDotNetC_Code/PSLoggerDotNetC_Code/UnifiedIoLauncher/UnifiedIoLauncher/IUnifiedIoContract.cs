using System.ServiceModel;

namespace IdfSoftware.Contracts
{
    public enum UnifiedLedmSource
    {
        Ip,
        PortName
    }

    [ServiceContract]
    public interface IUnifiedIoContract
    {
        [OperationContract]
        void Initialize(UnifiedLedmSource source, string host);

        [OperationContract]
        bool VerifyAddress();

        [OperationContract]
        string GetLedmData(string ledmFilePath);
    }

    public static class UnifiedIoEndpoint
    {
        public static string GetServiceEndpoint(string guid)
        {
            return "net.pipe://localhost/UnifiedIo/" + guid;
        }
    }
}
