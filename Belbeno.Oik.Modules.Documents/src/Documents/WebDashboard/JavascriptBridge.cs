using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.WebDashboard
{
    /// <summary>
    /// The object the web page reaches from its scripts. A point the page asks for joins the owner's
    /// status or analog list, which the owner's polling keeps updated; the page reads the same
    /// object again for the fresh value. Retro reads go to the owner's archive methods.
    /// </summary>
    [ComVisible(true)]
    public class JavascriptBridge
    {
        private readonly WebDashboardDocumentViewModel _owner;

        public JavascriptBridge(WebDashboardDocumentViewModel owner)
        {
            _owner = owner;
        }

        public TmStatus GetTmStatus(int ch, int rtu, int point)
        {
            lock (_owner.TmStatuses)
            {
                var status = _owner.TmStatuses.FirstOrDefault(s => s.TmAddr.Equals(new TmAddr(TmType.Status, ch, rtu, point)));
                if (status == null)
                {
                    status = new TmStatus(ch, rtu, point);
                    _owner.TmStatuses.Add(status);
                }
                return status;
            }
        }

        public TmAnalog GetTmAnalog(int ch, int rtu, int point)
        {
            lock (_owner.TmAnalogs)
            {
                var analog = _owner.TmAnalogs.FirstOrDefault(a => a.TmAddr.Equals(new TmAddr(TmType.Analog, ch, rtu, point)));
                if (analog == null)
                {
                    analog = new TmAnalog(ch, rtu, point);
                    _owner.TmAnalogs.Add(analog);
                }
                return analog;
            }
        }

        public IReadOnlyCollection<ITmAnalogRetro> GetTmAnalogRetro(int ch, int rtu, int point, string startTime, string endTime, int step)
            => Task.Run(() => _owner.GetTmAnalogRetro(GetTmAnalog(ch, rtu, point), startTime, endTime, step)).GetAwaiter().GetResult();

        public IReadOnlyCollection<ITmAnalogRetro> GetTmAnalogImpulseArchiveAverage(int ch, int rtu, int point, string startTime, string endTime, int step)
            => Task.Run(() => _owner.GetTmAnalogImpulseArchiveAverage(GetTmAnalog(ch, rtu, point), startTime, endTime, step)).GetAwaiter().GetResult();

        public IReadOnlyCollection<ITmAnalogRetro> GetTmAnalogImpulseArchiveInstant(int ch, int rtu, int point, string startTime, string endTime)
            => Task.Run(() => _owner.GetTmAnalogImpulseArchiveInstant(GetTmAnalog(ch, rtu, point), startTime, endTime)).GetAwaiter().GetResult();
    }
}
