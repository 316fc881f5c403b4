/*
 * Runs an endless background loop that forces a garbage collection, waits for finalizers and then
 * asks Windows to trim the process working set. Each pass waits the given number of seconds first.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace OSACommunicationAssistant.Helpers
{
    internal partial class FlushMemoryHelper
    {
        /// <summary>  
        /// 释放内存  
        /// </summary>  
        /// <param name="interval">时间间隔，单位秒</param>  
        public void Flush(double interval)
        {
            try
            {
                // LongRunning gives the endless loop its own thread instead of holding a pool
                // thread. Flush returns at once and the loop never stops.
                Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        Task.Delay(TimeSpan.FromSeconds(interval)).Wait();
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        IntPtr pHandle = System.Diagnostics.Process.GetCurrentProcess().Handle;
                        // Passing -1 for both sizes tells Windows to remove as many pages as it
                        // can from the working set.
                        SetProcessWorkingSetSize(pHandle, -1, -1);
                    }
                }, TaskCreationOptions.LongRunning);
            }

            catch (Exception ex)
            {
                App.Logger.ExceptionLog(ex);
            }
        }
    }
}
