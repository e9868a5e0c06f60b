/*
 * Renders a properties panel for one analog tag: a header, action buttons, rows for the current
 * value and the code with edit buttons, and one toggle row per flag in FlagsToDisplay. Each time
 * parameters are set, OnParametersSet looks up the TMS connection by PipeName into _tmsConn, and
 * every handler returns early while that connection or the tag is null. Handlers call the server
 * API or TmService and then raise OnUpdateRequest so the parent can reload the tag. Removal from a
 * user list takes two steps: OpenSubMenu fills the menu items and shows the captured context menu
 * at the click point, and choosing the delete item raises OnRemoveFromUserListRequested with the
 * list name and the tag.
 */
using System;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Models.Monitors;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor
{
	/// <summary>
	/// Компонент отображения сводной информации о ТИ.
	/// </summary>
	public partial class TmAnalogProperties : OikComponent
	{
		/// <summary>
		/// ТИ.
		/// </summary>
		[Parameter, EditorRequired] public TmAnalog? TmAnalog { get; set; }

		/// <summary>
		/// Passed to OikConn.GetTmsConnection in OnParametersSet to choose the connection; the
		/// default empty string is passed unchanged.
		/// </summary>
		[Parameter]
		public string PipeName { get; set; } = string.Empty;

		/// <summary>
		/// Делегат события при необходимости обновить информацию по ТИ.
		/// </summary>
		[Parameter] public EventCallback<TmTag> OnUpdateRequest { get; set; }

		/// <summary>
		/// Делегат события, когда пользователь запросил открыть ретроспективу.
		/// </summary>
		[Parameter] public EventCallback OnOpenRetroRequest { get; set; }

		/// <summary>
		/// Делегат события, когда пользователь запросил добавить ТИ в список пользователя.
		/// </summary>
		[Parameter] public EventCallback<TmTag> OnAddToUserListRequested { get; set; }

		/// <summary>
		/// Делегат события, когда пользователь запросил удалить ТИ из списка пользователя.
		/// </summary>
		[Parameter] public EventCallback<RemoveFromListArgs> OnRemoveFromUserListRequested { get; set; }

		/// <summary>
		/// Название списка, в котором находится ТИ. null - ТИ не находится ни в каком списке.
		/// </summary>
		[Parameter] public string? UserListName { get; set; }

		/// <summary>
		/// Делегат события при нажатии на кнопку "Данные по сервису".
		/// </summary>
		[Parameter] public EventCallback ServiceDataClicked { get; set; }

		/// <summary>
		/// Handles value and code input in EditValue and EditCode, receiving the tag and the
		/// connection's pipe name.
		/// </summary>
		[Inject]
		public ITmService TmService { get; set; } = default!;

		/// <summary>
		/// The Ack button is enabled only when all four hold: a connection exists, a tag is set,
		/// the tag is unacknowledged and the user has the Ack permission.
		/// </summary>
		private bool AckDisabled
		{
			get => _tmsConn == null || TmAnalog == null || !TmAnalog.IsUnacked || 
			       !_tmsConn.UserInfo.HasAccess(TmUserPermissions.Ack);
		}

		/// <inheritdoc />
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// With no tag nothing is rendered, including the context menu, so _ref is not assigned
			// until a tag arrives.
			if (TmAnalog == null) return;

			// Sequence numbers are fixed constants so the renderer can match frames between
			// renders; new elements need their own numbers rather than a renumbering of existing
			// ones.
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "flex flex-col flex-grow");

			builder.OpenComponent<TmTagHeader>(2);
			builder.AddComponentParameter(3, "class", "mb-4");
			builder.AddComponentParameter(4, "TmTag", (TmTag)TmAnalog);
			builder.CloseComponent();

			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "flex px-6");

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "flex space-x-1 mr-10");

			builder.OpenComponent<ButtonIcon>(9);
			builder.AddComponentParameter(10, "Icon", BelbenoSvgIcons.Ack);
			builder.AddComponentParameter(11, "title", L.TmTagProperties__Button_Ack);
			// Recomputed on every render, so the button follows changes in acknowledgement state
			// and permissions after each refresh.
			builder.AddComponentParameter(12, "disabled", AckDisabled);
			builder.AddComponentParameter(13, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Ack));
			builder.CloseComponent();

			builder.OpenComponent<ButtonIcon>(14);
			builder.AddComponentParameter(15, "Icon", BelbenoSvgIcons.ServiceHat);
			builder.AddComponentParameter(16, "title", L.TmTagProperties__Button_ServiceInfo);
			builder.AddComponentParameter(17, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, ServiceDataClicked));
			builder.CloseComponent();

			builder.OpenComponent<ButtonIcon>(18);
			builder.AddComponentParameter(19, "Icon", BelbenoSvgIcons.Retrospective);
			builder.AddComponentParameter(20, "title", L.TmTagProperties__Button_OpenRetrospective);
			builder.AddComponentParameter(21, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenRetroRequest));
			builder.CloseComponent();

			builder.CloseElement();

			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "flex space-x-1");

			builder.OpenComponent<ButtonIcon>(24);
			builder.AddComponentParameter(25, "Icon", BelbenoSvgIcons.Plus);
			builder.AddComponentParameter(26, "title", L.TmTagProperties__Button_AddToUserList);
			// The lambda reads TmAnalog when clicked, so the parent receives the tag that is
			// current at that moment.
			builder.AddComponentParameter(27, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this,
				new Func<Task>(() => OnAddToUserListRequested.InvokeAsync(TmAnalog))));
			builder.CloseComponent();

			// This button shows only when the tag belongs to a user list, and it opens a context
			// menu instead of removing the tag directly.
			if (UserListName != null)
			{
				builder.OpenComponent<ButtonIcon>(28);
				builder.AddComponentParameter(29, "Icon", BelbenoSvgIcons.SubMenu);
				builder.AddComponentParameter(30, "title", L.TmTagProperties__Button_RemoveFromUserList);
				builder.AddComponentParameter(31, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSubMenu));
				builder.CloseComponent();
			}

			builder.CloseElement();
			builder.CloseElement();

			builder.OpenComponent<StateControlRow>(32);
			builder.AddComponentParameter(33, "Title", L.TmTagProperties__Caption_CurrentState);
			// The cast makes ValueToDisplay resolve through TmTag.
			builder.AddComponentParameter(34, "CurrentState", ((TmTag)TmAnalog).ValueToDisplay);
			builder.AddComponentParameter(35, "ButtonIcon", BelbenoSvgIcons.Numpad);
			builder.AddComponentParameter(36, "ButtonTitle", L.TmTagProperties__Button_InputValue);
			builder.AddComponentParameter(37, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, EditValue));
			builder.CloseComponent();

			builder.OpenComponent<StateControlRow>(38);
			builder.AddComponentParameter(39, "Title", L.TmTagProperties__Caption_Code);
			builder.AddComponentParameter(40, "CurrentState", $"{TmAnalog.Code}");
			builder.AddComponentParameter(41, "ButtonIcon", BelbenoSvgIcons.Numpad);
			builder.AddComponentParameter(42, "ButtonTitle", L.TmTagProperties__Button_InputCode);
			builder.AddComponentParameter(43, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, EditCode));
			builder.CloseComponent();

			builder.OpenComponent<GridHeader>(44);
			builder.AddComponentParameter(45, "Text", L.TmTagProperties__Caption_Flags);
			builder.CloseComponent();

			builder.OpenElement(46, "div");
			builder.AddAttribute(47, "class", "px-6 space-y-2");

			// Rows follow the order of FlagsToDisplay; IsActive shows whether the tag has the flag
			// now, and a click passes that flag to OnToggled.
			foreach (var flag in FlagsToDisplay)
			{
				builder.OpenComponent<TmFlagRow>(48);
				builder.AddComponentParameter(49, "Flag", flag);
				builder.AddComponentParameter(50, "Type", TmType.Analog);
				builder.AddComponentParameter(51, "Name", TmPresentationUtil.GetTmFlagName(flag, TmType.Analog));
				builder.AddComponentParameter(52, "IsActive", TmAnalog.HasFlag(flag));
				builder.AddComponentParameter(53, "Clicked", EventCallback.Factory.Create<TmFlags>(this, OnToggled));
				builder.CloseComponent();
			}

			builder.CloseElement();
			builder.CloseElement();

			// The menu is rendered along with the panel but stays hidden until ShowAsync is
			// called; its Data is _menuItems, which is empty until OpenSubMenu runs.
			builder.OpenComponent<TelerikContextMenu<ContextMenuItem>>(54);
			builder.AddComponentParameter(55, "Data", _menuItems);
			builder.AddComponentParameter(56, "TextField", "Text");
			builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<ContextMenuItem>(this,
				new Func<ContextMenuItem, Task>(i => HandleSubmenuItemClick(i))));
			// Stores the rendered menu in _ref so that OpenSubMenu can show it.
			builder.AddComponentReferenceCapture(58, value => _ref = (TelerikContextMenu<ContextMenuItem>)value);
			builder.CloseComponent();
		}

		/// <inheritdoc />
		protected override void OnParametersSet()
		{
			// Runs on each parameter update, so a new PipeName switches the connection; a null
			// result turns every handler into a no-op.
			_tmsConn = OikConn.GetTmsConnection(PipeName);
		}

		private async Task Ack()
		{
			if (_tmsConn == null || TmAnalog == null) return;

			// AckTag returns a success flag; on failure an error toast appears and the parent is
			// not asked to update.
			var success = await _tmsConn.TmsApi.AckTag(TmAnalog.TmAddr);

			if (!success)
			{
				PopupService.ShowToastError(L.TmTagProperties__Error_AckFailed);
				return;
			}

			PopupService.ShowToast(L.TmTagProperties__Message_AckSuccessfull);

			// The parent is asked to reload only after a successful acknowledgement.
			await OnUpdateRequest.InvokeAsync(TmAnalog);
		}

		private async Task OnToggled(TmFlags flag)
		{
			if (_tmsConn == null || TmAnalog == null) return;

			// The direction of the toggle comes from the tag's local flag state: a set flag is
			// cleared, an unset one is set.
			if (TmAnalog.HasFlag(flag))
			{
				await _tmsConn.TmsApi.ClearTagFlags(TmAnalog, flag);
			}
			else
			{
				await _tmsConn.TmsApi.SetTagFlags(TmAnalog, flag);
			}

			// The parent is asked to refresh after either call, so the next render can show the
			// new flag state.
			await OnUpdateRequest.InvokeAsync(TmAnalog);
		}

		private async Task EditValue()
		{
			if (TmAnalog == null || _tmsConn == null) return;
			// No result of SetAnalog is inspected; once it completes, the parent is asked to
			// update.
			await TmService.SetAnalog(TmAnalog, _tmsConn.PipeName); 
			await OnUpdateRequest.InvokeAsync(TmAnalog);
		}

		private async Task EditCode()
		{
			if (TmAnalog == null || _tmsConn == null) return;
			// Works like EditValue, but goes through SetAnalogByCode.
			await TmService.SetAnalogByCode(TmAnalog, _tmsConn.PipeName);
			await OnUpdateRequest.InvokeAsync(TmAnalog);
		}

		private async Task DeleteFromList()
		{
			// Needs both a list name and a tag; ListName is taken from UserListName at the time of
			// the click.
			if (UserListName == null || TmAnalog == null) return;

			var args = new RemoveFromListArgs()
			{
				ListName = UserListName,
				Tag = TmAnalog,
			};

			await OnRemoveFromUserListRequested.InvokeAsync(args);
		}

		private async Task OpenSubMenu(MouseEventArgs obj)
		{
			// A new collection holding the single delete item is assigned on each opening, so the
			// menu receives fresh Data.
			_menuItems =
			[
				new DeleteItem() { Text = L.TmTagProperties__Button_RemoveFromUserList },
			];

			// Shown at the client coordinates of the click. _ref is set because the button that
			// calls this renders only together with the menu.
			await _ref.ShowAsync(obj.ClientX, obj.ClientY);
		}

		private async Task HandleSubmenuItemClick(ContextMenuItem item)
		{
			// The action is chosen by item type; items of any other type are ignored.
			if (item is DeleteItem)
			{
				await DeleteFromList();
			}
		}

		/// <summary>
		/// Base type for menu items; the menu reads labels from Text through TextField "Text", so
		/// renaming the property breaks the labels.
		/// </summary>
		private abstract class ContextMenuItem
		{
			public string Text { get; init; } = string.Empty;
		}

		/// <summary>
		/// The type of this item, not its text, marks the remove action in HandleSubmenuItemClick.
		/// </summary>
		private class DeleteItem : ContextMenuItem { }
	}
}
