/*
 * Shows a password-change form or a status notice, depending on OikConn.PasswordNeedsChangeResult,
 * and applies a new password through the connection's CfsApi. When a change is needed,
 * BuildRenderTree binds a Telerik form to _newPasswordInfo. BuildFormItems renders two masked
 * boxes through the shared BuildPasswordBox, and submitting runs ChangePassword. ChangePassword
 * checks the two entries locally, sends the first one to SecChangeUserPassword and logs out when
 * the result is zero; failures are reported in an alert dialog. Nothing is rendered while OikConn
 * is null.
 */
using System.Linq.Expressions;

using Belbeno.Oik.Webadmin.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

using Telerik.Blazor;
using Telerik.Blazor.Components;

using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Components;

public class PasswordChange: OikPage
{
	/// <summary>
	/// Form model holding the new password (p1) and its confirmation (p2); both start empty.
	/// </summary>
	private class NewPasswordInfo
	{
		public string p1 { get; set; } = "";
		public string p2 { get; set; } = "";
	}

	[Inject]
	private IStringLocalizer<PasswordChange> i_L10n { get; set; } = default!;

	private NewPasswordInfo _newPasswordInfo = new NewPasswordInfo();

	/// <summary>
	/// Reset at the start of each ChangePassword call; a non-empty value after the checks means an
	/// alert is shown.
	/// </summary>
	private string _pwdChangeErrorString = "";

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (OikConn != null)
		{
			// A change required by an administrator gets only a notice; no form is offered here.
			if (OikConn.PasswordNeedsChangeResult == TmPasswordNeedsChangeResult.NeedsChangeByAdmin)
			{
				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "class", "k-centered k-panel k-shadow k-px-5 k-py-5");
				builder.AddContent(2, i_L10n["pwd_change_by_admin"].Value);
				builder.CloseElement();
				return;
			}
			if (OikConn.PasswordNeedsChangeResult == TmPasswordNeedsChangeResult.NeedsChange)
			{
				// Each branch uses its own sequence range (0–2, 3–12, 13–15), so the diff never
				// pairs frames from different branches when the state changes.
				builder.OpenElement(3, "div");
				builder.AddAttribute(4, "class", "k-centered k-panel k-shadow k-px-5 k-py-5");

				builder.OpenElement(5, "b");
				builder.AddContent(6, i_L10n["change_pwd_title"].Value);
				builder.CloseElement();

				builder.OpenComponent<TelerikForm>(7);
				builder.AddAttribute(8, "Model", _newPasswordInfo);
				builder.AddAttribute(9, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, ChangePassword));
				builder.AddAttribute(10, "ButtonsLayout", FormButtonsLayout.End);
				builder.AddAttribute(11, "FormItems", (RenderFragment)BuildFormItems);
				builder.AddAttribute(12, "FormButtons", (RenderFragment)BuildFormButtons);
				builder.CloseComponent();

				builder.CloseElement();
				return;
			}
			// Any other result value falls through to an unknown-state notice.
			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "k-centered k-panel k-shadow k-px-5 k-py-5");
			builder.AddContent(15, i_L10n["pwd_change_unknown_state"].Value);
			builder.CloseElement();
		}
	}

	private void BuildFormItems(RenderTreeBuilder builder)
	{
		builder.OpenComponent<FormItem>(0);
		// The lambdas read and write _newPasswordInfo at render time, so each box shows the
		// current value and stores edits into its own property.
		builder.AddAttribute(1, "Template", (RenderFragment)(item => BuildPasswordBox(item, "p1", "new_pwd1",
			_newPasswordInfo.p1, value => _newPasswordInfo.p1 = value, () => _newPasswordInfo.p1)));
		builder.CloseComponent();

		builder.OpenComponent<FormItem>(2);
		builder.AddAttribute(3, "Template", (RenderFragment)(item => BuildPasswordBox(item, "p2", "new_pwd2",
			_newPasswordInfo.p2, value => _newPasswordInfo.p2 = value, () => _newPasswordInfo.p2)));
		builder.CloseComponent();
	}

	/// <summary>
	/// Shared by both fields: id ties the label to its box, and labelKey selects the localized
	/// label text.
	/// </summary>
	private void BuildPasswordBox(RenderTreeBuilder builder, string id, string labelKey, string value,
		Action<string> valueChanged, Expression<Func<string>> valueExpression)
	{
		builder.OpenElement(0, "label");
		builder.AddAttribute(1, "for", id);
		builder.AddContent(2, i_L10n[labelKey].Value);
		builder.CloseElement();

		builder.OpenComponent<TelerikTextBox>(3);
		builder.AddAttribute(4, "Password", true);
		// The new-password hint asks the browser not to prefill a saved password.
		builder.AddAttribute(5, "AutoComplete", "new-password");
		builder.AddAttribute(6, "Id", id);
		builder.AddAttribute(7, "Value", value);
		builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
		builder.AddAttribute(9, "ValueExpression", valueExpression);
		builder.CloseComponent();
	}

	private void BuildFormButtons(RenderTreeBuilder builder)
	{
		builder.OpenComponent<TelerikButton>(0);
		builder.AddAttribute(1, "ButtonType", ButtonType.Submit);
		builder.AddAttribute(2, "ThemeColor", "primary");
		builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, i_L10n["ok"].Value)));
		builder.CloseComponent();
	}

	private async void ChangePassword()
	{
		_pwdChangeErrorString = "";
		// The checks run in order and the later message wins: p1 empty with p2 "x" reports
		// pwd_change_nomatch, while both empty reports only pwd_change_empty.
		if (_newPasswordInfo.p1.Equals(string.Empty))
		    _pwdChangeErrorString = i_L10n["pwd_change_empty"];
		if (! _newPasswordInfo.p1.Equals(_newPasswordInfo.p2))
            _pwdChangeErrorString = i_L10n["pwd_change_nomatch"];
		if (_pwdChangeErrorString != "")
		{
			await Dialogs.AlertAsync(_pwdChangeErrorString, i_L10n["pwd_change_error"]);
			return;
		}
		(uint res, string resMessage) = await OikConn.CfsApi.SecChangeUserPassword("", _newPasswordInfo.p1);
		// A zero result means the change took effect; otherwise resMessage is used as a
		// localization key for the alert text.
		if (res != 0)
			_pwdChangeErrorString = i_L10n[resMessage];
		else
		{
			// After a successful change the session is logged out and no alert is shown.
			await OikConn.DoLogoutAsync();
			return;
		}
		await Dialogs.AlertAsync(_pwdChangeErrorString, i_L10n["pwd_change_error"]);
	}
}
