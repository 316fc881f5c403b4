/*
 * Empty parameter type: it holds no fields and, being neither an IFrame nor a CallFrameBase, has
 * no byte encoding.
 */
using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;

namespace DorvaVan.Models.VXI11.RPCProgramParams.CallParams
{
    /// <summary>
    /// Destroy_Instr_Channel parameters
    /// </summary>
    internal class VXI11CoreDestroyInstrChannel
    { 
        public VXI11CoreDestroyInstrChannel()
        {
        }
    }
}
