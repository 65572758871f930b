using System;
using System.Threading;

namespace IdfSoftware.Common
{
    public static class ProcessThreadOps
    {
        public enum ThreadEndReason
        {
            NoResponse,
            Completed,
            Timeout
        }

        // Runs method(parameter) on a thread of its own and waits at most timeoutSecs; a thread still running is aborted.
        public static void ExeAWholeThread(ParameterizedThreadStart method, object parameter, ref ThreadEndReason endReason, int timeoutSecs)
        {
            var thread = new Thread(method) { IsBackground = true };
            thread.Start(parameter);
            if (thread.Join(TimeSpan.FromSeconds(timeoutSecs)))
            {
                endReason = ThreadEndReason.Completed;
                return;
            }
            endReason = ThreadEndReason.Timeout;
            thread.Abort();
        }
    }
}
