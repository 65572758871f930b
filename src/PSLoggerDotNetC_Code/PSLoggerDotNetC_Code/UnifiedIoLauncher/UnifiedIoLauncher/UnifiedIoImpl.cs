/*
 * Serves the contract by building a unified I/O device address and fetching LEDM documents from it
 * with HTTP GET requests. Initialize must come first: it stores the source kind and host and
 * builds Address from an IP address or a port name. Any other source leaves Address as it was.
 * VerifyAddress reports whether an address exists. GetLedmData runs GetLedmDataBasic through
 * ProcessThreadOps with a 10-second limit and shares one LedmParams object with it: the path goes
 * in and the response text comes back. A timeout replaces the result with a fixed marker string.
 */
using System;
using System.Runtime.ExceptionServices;

using HPUnifiedIODotNET;

using HP.SSF.Common;

using IdfSoftware.Common;
using IdfSoftware.Contracts;

namespace UnifiedIoLauncher
{
    public class UnifiedIoImpl : IUnifiedIoContract
    {
        private const string Method = "GET";
        private const string ContentType = "text/xml";
        private const int ledmWebRequestTimeoutSecs = 10;                                                 // LEDM web request timeout in seconds

        private string BaseHost { get; set; }
        private UnifiedLedmSource Source { get; set; }

        private UnifiedIODotNET.Address Address { get; set; }

        public void Initialize(UnifiedLedmSource source, string host)
        {
            Program.ResetIdleTimer();
            try
            {

                Source = source;
                BaseHost = host;
                // A source other than Ip or PortName keeps any earlier Address, so VerifyAddress
                // may still return true.
                switch (Source)
                {
                    case UnifiedLedmSource.Ip:
                        Address = UnifiedIODotNET.Address.CreateAddressFromIPAddress(BaseHost);
                        break;
                    case UnifiedLedmSource.PortName:
                        Address = UnifiedIODotNET.Address.CreateAddressFromPortName(BaseHost);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown error initializing UnifiedIo: {0}", ex);
                DebugLog.LogDebugMessage(string.Format("Unknown error initializing UnifiedIo: {0}", ex));
            }
        }

        public bool VerifyAddress()
        {
            Program.ResetIdleTimer();
            return Address != null;
        }

        /// <summary>
        /// Lets the catch below also receive corrupted-state exceptions, such as access violations,
        /// that the runtime would otherwise not deliver to managed catch blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void GetLedmDataBasic(Object lps)
        {
            LedmParams ps = lps as LedmParams;
            // Cleared before any work, so every early return below yields an empty string rather
            // than a stale value.
            ps.ledmdataStr = string.Empty;

            Program.ResetIdleTimer();
            try
            {
                if (Address == null)
                {
                    return;
                }

                var http = Address.CreateHTTPRequest(StreamType.HTTP2);
                if (http == null)
                {
                    return;
                }
                http.SetMethod(Method);
                http.SetContentType(ContentType);
                // Adds a leading slash when it is missing: "ledm/x" becomes "/ledm/x" and
                // "/ledm/x" stays as it is. An empty path makes Substring throw, which the catch
                // turns into an empty result.
                http.SetURI(string.Format("{0}{1}", ps.ledmFilePath.Substring(0, 1) == "/" ? string.Empty : "/", ps.ledmFilePath));

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Ledm Request: " + Method);
                    DebugLog.LogDebugMessage("Ledm Request: " + ContentType);
                    DebugLog.LogDebugMessage("Ledm Request: " + string.Format("{0}{1}", ps.ledmFilePath.Substring(0, 1) == "/" ? string.Empty : "/", ps.ledmFilePath));
                }

                var response = http.GetResponse();
                if (response == null)
                {
                    return;
                }
                DebugLog.LogDebugMessage("Ledm response: " + response.GetContentAvailable());
                DebugLog.LogDebugMessage("Ledm response: " + response.GetContentType());
                // This is the only place where a non-empty result is set.
                ps.ledmdataStr = response.GetContent();
                DebugLog.LogDebugMessage("Ledm Response: " + ps.ledmdataStr);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting LEDM data: {0}", ex);
                DebugLog.LogDebugMessage(string.Format("Error getting LEDM data: {0}", ex));
                ps.ledmdataStr = string.Empty;
            }
        }

        public string GetLedmData(string ledmFilePath)
        {
            LedmParams ps = new LedmParams();
            try
            {
                ps.ledmFilePath = ledmFilePath;
                ProcessThreadOps.ThreadEndReason tEndReason = ProcessThreadOps.ThreadEndReason.NoResponse;
                // ExeAWholeThread writes its end reason back through tEndReason; the limit here is
                // 10 seconds.
                ProcessThreadOps.ExeAWholeThread(GetLedmDataBasic, ps, ref tEndReason, ledmWebRequestTimeoutSecs);

                // On a timeout, whatever the worker may have set is replaced by the marker string,
                // so callers can tell a timeout apart from an empty reply.
                if (ProcessThreadOps.ThreadEndReason.Timeout == tEndReason)
                {
                    ps.ledmdataStr = "HPSaHPsA LEDM TIMEOUT HPsA";
                }

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[ERROR] Failed to get LEDM data: " + ex.ToString());
                }
            }
            // If ExeAWholeThread throws before the worker starts, ledmdataStr was never assigned
            // and null is returned.
            return ps.ledmdataStr;
        }
    }

    /// <summary>
    /// One instance is shared between the calling thread and the worker thread: the caller fills
    /// ledmFilePath and the worker writes ledmdataStr.
    /// </summary>
    public class LedmParams
    {
        public string ledmFilePath;
        public string ledmdataStr;
    }
}
