/*
 * Holds the state of TmAnalogProperties: the flags shown as rows, the connection set in
 * OnParametersSet, and the context menu's items and reference.
 */
using System.Collections.Generic;
using System.Linq;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Models.Monitors;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor
{
	public partial class TmAnalogProperties
	{
		/// <summary>
		/// Static and shared by all instances; the order of this list sets the order of the flag
		/// rows.
		/// </summary>
		private static readonly List<TmFlags> FlagsToDisplay =
		[
			TmFlags.Unrel,
			TmFlags.ManOff,
			TmFlags.InputHand,
			TmFlags.Req,
			TmFlags.ResChannel,
			TmFlags.Invalid,
			TmFlags.Abnormal,
			TmFlags.Alarm,
			TmFlags.Status_1,
			TmFlags.Status_2,
			TmFlags.Status_3,
			TmFlags.Status_4,
		];

		private ITmsConnection? _tmsConn;

		/// <summary>
		/// Empty until OpenSubMenu assigns the delete item.
		/// </summary>
		private IEnumerable<ContextMenuItem> _menuItems = Enumerable.Empty<ContextMenuItem>();

		/// <summary>
		/// Set by the reference capture during rendering; it cannot be used before the first render
		/// that has a tag.
		/// </summary>
		private TelerikContextMenu<ContextMenuItem> _ref = null!;
	}
}
