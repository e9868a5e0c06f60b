/*
 * Turns a voltage-level name such as "10,5кВ" into an integer in volts. The part before "кВ" is
 * split into whole kilovolts and up to three fractional digits, and any text it cannot use yields
 * 0.
 */
using System;

namespace Belbeno.Oik.Utils;

public static class XsdeUtil
{
    /// <summary>
    /// cim:BaseVoltage.nominalVoltage - содержит масимально возможный вольтаж (635 кВ)
    /// phantom:VoltageLevel.Name - не содержит вольтажа
    /// Integer способен содержать и 2147483647 кВ.
    /// </summary>
    public static int VoltageLevelNameToVolts(string voltageLevelName)
    {
        if (voltageLevelName == null)
        {
            return 0;
        }

        var ikvIndex = voltageLevelName.IndexOf("кВ", StringComparison.Ordinal);
        // An index of 0 also returns 0, so the name must not start with "кВ".
        if (ikvIndex <= 0)
        {
            return 0;
        }

        var split = voltageLevelName.Substring(0, ikvIndex).Split('.', ',');

        if (split.Length == 0)
        {
            return 0;
        }

        // For "10,5кВ" the parts are "10" and "5"; "5" is padded to "500", giving 10*1000+500 =
        // 10500.
        var vin = ConvertUtils.ParseInt(split[0], 0) * 1000;
        if (split.Length == 2)
        {
            // Fraction digits beyond three are cut off, so "0,12345" contributes 123. With three
            // or more parts the fraction is ignored.
            var vdop = ConvertUtils.ParseInt(split[1].PadRight(3, '0').Substring(0, 3), 0);
            vin += vdop;
        }

        return vin;
    }
}
