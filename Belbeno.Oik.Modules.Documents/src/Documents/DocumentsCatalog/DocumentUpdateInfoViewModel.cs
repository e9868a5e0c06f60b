/*
 * A dialog view model that collects a document name and an ownership kind. SetInput refills the
 * ownership choices from the current user's permissions, then sets the default name, ownership and
 * OK button text. SetInput and SetNoNameQuery both return the instance so a caller can chain them
 * before showing the dialog. Ok closes with true and Cancel with false. Each property raises
 * change notification only when its value actually differs.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsCatalog;

/// <summary>
/// Under MEF, NonShared makes the container build a new instance for every import, so input from
/// one dialog is not carried into the next.
/// </summary>
[PartCreationPolicy(CreationPolicy.NonShared)]
[Export(typeof(IDocumentUpdateInfo))]
public sealed class DocumentUpdateInfoViewModel : AppBaseNs.ShellServices.Document, IDocumentUpdateInfo {
  private readonly IUserService _userService;

  private string _documentName;
  private DocumentOwnership _documentOwnership;
  private string _okButtonContent;
  private bool _hasNoNameQuery;
  public override DialogOptions GetDialogOptions() => DocumentDialogOptions.DocumentUpdate;
  public string DocumentName {
    get => this._documentName;
    set {
      // string.Equals compares ordinally and accepts null on either side, so assigning the same
      // text again raises no notification.
      if (string.Equals(this._documentName, value)) return;
      this._documentName = value;
      this.OnPropertyChanged(nameof(this.DocumentName));
    }
  }
  public DocumentOwnership DocumentOwnership {
    get => this._documentOwnership;
    set {
      if (this._documentOwnership == value) return;
      this._documentOwnership = value;
      this.OnPropertyChanged(nameof(this.DocumentOwnership));
    }
  }
  public IObservableCollection<DocumentOwnership> DocumentOwnerships { get; }
  public string OkButtonContent {
    get => this._okButtonContent;
    private set {
      if (string.Equals(this._okButtonContent, value)) return;
      this._okButtonContent = value;
      this.OnPropertyChanged(nameof(this.OkButtonContent));
    }
  }
  public bool HasNoNameQuery {
    get => this._hasNoNameQuery;
    private set {
      if (this._hasNoNameQuery == value) return;
      this._hasNoNameQuery = value;
      this.OnPropertyChanged(nameof(this.HasNoNameQuery));
    }
  }
  [ImportingConstructor]
  public DocumentUpdateInfoViewModel(IUserService userService) {
    this._userService = userService;
    this.DocumentOwnerships = new BindableCollection<DocumentOwnership>();
  }
  public IDocumentUpdateInfo SetInput(string defaultName, DocumentOwnership defaultOwnership, string okButtonContent) {
    // Clearing first keeps repeated SetInput calls from duplicating entries; the choices are
    // refilled before the default ownership is assigned.
    this.DocumentOwnerships.Clear();
    this.DocumentOwnerships.AddRange(this.GetAvailableOwnershipsForUser());
    this.DocumentName = defaultName;
    this.DocumentOwnership = defaultOwnership;
    this.OkButtonContent = okButtonContent;
    return this;
  }

  /// <summary>
  /// Nothing in this class sets the flag back to false.
  /// </summary>
  public IDocumentUpdateInfo SetNoNameQuery() {
    this.HasNoNameQuery = true;
    return this;
  }
    
  /// <summary>
  /// Entries keep the order Collective, Group, Personal, and Personal is always added; a user
  /// allowed group updates but not collective ones gets Group, Personal.
  /// </summary>
  private List<DocumentOwnership> GetAvailableOwnershipsForUser() {
    var res = new List<DocumentOwnership>();
    if (this._userService.CanUpdateCollectiveDocuments())
      res.Add(DocumentOwnership.Collective);
    if (this._userService.CanUpdateGroupDocuments())
      res.Add(DocumentOwnership.Group);
    res.Add(DocumentOwnership.Personal);
    return res;
  }
  public void Ok() {
    this.TryClose(true);
  }
  public void Cancel() {
    this.TryClose(false);
  }
}
