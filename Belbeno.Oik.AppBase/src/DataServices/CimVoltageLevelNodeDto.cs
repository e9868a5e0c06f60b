/*
 * A voltage level record with a Guid, a ModusKey and the voltage as a whole number of volts.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class CimVoltageLevelNodeDto
    {
        public Guid Id { get; set; }
        public string ModusKey { get; set; }
        public int VoltageInVolts { get; set; }
    }
}
