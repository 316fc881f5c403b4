/*
 * Starts a background loop that, every timeSpan seconds, forces a full garbage collection and
 * waits for finalizers. Then, on Windows NT, it asks the OS to trim the process working set.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace OSACommunicationAssistant.Helpers
{
    internal partial class FlushMemoryHelper
    {
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        private static extern bool SetProcessWorkingSetSize(IntPtr intPtr, int min, int max);

        private void FlushMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes asks Windows to remove as many pages as possible from
                // the working set.
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
        }

        public void Flush(int timeSpan = 10)
        {
            // Any exception is swallowed and the loop goes on. Each call to Flush starts another
            // independent loop that runs until the process ends.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        FlushMemory();
                        //添加一个延时，每隔timeSpan秒执行一次
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(timeSpan));
                    }
                    catch
                    {
                    }
                }
            });
        }
    }
}
