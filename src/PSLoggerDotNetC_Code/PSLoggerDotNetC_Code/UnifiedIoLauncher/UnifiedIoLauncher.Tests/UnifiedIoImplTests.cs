using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using IdfSoftware.Contracts;

using Xunit;

namespace UnifiedIoLauncher.Tests
{
    public class UnifiedIoImplTests
    {
        private const string LedmPath = "/DevMgmt/ProductConfigDyn.xml";
        private const string Xml = "<ProductConfigDyn><SerialNumber>CN12345</SerialNumber></ProductConfigDyn>";

        [Fact]
        public void VerifyAddressIsTrueOnlyForAnAddressTheSourceResolves()
        {
            var unifiedIo = new UnifiedIoImpl();
            Assert.False(unifiedIo.VerifyAddress());
            unifiedIo.Initialize(UnifiedLedmSource.Ip, "127.0.0.1:8080");
            Assert.True(unifiedIo.VerifyAddress());
            unifiedIo.Initialize(UnifiedLedmSource.PortName, "IP_127.0.0.1:8080");
            Assert.True(unifiedIo.VerifyAddress());
            unifiedIo.Initialize(UnifiedLedmSource.PortName, "USB001");
            Assert.False(unifiedIo.VerifyAddress());
        }

        [Fact]
        public void GetLedmDataReadsTheDeviceXmlWithOrWithoutTheLeadingSlash()
        {
            var unifiedIo = ConnectToDevice(out var device);
            new Thread(() => Serve(device, 2)) { IsBackground = true }.Start();
            Assert.Equal(Xml, unifiedIo.GetLedmData(LedmPath));
            Assert.Equal(Xml, unifiedIo.GetLedmData(LedmPath.Substring(1)));
            device.Stop();
        }

        [Fact]
        public void GetLedmDataIsEmptyBeforeInitializeAndWhenNothingListens()
        {
            Assert.Equal(string.Empty, new UnifiedIoImpl().GetLedmData(LedmPath));
            var unifiedIo = ConnectToDevice(out var device);
            device.Stop();
            Assert.Equal(string.Empty, unifiedIo.GetLedmData(LedmPath));
        }

        [Fact]
        public void GetLedmDataFromADeviceThatNeverAnswersTimesOut()
        {
            var unifiedIo = ConnectToDevice(out var device);
            Assert.Equal("HPSaHPsA LEDM TIMEOUT HPsA", unifiedIo.GetLedmData(LedmPath));
            device.Stop();
        }

        // The printer: a listener on 127.0.0.1 that takes connections but answers only where Serve runs.
        private static UnifiedIoImpl ConnectToDevice(out TcpListener device)
        {
            device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            var unifiedIo = new UnifiedIoImpl();
            unifiedIo.Initialize(UnifiedLedmSource.Ip, device.LocalEndpoint.ToString());
            return unifiedIo;
        }

        // Answers requests with the XML for LedmPath, and nothing for any other path.
        private static void Serve(TcpListener device, int requests)
        {
            for (var i = 0; i < requests; i++)
            {
                using (var client = device.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()))
                {
                    var body = reader.ReadLine().Split(' ')[1] == LedmPath ? Xml : string.Empty;
                    while (reader.ReadLine() != string.Empty)
                    {
                    }
                    writer.Write("HTTP/1.1 200 OK\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n{1}", body.Length, body);
                }
            }
        }
    }
}
