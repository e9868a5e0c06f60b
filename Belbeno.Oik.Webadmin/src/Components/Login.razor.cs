/*
 * Renders a sign-in panel for users who are not yet authenticated and sends the entered
 * credentials to the connection held by the base page. BuildRenderTree passes BuildLoginPanel to
 * AuthorizeView as its NotAuthorized content. That panel hosts a Telerik form bound to _loginInfo,
 * whose fields and button come from BuildFormItems and BuildFormButtons. On submit, SubmitAsync
 * splits the login field in user@host form, calls OikConn.DoLoginAsync and shows any returned
 * error text in an alert dialog. TryingLogin and _connectText drive a loader overlay while the
 * login call is pending.
 */
using System.Linq.Expressions;

using Belbeno.Oik.Webadmin.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;

using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.FontIcons;

using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Components;

public class Login: OikPage
{
    /// <summary>
    /// True only while SubmitAsync awaits DoLoginAsync; it feeds the loader's Visible attribute so
    /// the overlay covers the form during the attempt.
    /// </summary>
    private bool TryingLogin { get; set; }

    [Inject]
    private IStringLocalizer<Login>? i_L10n { get; set; } = default!;

    [Inject]
    private IHttpContextAccessor httpContextAccessor { get; set; } = default!;

	/// <summary>
	/// Form model edited by the two text boxes; both properties start empty, which SubmitAsync
	/// treats as not filled in.
	/// </summary>
	public class LoginInfo
	{
		public string Login { get; set; } = string.Empty;
		public string Password { get; set; } = string.Empty;
	}

	private LoginInfo _loginInfo = new LoginInfo();
	/// <summary>
	/// Set by SubmitAsync from the login field and kept between attempts; _host also feeds the
	/// loader text.
	/// </summary>
	private string _host = string.Empty;
	private string _user = string.Empty;

	/// <summary>
	/// Error text from the last submit; an empty string means the attempt succeeded and no alert is
	/// shown.
	/// </summary>
	private string _lastError = string.Empty;

	private string _connectText = string.Empty;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<AuthorizeView>(0);
		// The login panel is rendered only while the user is not authenticated; the authentication
		// state argument is ignored.
		builder.AddAttribute(1, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => BuildLoginPanel));
		builder.CloseComponent();
	}

	/// <summary>
	/// Sequence numbers restart at 0 here because AuthorizeView renders this fragment as its own
	/// content, separate from BuildRenderTree's frames.
	/// </summary>
	private void BuildLoginPanel(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "k-centered k-panel k-shadow p-5 max-w-[360px]");

		builder.OpenComponent<TelerikLoaderContainer>(2);
		builder.AddAttribute(3, "Visible", TryingLogin);
		builder.AddAttribute(4, "Text", _connectText);
		builder.CloseComponent();

		builder.OpenElement(5, "strong");
		builder.AddContent(6, i_L10n!["login-title"].Value);
		builder.CloseElement();

		builder.OpenComponent<TelerikForm>(7);
		builder.AddAttribute(8, "Model", _loginInfo);
		builder.AddAttribute(9, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitAsync));
		builder.AddAttribute(10, "ButtonsLayout", FormButtonsLayout.End);
		builder.AddAttribute(11, "FormItems", (RenderFragment)BuildFormItems);
		builder.AddAttribute(12, "FormButtons", (RenderFragment)BuildFormButtons);
		builder.CloseComponent();

		builder.AddMarkupContent(13, "<div class=\"k-p-3\"></div>");
		builder.OpenComponent<CultureSelector>(14);
		builder.CloseComponent();

		builder.CloseElement();
	}

	private void BuildFormItems(RenderTreeBuilder builder)
	{
		builder.OpenComponent<FormItem>(0);
		builder.AddAttribute(1, "Template", (RenderFragment)BuildUserItem);
		builder.CloseComponent();

		builder.OpenComponent<FormItem>(2);
		builder.AddAttribute(3, "Template", (RenderFragment)BuildPasswordItem);
		builder.CloseComponent();
	}

	private void BuildUserItem(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "flex flex-col mt-3");

		builder.OpenElement(2, "label");
		builder.AddAttribute(3, "for", "user");
		builder.AddContent(4, i_L10n!["user"].Value);
		builder.CloseElement();

		builder.OpenComponent<HintText>(5);
		builder.AddAttribute(6, "class", "mb-2");
		builder.AddAttribute(7, "ChildContent", (RenderFragment)(hint => hint.AddContent(0, i_L10n!["host"].Value)));
		builder.CloseComponent();

		builder.OpenComponent<TelerikTextBox>(8);
		builder.AddAttribute(9, "Name", "user");
		builder.AddAttribute(10, "Title", i_L10n!["host"].Value);
		builder.AddAttribute(11, "Id", "user");
		// A 50 ms debounce keeps ValueChanged from firing on every single keystroke.
		builder.AddAttribute(12, "DebounceDelay", 50);
		builder.AddAttribute(13, "Value", _loginInfo.Login);
		builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _loginInfo.Login = value));
		// ValueExpression lets the form's EditContext identify the bound property for validation.
		builder.AddAttribute(15, "ValueExpression", (Expression<Func<string>>)(() => _loginInfo.Login));
		builder.CloseComponent();

		builder.CloseElement();
	}

	private void BuildPasswordItem(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "label");
		builder.AddAttribute(1, "for", "password");
		builder.AddContent(2, i_L10n!["password"].Value);
		builder.CloseElement();

		builder.OpenComponent<TelerikTextBox>(3);
		builder.AddAttribute(4, "Password", true);
		builder.AddAttribute(5, "Id", "password");
		builder.AddAttribute(6, "DebounceDelay", 50);
		builder.AddAttribute(7, "Value", _loginInfo.Password);
		builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _loginInfo.Password = value));
		builder.AddAttribute(9, "ValueExpression", (Expression<Func<string>>)(() => _loginInfo.Password));
		builder.CloseComponent();
	}

	private void BuildFormButtons(RenderTreeBuilder builder)
	{
		builder.OpenComponent<TelerikButton>(0);
		builder.AddAttribute(1, "Icon", FontIcon.Login);
		builder.AddAttribute(2, "ButtonType", ButtonType.Submit);
		builder.AddAttribute(3, "ThemeColor", "primary");
		builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, i_L10n!["login"].Value)));
		builder.CloseComponent();
	}

	private async Task SubmitAsync()
	{
		// Both fields must be non-empty; otherwise no connection is tried and the need-fill
		// message is shown instead.
		if (!string.IsNullOrEmpty(_loginInfo.Login) && !string.IsNullOrEmpty(_loginInfo.Password))
		{
			var loginAr = _loginInfo.Login.Split('@');
			if (loginAr.Length > 1)
			{
				_user = loginAr[0];
				_host = loginAr[1];
			}
			else
			{
				_user = _loginInfo.Login;
				// Without an @, e.g. "admin", the host falls back to the local loopback address.
				_host = "127.0.0.1";
			}
			TryingLogin = true;
			_connectText = $"{i_L10n!["connecting"]} {_host}";
			// Item2 of the result is the error text; an empty string means the login succeeded.
			var res = await OikConn.DoLoginAsync(_host, _user, _loginInfo.Password);
			_lastError = res.Item2;
			// The password is cleared after every attempt, successful or not, so a retry needs it
			// typed again.
			_loginInfo.Password = string.Empty;
			TryingLogin = false;
		}
		else
			_lastError = i_L10n!["need-fill"];
		if (_lastError != string.Empty)
			await Dialogs.AlertAsync(_lastError, i_L10n!["login_error"]);
	}
}
