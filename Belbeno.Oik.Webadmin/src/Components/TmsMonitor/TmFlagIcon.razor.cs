/*
 * Draws a 20-pixel square for one flag, with a background chosen from the flag, the tag type and
 * IsActive, and with an icon when the flag has one for that type.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor
{
	/// <summary>
	/// Иконка в TmFlagRow.
	/// </summary>
	public partial class TmFlagIcon : ComponentBase
	{
		/// <summary>
		/// Флаг ТИ.
		/// </summary>
		[Parameter, EditorRequired] public TmFlags Flag { get; set; }

		/// <summary>
		/// Тип ТИ.
		/// </summary>
		[Parameter, EditorRequired] public TmType Type { get; set; }

		/// <summary>
		/// Флаг стилизации компонента. Если true, то уголки будут скруглены.
		/// </summary>
		[Parameter] public bool Rounded { get; set; } = false;

		/// <summary>
		/// Only Status_1 on a digital tag gets the extra -1px left margin; every other case uses
		/// the base classes alone.
		/// </summary>
		private string Class => _baseSvgClass + (Flag == TmFlags.Status_1 && Type == TmType.Digital ? " ml-[-1px]" : "");

		private string AdditionalClasses => Flag switch
		{
			TmFlags.Status_1 when Type == TmType.Digital => " ml-[-1px]",
			TmFlags.Alarm => " ml-[-2px]",
			_ => "",
		};

		/// <summary>
		/// Status flags have icons only for digital tags; for analog tags Icon is null and the
		/// square shows only its background.
		/// </summary>
		private IBelbenoSvgIcon? Icon => Flag switch
		{
			TmFlags.Abnormal => BelbenoSvgIcons.FlagAbnormal,
			TmFlags.Alarm => BelbenoSvgIcons.FlagHasAlarm,
			TmFlags.Invalid => BelbenoSvgIcons.FlagInvalid,
			TmFlags.Inverted => BelbenoSvgIcons.FlagInverted,
			TmFlags.InputHand => BelbenoSvgIcons.FlagManuallySet,
			TmFlags.ManOff => BelbenoSvgIcons.FlagManuallyBlocked,
			TmFlags.ResChannel => BelbenoSvgIcons.FlagResChannel,
			TmFlags.Req => BelbenoSvgIcons.FlagRequested,
			TmFlags.Unrel => BelbenoSvgIcons.FlagUnreliable,
			TmFlags.Status_1 when Type == TmType.Digital => BelbenoSvgIcons.FlagStatus1,
			TmFlags.Status_2 when Type == TmType.Digital => BelbenoSvgIcons.FlagStatus2,
			TmFlags.Status_3 when Type == TmType.Digital => BelbenoSvgIcons.FlagStatus3,
			TmFlags.Status_4 when Type == TmType.Digital => BelbenoSvgIcons.FlagStatus4,
			_ => null,
		};

		/// <summary>
		/// The first matching arm wins, and the when clause applies to both Unrel and Invalid. For
		/// example, an active Status_2 on an analog tag gives bg-yellow-500, an inactive one falls
		/// through to the last arm, and an active Status_2 on a digital tag gets the general active
		/// colour.
		/// </summary>
		private string BackgroundColor => Flag switch
		{
			TmFlags.Unrel or TmFlags.Invalid when IsActive => "bg-[#ff7474]",
			TmFlags.Abnormal when IsActive => "bg-[#ffb84c]",
			TmFlags.Status_1 when Type == TmType.Analog && IsActive => "bg-red-500",
			TmFlags.Status_2 when Type == TmType.Analog && IsActive => "bg-yellow-500",
			TmFlags.Status_3 when Type == TmType.Analog && IsActive => "bg-blue-500",
			TmFlags.Status_4 when Type == TmType.Analog && IsActive => "bg-green-500",
			_ when IsActive => "bg-[#7a87cc]",
			_ => "bg-[#c1c1c1]",
		};

		/// <summary>
		/// Флаг активации Иконки.
		/// </summary>
		[Parameter] public bool IsActive { get; set; } = true;

		/// <summary>
		/// Заголовок.
		/// </summary>
		[Parameter] public string Title { get; set; } = string.Empty;

		private readonly string _baseSvgClass = "fill-svg-fill h-[14px]";

		/// <inheritdoc />
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			// The background class comes from BackgroundColor, and Rounded adds rounded-sm.
			builder.AddAttribute(1, "class", "w-5 h-5 flex items-center justify-center " + BackgroundColor + " " + (Rounded ? "rounded-sm" : ""));
			builder.AddAttribute(2, "title", Title);

			// With no icon the div is rendered empty, showing only its background and title.
			if (Icon != null)
			{
				builder.OpenComponent<BelbenoSvgIcon>(3);
				builder.AddComponentParameter(4, "class", Class);
				builder.AddComponentParameter(5, "Icon", Icon);
				builder.CloseComponent();
			}

			builder.CloseElement();
		}
	}
}
