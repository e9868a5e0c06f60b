/*
 * Dialog view model that asks the logged-in user to re-enter their password and reports the
 * outcome through Result. Prepare must run first: it stores the infrastructure, loads the
 * displayed user name and resets the error text and Result. The view, captured when it loads,
 * supplies the typed password and clears it. DoOk verifies the credentials, while Logout and
 * DoCancel end the dialog without checking.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System.ComponentModel.Composition;
using Belbeno.Oik.Tm.Helpers;
using Caliburn.Micro;

namespace AppBaseNs.Ui.Dialogs;

[Export(typeof(CheckPasswordViewModel))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class CheckPasswordViewModel : Document
{
  private IInfrastructure _infr = null!;
  private CheckPasswordView _view = null!;
  private string? _errorMessage;
  private string _username = null!;

  public override DialogOptions GetDialogOptions()
      => new(DialogHeaderType.NormalHeader, false);

  public string? ErrorMessage
  {
    get => _errorMessage;
    private set => this.SetPropertyValue(ref _errorMessage, value);
  }

  public string UserName
  {
    get => _username;
    private set => this.SetPropertyValue(ref _username, value);
  }

  public CheckPasswordResult Result { get; private set; }

  /// <summary>
  /// Fails fast if bound to any view other than CheckPasswordView, since the OK, logout and cancel
  /// actions all read or clear the password through it.
  /// </summary>
  protected override void OnViewLoaded(object view)
  {
    _view = view as CheckPasswordView;
    ArgumentNullException.ThrowIfNull(_view, nameof(CheckPasswordView));
    base.OnViewLoaded(view);
  }

  public CheckPasswordViewModel Prepare(IInfrastructure infr)
  {
    _infr = infr;
    UserName = _infr.UserService.GetName();
    ErrorMessage = string.Empty;
    Result = CheckPasswordResult.None;
    return this;
  }

  public void DoOk()
  {
    // Cleared first so a message from an earlier failed attempt does not linger; on a wrong
    // password the dialog stays open and the typed password is kept.
    ErrorMessage = string.Empty;

    if (!Tms.CheckUserCredentials(_infr.TmCid, _infr.LoginInfo.User, _view.GetPassword()))
    {
      ErrorMessage = @"Ошибка, вероятно указан неверный пароль";
      return;
    }
    Result = CheckPasswordResult.Success;
    _view.ClearPassword();
    TryClose(true);
  }

  /// <summary>
  /// Closes with true just like a successful check, so callers must inspect Result to tell a logout
  /// from a success.
  /// </summary>
  public void Logout()
  {
    Result = CheckPasswordResult.LogoutRequested;
    _view.ClearPassword();
    TryClose(true);
  }

  /// <summary>
  /// Leaves Result at the value set by Prepare, which is None.
  /// </summary>
  public void DoCancel()
  {
    _view.ClearPassword();
    TryClose(false);
  }
}
