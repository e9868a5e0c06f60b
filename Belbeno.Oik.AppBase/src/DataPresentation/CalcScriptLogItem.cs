/*
 * Log message stamped with the local time at which the item was constructed.
 */
using System;

namespace AppBaseNs.DataPresentation;

public class CalcScriptLogItem
{
    public DateTime Time { get; }

    public string Message { get; }

    public CalcScriptLogItem(string message)
    {
        Time = DateTime.Now;
        Message = message;
    }
}
