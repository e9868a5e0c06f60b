/*
 * Copies a reserve server's remote pipe name, signature and working flag into an editable
 * presentation object next to a local pipe name. ToModel builds a new ReserveServerState from
 * those three copied fields and leaves LocalPipeName out.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Models
{
    public class ActiveReserveServerPresentation
    {
        /// <summary>
        /// remoteReserveServerState must not be null, because its properties are read directly.
        /// </summary>
        public ActiveReserveServerPresentation(string localPipeName, ReserveServerState remoteReserveServerState)
        {
            LocalPipeName = localPipeName;

            RemotePipeName = remoteReserveServerState.RemotePipeName;
            Signature = remoteReserveServerState.Signature;
            IsWorking = remoteReserveServerState.IsWorking;
        }

        public BroadcastServerSignature Signature { get; set; } = null!;

        public string LocalPipeName { get; set; } = string.Empty;

        public string RemotePipeName { get; set; } = string.Empty;
        
        public bool IsWorking { get; set; }

        public ReserveServerState ToModel() => new ()
        {
            RemotePipeName = RemotePipeName,
            Signature = Signature,
            IsWorking = IsWorking
        };
    }
}
