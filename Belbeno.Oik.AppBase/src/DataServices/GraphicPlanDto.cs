/*
 * A plan entry for one named object, with plan and fact Tma numbers, a plan step, and float values
 * for the nominal and the upper and lower fault margins.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class GraphicPlanDto
    {
        public Guid Id { get; set; }

        public string ObjectName { get; set; }

        public int PlanTma { get; set; }

        public int FactTma { get; set; }

        public int PlanStep { get; set; }

        public float FaultMarginUpper { get; set; }

        public float FaultMarginLower { get; set; }

        public float Nominal { get; set; }
    }
}
