/*
 * Carries a record limit and an optional start and end time as plain settable properties, without
 * validation.
 */
using System;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using Telerik.SvgIcons;

namespace Belbeno.Oik.Webadmin.Components
{
    public class LogFilterData
    {
        /// <summary>
        /// Any int is accepted here, including zero or negative values.
        /// </summary>
        public int MaxRecords { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}
