/*
 * Hosts a named-pipe WCF service that exposes UnifiedIoImpl through IUnifiedIoContract, and ends
 * the process once no service call has reset an idle timer in time. The static constructor reads
 * the timeout, arms a one-shot timer and sets up debug logging before Main runs. Main takes the
 * pipe identifier from the first argument or generates a GUID, turns on exception details in
 * faults, adds the endpoint, and then blocks on console input. Service methods call ResetIdleTimer
 * to push the shutdown back. If the timer fires first, the process exits with code 1.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

using HP.SSF.Common;

using IdfSoftware.Contracts;

namespace UnifiedIoLauncher
{
    class Program
    {
        /// <summary>
        /// Read once from configuration, then reused by every timer reset so that each reset
        /// restarts the full countdown.
        /// </summary>
        private static readonly TimeSpan IdleTimeout;
        private static readonly Timer IdleTimer;

        static Program()
        {
            IdleTimeout = GetTimeout();
            // An infinite period makes the timer fire at most once; only Change, through
            // ResetIdleTimer, moves that single deadline.
            IdleTimer = new Timer(ShutdownAfterIdle, null, IdleTimeout, Timeout.InfiniteTimeSpan);

            // Initialize DebugLog
            DebugLog.Init(
                "SOFTWARE\\MellaDor\\HPSATest",
                "C:\\ProgramData\\MellaDor\\HP Support Framework\\Debug",
                "unifiedio",
                false);

            if (DebugLog.IsDebug)
            {
                DebugLog.LogWithProductInfo(
                    Assembly.GetEntryAssembly().GetName().Name, Assembly.GetExecutingAssembly().GetName().Name,
                    System.Windows.Forms.Application.ProductVersion, true);
            }
        }

        /// <summary>
        /// A missing or non-numeric IdleTimeoutMinutes falls back to 10 minutes; fractions are
        /// allowed, so "2.5" gives 2 minutes 30 seconds.
        /// </summary>
        private static TimeSpan GetTimeout()
        {
            double mins;
            if (double.TryParse(
                ConfigurationManager.AppSettings["IdleTimeoutMinutes"],
                out mins))
            {
                return TimeSpan.FromMinutes(mins);
            }
            return TimeSpan.FromMinutes(10);
        }

        private static void ShutdownAfterIdle(object state)
        {
            Console.WriteLine("UnifiedIoLauncher timed out. Shutting down.");
            DebugLog.LogDebugMessage("UnifiedIoLauncher timed out. Shutting down.");
            if (DebugLog.IsDebug)
            {
                DebugLog.LogWithProductInfo(
                    Assembly.GetEntryAssembly().GetName().Name, Assembly.GetExecutingAssembly().GetName().Name,
                    System.Windows.Forms.Application.ProductVersion, false);
            }
            // Runs on a thread-pool thread, so it ends the process even while Main is blocked in
            // ReadLine; exit code 1 separates an idle shutdown from pressing Enter.
            Environment.Exit(1);
        }

        internal static void ResetIdleTimer()
        {
            IdleTimer.Change(IdleTimeout, Timeout.InfiniteTimeSpan);
        }

        static void Main(string[] args)
        {
            try
            {
                // Clients must know this identifier to find the pipe, so a generated GUID is only
                // reachable by a client that reads the console or log output.
                var guid = args.Length > 0 ? args[0] : Guid.NewGuid().ToString();

                // Create a ServiceHost for the UnifiedIoImpl type.
                using (var serviceHost = new ServiceHost(typeof(UnifiedIoImpl)))
                {
                    ServiceDebugBehavior debug = serviceHost.Description.Behaviors.Find<ServiceDebugBehavior>();
                    // if not found - add behavior with setting turned on 
                    if (debug == null)
                    {
                        serviceHost.Description.Behaviors.Add(
                             new ServiceDebugBehavior() { IncludeExceptionDetailInFaults = true });
                    }
                    else
                    {
                        // make sure setting is turned ON
                        if (!debug.IncludeExceptionDetailInFaults)
                        {
                            debug.IncludeExceptionDetailInFaults = true;
                        }
                    }
                    // Restarts the countdown here so that the time spent on startup is not counted
                    // as idle time.
                    ResetIdleTimer();
                    serviceHost.AddServiceEndpoint(
                        typeof(IUnifiedIoContract),
                        new NetNamedPipeBinding { MaxReceivedMessageSize = 655360 },
                        UnifiedIoEndpoint.GetServiceEndpoint(guid));

                    serviceHost.Faulted += shost_Faulted;

                    // Open the ServiceHost to start listening for messages.
                    serviceHost.Open();

                    // The service can now be accessed.
                    DebugLog.LogDebugMessage(string.Format("Service is started with guid '{0}'", guid));
                    Console.WriteLine("Service is started with guid '{0}'.\nPress <ENTER> to exit.", guid);
                    // Keeps the host open until Enter is pressed; the idle timer is the other way
                    // out.
                    Console.ReadLine();

                    Console.WriteLine("Shutting down...");
                    serviceHost.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures from building or opening the host end up here, and control still falls
                // through to the flush below.
                DebugLog.LogDebugMessage(string.Format("Unknown exception. Terminating: {0}", ex));
            }

            DebugLog.Flush(true);
        }

        private static void shost_Faulted(object sender, EventArgs e)
        {
            DebugLog.LogDebugMessage(string.Format("Faulted: '{0}', '{1}'", sender, e));
        }
    }
}
