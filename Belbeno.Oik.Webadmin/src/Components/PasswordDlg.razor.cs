/*
 * Shows a modal password prompt in a Telerik dialog and returns what the user typed. ExecuteAsync
 * fills the labels, opens the dialog and polls every 20 ms until Visible turns false. The OK
 * button calls PasswordEntered, which checks the input with CheckPasswords and then either shows
 * an alert or sets Good and hides the dialog. Cancel only hides the dialog, so ExecuteAsync
 * returns the entered password after OK and an empty string otherwise. The render tree, the button
 * handlers and the waiting loop all share the same fields.
 */
using System.Linq.Expressions;

using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Interfaces;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using Telerik.Blazor;
using Telerik.Blazor.Components;

#pragma warning disable BL0005 // Component parameter should not be set outside of its component.

namespace Belbeno.Oik.Webadmin.Components;

public class PasswordDlg : ComponentBase {

    #region Properties

    /// <summary>
    /// Cascaded Telerik dialog factory, used only by PasswordEntered to alert validation messages.
    /// </summary>
    [CascadingParameter] public DialogFactory Dialogs { get; set; }

    #endregion

    #region Privates

    [Inject] IStringLocalizer<PasswordDlg> i_L10n { get; set; }

    /// <summary>
    /// Label texts are assigned by ExecuteAsync on every call, so they stay empty until the first
    /// call.
    /// </summary>
    string Title = string.Empty;
    string Pwd1Label = string.Empty;
    string Pwd2Label = string.Empty;
    string ErrString = string.Empty;
    string OKLabel = string.Empty;
    string CancelLabel = string.Empty;
    /// <summary>
    /// Bound two-way to the text boxes, cleared at the start of each call and again after a
    /// successful return.
    /// </summary>
    string Pwd1 = string.Empty;
    string Pwd2 = string.Empty;

    /// <summary>
    /// Loop condition of ExecuteAsync. It becomes false through Cancel, a valid OK, or the dialog's
    /// own VisibleChanged.
    /// </summary>
    bool Visible;
    /// <summary>
    /// Mirrors the confirm argument and controls both whether the second box is rendered and
    /// whether CheckPasswords compares the two fields.
    /// </summary>
    bool Pwd2Visible;
    /// <summary>
    /// Tells OK apart from Cancel once the waiting loop has ended.
    /// </summary>
    bool Good;
    bool OKEnabled;

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<TelerikDialog>(0);
        builder.AddAttribute(1, "Title", Title);
        builder.AddAttribute(2, "ButtonsLayout", DialogButtonsLayout.End);
        builder.AddAttribute(3, "ShowCloseButton", false);
        builder.AddAttribute(4, "Width", "30rem");
        builder.AddAttribute(5, "Visible", Visible);
        // Writing the value back means a close from inside the dialog also ends the wait in
        // ExecuteAsync.
        builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { Visible = value; }));
        builder.AddAttribute(7, "DialogContent", (RenderFragment)(content => {
            content.OpenElement(8, "label");
            content.AddAttribute(9, "for", "p1");
            content.AddContent(10, Pwd1Label);
            content.CloseElement();
            content.AddMarkupContent(11, "\n\t\t");
            content.OpenComponent<TelerikTextBox>(12);
            content.AddAttribute(13, "Id", "p1");
            content.AddAttribute(14, "Password", true);
            content.AddAttribute(15, "AutoComplete", "new-password");
            content.AddAttribute(16, "Value", Pwd1);
            // ValueChanged plus ValueExpression does what @bind-Value would, so Pwd1 always holds
            // the current text when OK is clicked.
            content.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { Pwd1 = value; }));
            content.AddAttribute(18, "ValueExpression", (Expression<Func<string>>)(() => Pwd1));
            content.CloseComponent();

            // The conditional block has its own sequence numbers (19–29), so the diff stays stable
            // when confirm changes between calls.
            if(Pwd2Visible) {
                content.OpenElement(19, "label");
                content.AddAttribute(20, "for", "p2");
                content.AddContent(21, Pwd2Label);
                content.CloseElement();
                content.AddMarkupContent(22, "\n\t\t\t");
                content.OpenComponent<TelerikTextBox>(23);
                content.AddAttribute(24, "Id", "p2");
                content.AddAttribute(25, "Password", true);
                content.AddAttribute(26, "AutoComplete", "new-password");
                content.AddAttribute(27, "Value", Pwd2);
                content.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { Pwd2 = value; }));
                content.AddAttribute(29, "ValueExpression", (Expression<Func<string>>)(() => Pwd2));
                content.CloseComponent();
            }

            content.AddContent(30, ErrString);
        }));
        builder.AddAttribute(31, "DialogButtons", (RenderFragment)(buttons => {
            buttons.OpenComponent<TelerikButton>(32);
            buttons.AddAttribute(33, "ThemeColor", "primary");
            // A failed check leaves the dialog open, so the user can correct the input and retry.
            buttons.AddAttribute(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PasswordEntered));
            buttons.AddAttribute(35, "Enabled", OKEnabled);
            buttons.AddAttribute(36, "ChildContent", (RenderFragment)(label => label.AddContent(37, OKLabel)));
            buttons.CloseComponent();
            buttons.AddMarkupContent(38, "\n\t\t");
            buttons.OpenComponent<TelerikButton>(39);
            // Hides the dialog without setting Good, so ExecuteAsync returns string.Empty.
            buttons.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Visible = false; }));
            buttons.AddAttribute(41, "ChildContent", (RenderFragment)(label => label.AddContent(42, CancelLabel)));
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// A null or empty title or label falls back to a localized default, so ExecuteAsync(true)
    /// shows i_L10n["title"] and two fields. An empty password is rejected by CheckPasswords, so a
    /// non-empty result always means the user confirmed.
    /// </summary>
    public async Task<string> ExecuteAsync(bool confirm, string title = "", string pwd1label = "", string pwd2label = "") {
        Title = string.IsNullOrEmpty(title) ? i_L10n["title"] : title;
        Pwd1Label = string.IsNullOrEmpty(pwd1label) ? i_L10n["pwd1label"] : pwd1label;
        Pwd2Label = string.IsNullOrEmpty(pwd2label) ? i_L10n["pwd2label"] : pwd2label;
        OKLabel = i_L10n["ok"];
        CancelLabel = i_L10n["cancel"];

        Visible = true;
        Pwd2Visible = confirm;
        // Resets the fields so input from an earlier call does not reappear.
        Pwd1 = Pwd2 = string.Empty;
        OKEnabled = true;
        Good = false;

        // StateHasChanged is marshalled through InvokeAsync because, after ConfigureAwait(false),
        // the loop may continue off the renderer's context. Each pass re-renders and then waits 20
        // ms.
        while(Visible) {
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            await Task.Delay(20);
        }

        if(Good) {
            string ret = Pwd1;
            // The password is copied and then cleared, so it does not stay in the component's
            // fields.
            Pwd1 = Pwd2 = string.Empty;
            return ret;
        } else
            return string.Empty;
    }

    #endregion

    #region Privates

    /// <summary>
    /// Returns a localized error, or empty when the input is valid. The empty check runs first, so
    /// two empty fields with confirm on give pwd_empty, not pwd_nomatch. Equals compares ordinally.
    /// </summary>
    string CheckPasswords() {
        if(Pwd1.Equals(string.Empty))
            return i_L10n["pwd_empty"];

        if(Pwd2Visible && !Pwd1.Equals(Pwd2))
            return i_L10n["pwd_nomatch"];

        return string.Empty;
    }

    /// <summary>
    /// Good is set before Visible, so the loop already sees Good = true when it exits. On error
    /// Visible is left true.
    /// </summary>
    async void PasswordEntered() {
        var s = CheckPasswords();

        if(!string.IsNullOrEmpty(s))
            await Dialogs.AlertAsync(s, i_L10n["error"]).ConfigureAwait(false);
        else {
            Good = true;
            Visible = false;
        }
    }

    #endregion
}
