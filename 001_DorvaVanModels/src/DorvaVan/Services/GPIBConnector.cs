/*
 * Drives a GPIB instrument through VISA's C functions. Connect opens a default resource manager
 * and then a session to GPIB0::<address>::INSTR, and both handles stay in fields until Disconnect
 * closes them. Send writes ASCII text ending in a line feed, and ReceiveRaw gathers the reply in
 * 1024-byte reads; Query joins the two and passes the bytes to ConnectorHelper.ToReply. Every VISA
 * status that is checked goes through Check. FindResources opens its own resource manager, so it
 * works without a connection.
 */
using System.Runtime.InteropServices;
using System.Text;
using DorvaVan.Exceptions;
using DorvaVan.Interfaces;
using DorvaVan.Models;

namespace DorvaVan.Services
{
    /// <summary>
    /// GPIB through the VISA C library (visa32): the instrument is GPIB0::&lt;address&gt;::INSTR.
    /// </summary>
    public class GPIBConnector : IConnector
    {
        private const string Visa = "visa32";
        /// <summary>
        /// A success status that viRead returns when the buffer filled before the message ended;
        /// ReceiveRaw keeps reading while it sees it.
        /// </summary>
        private const int VI_SUCCESS_MAX_CNT = 0x3FFF0006;
        private const int VI_ERROR_RSRC_NFOUND = unchecked((int)0xBFFF0011);
        private const int VI_ERROR_TMO = unchecked((int)0xBFFF0015);
        private const int VI_FIND_BUFLEN = 256;
        private const uint OpenTimeout = 2000;
        private const int ReadBlockSize = 1024;

        [DllImport(Visa)] private static extern int viOpenDefaultRM(out uint session);
        [DllImport(Visa)] private static extern int viOpen(uint session, string resource, uint accessMode, uint openTimeout, out uint vi);
        [DllImport(Visa)] private static extern int viWrite(uint vi, byte[] buffer, uint count, out uint returnCount);
        [DllImport(Visa)] private static extern int viRead(uint vi, byte[] buffer, uint count, out uint returnCount);
        [DllImport(Visa)] private static extern int viClose(uint vi);
        [DllImport(Visa)] private static extern int viFindRsrc(uint session, string expression, out uint findList, out uint returnCount, byte[] description);
        [DllImport(Visa)] private static extern int viFindNext(uint findList, byte[] description);

        private uint _resourceManager;
        private uint _vi;

        /// <summary>
        /// A session handle of 0 stands for no session: Connect sets _vi and Disconnect resets it
        /// to 0.
        /// </summary>
        public bool IsConnected => _vi != 0;

        public EndOfTerminal EOT => EndOfTerminal.LineFeed;

        private uint Session => _vi != 0 ? _vi : throw new CorresponderException(ExceptionType.NotConnected, "Not connected.");

        /// <summary>
        /// A negative VISA status → CorresponderException; success codes pass through.
        /// </summary>
        private static int Check(int status)
        {
            // Non-negative codes, VI_SUCCESS_MAX_CNT among them, are returned so callers can tell
            // the kinds of success apart.
            if (status >= 0) return status;
            var type = status switch
            {
                VI_ERROR_TMO => ExceptionType.Timeout,
                VI_ERROR_RSRC_NFOUND => ExceptionType.InvalidAddress,
                _ => ExceptionType.CommunicationError
            };
            throw new CorresponderException(type, $"VISA error 0x{status:X8}");
        }

        public void Connect(ConnectionArgs address)
        {
            Check(viOpenDefaultRM(out uint resourceManager));
            try
            {
                // The address goes into the resource name as it stands, so an address of 7 opens
                // GPIB0::7::INSTR.
                Check(viOpen(resourceManager, $"GPIB0::{address.Address}::INSTR", 0, OpenTimeout, out _vi));
            }
            catch
            {
                // The resource manager is not yet stored in _resourceManager, so without this
                // close a failed open would leave it open with nothing to close it later.
                viClose(resourceManager);
                throw;
            }
            _resourceManager = resourceManager;
        }

        public void Disconnect()
        {
            // Nothing is open, or it was already closed, so a second call does nothing.
            if (_vi == 0) return;
            viClose(_vi);
            viClose(_resourceManager);
            _vi = 0;
            _resourceManager = 0;
        }

        public void Send(string message)
        {
            // EOT is LineFeed, so "*IDN?" goes out as the bytes of "*IDN?\n".
            var data = Encoding.ASCII.GetBytes(message + EOT.ToText());
            Check(viWrite(Session, data, (uint)data.Length, out _));
        }

        public string Receive() => ConnectorHelper.ToText(ReceiveRaw());

        /// <summary>
        /// Reads while VISA says the buffer filled up (VI_SUCCESS_MAX_CNT).
        /// </summary>
        public byte[] ReceiveRaw()
        {
            var data = new List<byte>();
            var buffer = new byte[ReadBlockSize];
            int status;
            do
            {
                // With the 1024-byte buffer, a 2500-byte reply takes reads of 1024, 1024 and 452
                // bytes: the first two return VI_SUCCESS_MAX_CNT, and the third returns another
                // success status, which ends the loop.
                status = Check(viRead(Session, buffer, (uint)buffer.Length, out uint count));
                // Only the count bytes from this read are copied, because the same buffer is
                // reused on every pass.
                data.AddRange(buffer.AsSpan(0, (int)count).ToArray());
            } while (status == VI_SUCCESS_MAX_CNT);
            return data.ToArray();
        }

        public object Query(string command)
        {
            Send(command);
            return ConnectorHelper.ToReply(ReceiveRaw());
        }

        /// <summary>
        /// The GPIB instrument resources VISA knows, such as GPIB0::7::INSTR.
        /// </summary>
        internal static List<string> FindResources()
        {
            var resources = new List<string>();
            Check(viOpenDefaultRM(out uint resourceManager));
            try
            {
                var description = new byte[VI_FIND_BUFLEN];
                int status = viFindRsrc(resourceManager, "GPIB?*INSTR", out uint findList, out uint count, description);
                // Finding no resource is not an error here: an empty list is returned, and the
                // finally still closes the resource manager.
                if (status == VI_ERROR_RSRC_NFOUND) return resources;
                Check(status);
                // viFindRsrc has already written the first match into description, and count is
                // the total, so viFindNext is called count − 1 more times.
                resources.Add(ToName(description));
                for (uint i = 1; i < count; i++)
                {
                    Check(viFindNext(findList, description));
                    resources.Add(ToName(description));
                }
                viClose(findList);
            }
            finally
            {
                viClose(resourceManager);
            }
            return resources;
        }

        private static string ToName(byte[] description)
        {
            // VISA writes a zero-terminated string; when there is no zero byte, the whole buffer
            // is taken.
            int end = Array.IndexOf(description, (byte)0);
            return Encoding.ASCII.GetString(description, 0, end < 0 ? description.Length : end);
        }
    }
}
