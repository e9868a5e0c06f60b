/*
 * Sends Delta server trace commands as named JSON operations through the native call of the
 * connection chosen by SetCid. Components are listed from a reply and are then addressed by their
 * Id, together with a numeric trace level.
 */
using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>Уровень трассировки компонента Дельты.</summary>
    public enum DeltaTraceTypes
    {
        Physical = 1,
        Logical = 2,
        Protocol = 3,
        Current = 4,
    }

    /// <summary>Компонент Дельты (канал опроса): номер и имя.</summary>
    public class DeltaComponent
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>Трассировка сервера Дельта по его соединению (SetCid).</summary>
    public interface IDeltaApi
    {
        void SetCid(int cid);
        Task<IReadOnlyCollection<DeltaComponent>> GetComponents();
        Task RegisterTracer();
        Task UnRegisterTracer();
        Task TraceComponent(DeltaComponent component, DeltaTraceTypes type);
        Task StopTrace();
    }
}

namespace Belbeno.Oik.Tm.Api
{
    /// <summary>
    /// The Delta server's trace calls; its messages come to the connection's callback as "TR" datagrams.
    /// </summary>
    public class DeltaApi : IDeltaApi
    {
        /// <summary>
        /// Zero until SetCid is called; every call uses the value set last.
        /// </summary>
        private int _cid;

        public void SetCid(int cid) => _cid = cid;

        /// <summary>
        /// The native call runs on the thread pool so that a blocking call does not hold up the
        /// caller. Operations without parameters pass null args.
        /// </summary>
        private Task<JsonObject> Call(string op, JsonObject args = null) => Task.Run(() => Tms.Native.Call(_cid, op, args));

        /// <summary>
        /// The reply must hold a "components" array; a component without "name" gets a null Name.
        /// </summary>
        public async Task<IReadOnlyCollection<DeltaComponent>> GetComponents() =>
            (await Call("delta.components"))["components"]!.AsArray()
            .Select(c => new DeltaComponent { Id = (int)c!["id"]!, Name = (string)c["name"] }).ToList();

        public Task RegisterTracer() => Call("delta.register");

        public Task UnRegisterTracer() => Call("delta.unregister");

        /// <summary>
        /// Only the component's Id is sent, with the trace level as its integer value, for example
        /// Protocol as 3.
        /// </summary>
        public Task TraceComponent(DeltaComponent component, DeltaTraceTypes type) =>
            Call("delta.trace", new JsonObject { ["component"] = component.Id, ["type"] = (int)type });

        public Task StopTrace() => Call("delta.stop");
    }
}
