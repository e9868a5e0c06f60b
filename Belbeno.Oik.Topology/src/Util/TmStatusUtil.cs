using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Topology.Util;

public static class TmStatusUtil
{
    /// <summary>
    /// Off is never conductive; for statuses with a class, a drawout in maintenance or checkup
    /// position is also non-conductive.
    /// </summary>
    public static bool IsConductive(TmStatus tmStatus)
    {
        if (tmStatus.IsOff)
        {
            return false;
        }

        // Видимо по ТМ1 работает логика подключения под напряжение на сервере,
        // после перетягивания тележки из РПО или РПУ в рабочее положение
        // подаётся блокировка и требуется нажатие кнопки под напряжением КПИ

        if (tmStatus.ClassId > 0)
        {
            if (tmStatus.IsDrawoutUnderMaintenance || tmStatus.IsDrawoutUnderCheckup)
            {
                return false;
            }
        }
 
        return true;
    }

    /// <summary>
    /// A drawout (a status with a class) racked out into its maintenance position is out of the
    /// circuit.
    /// </summary>
    public static bool IsDrawoutDisconnected(TmStatus tmStatus)
    {
        return tmStatus.ClassId > 0 && tmStatus.IsDrawoutUnderMaintenance;
    }
}
