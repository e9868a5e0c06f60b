/*
 * Kinds of general event: unknown, and the start and end of drag and drop.
 */
using Belbeno.Oik.Utils.Services;
using Belbeno.Oik.Tm;

namespace AppBaseNs.Interfaces
{
    public enum GeneralEventType { Unknown, DragDropBegin, DragDropEnd }
}
