/*
 * Extension methods on the dialog services that each build a dialog document, apply an options
 * object, show it and then turn the outcome into a return value or callback invocations. Most
 * methods resolve the document through Infrastructure.Instance.MakeDocumentByIoC, chain SetOptions
 * and sometimes SetValidationHandler, and pass options.Title separately to ShowAsync. Result data
 * is read from the document only after ShowAsync reports true, except in
 * ConfirmWithExtraToggleAsync. Each loose-parameter overload only packs its arguments into an
 * options object and delegates to the options-based overload. The option classes at the end carry
 * titles, button texts, toggle settings and defaults.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Ui.Dialogs;
using AppBaseNs.Ui.Dialogs.Overview;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
  /// <summary>
  /// Every method here awaits the dialog, so a result exists only once the user has closed it.
  /// </summary>
  public static class DialogExtensions
  {
    /// <summary>
    /// Uses a factory key instead of an options object, setting caption, label and start value
    /// directly on the document. The result is null when the dialog is not confirmed, but also when
    /// it is confirmed with a null value, so null alone does not prove a cancel.
    /// </summary>
    public async static Task<string> InputStringAsync(this IDialogService dialogService, string caption, string valueLabel, string initialValue)
    {
      var doc = IoC.Get<IInfrastructure>().MakeDocument<IInputStringDocument>(new VarKey(FactoryIds.InputString), null, null, null);

      doc.Caption = caption;
      doc.ValueLabel = valueLabel;
      doc.Value = initialValue;

      // On confirm the text is read back from the same document instance whose Value was seeded
      // above.
      return await dialogService.ShowAsync(doc) ? doc.Value : null;
    }


    /// <summary>
    /// Generic show helper: the caller's prepareDialog receives both the dialog proxy and the
    /// created document. It returns the document itself on confirm, so the caller reads any field,
    /// and null otherwise.
    /// </summary>
    public async static Task<TDoc> ShowAsync<TDoc>(this IDialogService dialogService, VarKey factoryId, Action<IDialogProxy, TDoc> prepareDialog) where TDoc : class, IDocument
    {
      var doc = IoC.Get<IInfrastructure>().MakeDocument<TDoc>(factoryId, null, null, null);
      // The lambda closes over doc so the callback sees this exact document; a null prepareDialog
      // passes a null handler through instead of a wrapper that would throw.
      Action<IDialogProxy> dialogSetupHandler = prepareDialog == null ? null : dialogProxy => prepareDialog(dialogProxy, doc);

      return await dialogService.ShowAsync(doc, dialogSetupHandler) ? doc : null;
    }

    #region alert

    /// <summary>
    /// The bool from ShowAsync is discarded, so the caller cannot tell how the alert was closed.
    /// </summary>
    public async static Task AlertAsync(this IDialogService dialogService, AlertDialogOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IAlertDialog>().SetOptions(options);

      // Title goes to ShowAsync as its own argument rather than through the document; options must
      // be non-null, since Title is read here.
      await dialogService.ShowAsync(doc, options.Title);
    }


    /// <summary>
    /// Title is left unset, so the dialog is shown without a title.
    /// </summary>
    public async static Task AlertAsync(this IDialogService dialogService, string content = null, string okButtonContent = null) =>
      await dialogService.AlertAsync(new AlertDialogOptions { Content = content, OkButtonContent = okButtonContent });

    #endregion

    #region confirm

    /// <summary>
    /// Returns the ShowAsync result unchanged: true means the Ok button confirmed.
    /// </summary>
    public async static Task<bool> ConfirmAsync(this IDialogService dialogService, ConfirmDialogOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IConfirmDialog>().SetOptions(options);

      return await dialogService.ShowAsync(doc, options.Title);
    }


    /// <summary>
    /// Maps two levels of outcome to three values: not confirmed gives Cancel; confirmed with
    /// IsSaveSelected true gives Save; confirmed with it false gives Discard.
    /// </summary>
    public async static Task<ConfirmSaveDialogResult> ConfirmSaveAsync(this IDialogService dialogService, ConfirmSaveDialogOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IConfirmSaveDialog>().SetOptions(options);

      return await dialogService.ShowAsync(doc, options.Title)
        ? (doc.IsSaveSelected ? ConfirmSaveDialogResult.Save : ConfirmSaveDialogResult.Discard)
        : ConfirmSaveDialogResult.Cancel;
    }


    public async static Task<bool> ConfirmAsync(this IDialogService dialogService, string content = null, string okButtonContent = null) =>
      await dialogService.ConfirmAsync(new ConfirmDialogOptions { Content = content, OkButtonContent = okButtonContent });


    /// <summary>
    /// Unlike the prompt variants, the toggle callback runs whether or not the dialog was
    /// confirmed, so the caller always learns the final toggle state; the callback must be
    /// non-null.
    /// </summary>
    public async static Task<bool> ConfirmWithExtraToggleAsync(this IDialogService dialogService, Action<bool> extraToggleResultCallback, ConfirmDialogOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IConfirmDialog>().SetOptions(options);
      var result = await dialogService.ShowAsync(doc, options.Title);

      // Called after the dialog has closed, so the value reflects what the user left the toggle
      // at, starting from ExtraToggleDefaultValue.
      extraToggleResultCallback(doc.ExtraToggleValue);

      return result;
    }


    /// <summary>
    /// Title and CancelButtonContent stay unset in the options built here.
    /// </summary>
    public async static Task<bool> ConfirmWithExtraToggleAsync(this IDialogService dialogService, Action<bool> extraToggleResultCallback, string content = null, string extraToggleContent = null,
      bool extraToggleDefaultValue = false, string okButtonContent = null)
    {
      return await dialogService.ConfirmWithExtraToggleAsync(
        extraToggleResultCallback,
        new ConfirmDialogOptions
        {
          Content = content,
          ExtraToggleContent = extraToggleContent,
          ExtraToggleDefaultValue = extraToggleDefaultValue,
          OkButtonContent = okButtonContent,
        });
    }

    #endregion

    #region prompt

    /// <summary>Sets the check the entered data must pass before the dialog closes with Ok (null: none).</summary>
    public static T SetValidationHandler<T>(this T dialog, Func<T, bool> validationHandler) where T : class, IDialogDocument
    {
      // Only DialogBase instances receive the handler; any other IDialogDocument comes back
      // unchanged and the handler is silently not applied. Passing null clears a previously set
      // handler.
      if (dialog is DialogBase dialogBase)
        dialogBase.ValidationHandler = validationHandler == null ? null : () => validationHandler(dialog);
      // Returns the same instance so the call can sit in a fluent chain after SetOptions.
      return dialog;
    }

    /// <summary>
    /// resultCallback runs only on confirm, with the entered text, and the return value says
    /// whether it ran. A validationHandler, when given, receives the typed prompt document.
    /// </summary>
    public async static Task<bool> TryPromptAsync(this IDialogService dialogService, Action<string> resultCallback, PromptStringDialogOptions options, Func<IPromptStringDialog, bool> validationHandler = null)
    {
      // SetValidationHandler keeps the IPromptStringDialog type, so doc.Value stays reachable
      // below.
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IPromptStringDialog>().SetOptions(options).SetValidationHandler(validationHandler);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultCallback.Invoke(doc.Value);

        return true;
      }

      return false;
    }


    /// <summary>
    /// Builds options without Title and CancelButtonContent and forwards validationHandler as is.
    /// </summary>
    public async static Task<bool> TryPromptAsync(this IDialogService dialogService, Action<string> resultCallback, string content = null, string okButtonContent = null,
      string defaultValue = null, Func<IPromptStringDialog, bool> validationHandler = null)
    {
      return await dialogService.TryPromptAsync(
        resultCallback,
        new PromptStringDialogOptions
        {
          Content = content,
          OkButtonContent = okButtonContent,
          DefaultValue = defaultValue,
        },
        validationHandler);
    }


    /// <summary>
    /// Both callbacks run only on confirm, the text first and then the toggle state; on cancel
    /// neither runs.
    /// </summary>
    public async static Task<bool> TryPromptWithExtraToggleAsync(this IDialogService dialogService, Action<string> resultCallback, Action<bool> extraToggleResultCallback, PromptStringDialogOptions options, Func<IPromptStringDialog, bool> validationHandler = null)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IPromptStringDialog>().SetOptions(options).SetValidationHandler(validationHandler);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultCallback.Invoke(doc.Value);
        extraToggleResultCallback.Invoke(doc.ExtraToggleValue);

        return true;
      }

      return false;
    }


    /// <summary>
    /// Loose-parameter form; the extra toggle starts at extraToggleDefaultValue.
    /// </summary>
    public async static Task<bool> TryPromptWithExtraToggleAsync(this IDialogService dialogService, Action<string> resultCallback, Action<bool> extraToggleResultCallback, string content = null, string extraToggleContent = null,
      bool extraToggleDefaultValue = false, string okButtonContent = null, string defaultValue = null, Func<IPromptStringDialog, bool> validationHandler = null)
    {
      return await dialogService.TryPromptWithExtraToggleAsync(
        resultCallback,
        extraToggleResultCallback,
        new PromptStringDialogOptions
        {
          Content = content,
          ExtraToggleContent = extraToggleContent,
          ExtraToggleDefaultValue = extraToggleDefaultValue,
          OkButtonContent = okButtonContent,
          DefaultValue = defaultValue,
        },
        validationHandler);
    }


    /// <summary>
    /// Unlike the string prompt, no validation handler can be attached here.
    /// </summary>
    public async static Task<bool> TryPromptPasswordAsync(this IDialogService dialogService, Action<string> resultCallback, PromptPasswordDialogOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IPromptPasswordDialog>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultCallback.Invoke(doc.Value);

        return true;
      }

      return false;
    }


    public async static Task<bool> TryPromptPasswordAsync(this IDialogService dialogService, Action<string> resultCallback, string content = null, string okButtonContent = null)
    {
      return await dialogService.TryPromptPasswordAsync(
        resultCallback,
        new PromptPasswordDialogOptions
        {
          Content = content,
          OkButtonContent = okButtonContent,
        });
    }


    /// <summary>
    /// Same confirm-then-callback pattern, handing back a single TmAddr.
    /// </summary>
    public async static Task<bool> TryPromptTmAddrAsync(this IDialogService dialogService,
      Action<TmAddr> resultCallback,
      PromptTmAddrDialogOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IPromptTmAddrDialog>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultCallback.Invoke(doc.Value);

        return true;
      }

      return false;
    }


    /// <summary>
    /// tmType defaults to TmType.Undefined and is passed into the options unchanged.
    /// </summary>
    public async static Task<bool> TryPromptTmAddrAsync(this IDialogService dialogService,
      Action<TmAddr> resultCallback,
      TmType tmType = TmType.Undefined,
      string content = null,
      string okButtonContent = null,
      TmAddr defaultValue = null)
    {
      return await dialogService.TryPromptTmAddrAsync(
        resultCallback,
        new PromptTmAddrDialogOptions
        {
          Content = content,
          OkButtonContent = okButtonContent,
          DefaultValue = defaultValue,
          TmType = tmType,
        });
    }


    /// <summary>
    /// The callback receives the document's Values list, which may hold one or more addresses.
    /// </summary>
    public async static Task<bool> TryPromptTmAddrOrListAsync(this IDialogService dialogService,
      Action<List<TmAddr>> resultCallback,
      PromptTmAddrOrListDialogOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IPromptTmAddrOrListDialog>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultCallback.Invoke(doc.Values);

        return true;
      }

      return false;
    }


    /// <summary>
    /// maxCount null leaves the options' MaxCount unset.
    /// </summary>
    public async static Task<bool> TryPromptTmAddrOrListAsync(this IDialogService dialogService,
      Action<List<TmAddr>> resultCallback,
      TmType tmType = TmType.Undefined,
      string content = null,
      string okButtonContent = null,
      TmAddr defaultValue = null,
      int? maxCount = null)
    {
      return await dialogService.TryPromptTmAddrOrListAsync(
        resultCallback,
        new PromptTmAddrOrListDialogOptions
        {
          Content = content,
          OkButtonContent = okButtonContent,
          TmType = tmType,
          DefaultValue = defaultValue,
          MaxCount = maxCount,
        });
    }


    /// <summary>
    /// The number of labels picks the dialog variant: 2, 3 or 4 labels select the matching dialog
    /// interface. Any other count, e.g. 5, yields null and the method returns false without showing
    /// anything.
    /// </summary>
    public async static Task<bool> TryPromptStringsAsync(this IDialogService dialogService, Action<string[]> resultCallback, PromptStringsDialogOptions options, Func<IPromptStringsBaseDialog, bool> validationHandler = null)
    {
      // Each variant is cast to the shared base interface so one SetOptions and Values path serves
      // all three.
      var doc = options.Labels.Length switch
      {
        2 => (IPromptStringsBaseDialog)Infrastructure.Instance.MakeDocumentByIoC<IPromptStrings2Dialog>(),
        3 => (IPromptStringsBaseDialog)Infrastructure.Instance.MakeDocumentByIoC<IPromptStrings3Dialog>(),
        4 => (IPromptStringsBaseDialog)Infrastructure.Instance.MakeDocumentByIoC<IPromptStrings4Dialog>(),
        _ => null,
      };

      if (doc == null) return false;

      // Keeps the value returned by the chain as the document that is shown.
      doc = doc.SetOptions(options).SetValidationHandler(validationHandler);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        // Values carries one entry per input field of the chosen variant.
        resultCallback.Invoke(doc.Values);

        return true;
      }

      return false;
    }


    /// <summary>
    /// No validation handler is forwarded; Title and CancelButtonContent stay unset.
    /// </summary>
    public async static Task<bool> TryPromptStringsAsync(this IDialogService dialogService, Action<string[]> resultCallback, string[] labels = null, string okButtonContent = null,
      string[] defaultValues = null)
    {
      return await dialogService.TryPromptStringsAsync(
        resultCallback,
        new PromptStringsDialogOptions
        {
          Labels = labels,
          OkButtonContent = okButtonContent,
          DefaultValues = defaultValues,
        });
    }


    /// <summary>
    /// Both callbacks run only on confirm; the float and the toggle state are read from the same
    /// document.
    /// </summary>
    public async static Task<bool> TryPromptFloatWithExtraToggleAsync(this IDialogService dialogService, Action<float> resultCallback, Action<bool> extraToggleResultCallback, PromptFloatDialogOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IPromptFloatDialog>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultCallback.Invoke(doc.Value);
        extraToggleResultCallback.Invoke(doc.ExtraToggleValue);

        return true;
      }

      return false;
    }

    /// <summary>
    /// The defaults here, precision 3 and value 0, apply only through this overload; a bare
    /// PromptFloatDialogOptions starts with Precision 0.
    /// </summary>
    public async static Task<bool> TryPromptFloatWithExtraToggleAsync(this IDialogService dialogService, Action<float> resultCallback, Action<bool> extraToggleResultCallback,
      string content = null, string extraToggleContent = null, bool extraToggleDefaultValue = false, string okButtonContent = null, float defaultValue = 0f, int precision = 3, string unit = null)
    {
      return await dialogService.TryPromptFloatWithExtraToggleAsync(
        resultCallback,
        extraToggleResultCallback,
        new PromptFloatDialogOptions
        {
          Content = content,
          ExtraToggleContent = extraToggleContent,
          ExtraToggleDefaultValue = extraToggleDefaultValue,
          OkButtonContent = okButtonContent,
          DefaultValue = defaultValue,
          Precision = precision,
          Unit = unit,
        });
    }

    /// <summary>
    /// Same as the toggle variant but reports only the number.
    /// </summary>
    public async static Task<bool> TryPromptFloatAsync(this IDialogService dialogService, Action<float> resultCallback, PromptFloatDialogOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IPromptFloatDialog>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultCallback.Invoke(doc.Value);

        return true;
      }

      return false;
    }

    /// <summary>
    /// Also defaults precision to 3, unlike a fresh options object.
    /// </summary>
    public async static Task<bool> TryPromptFloatAsync(this IDialogService dialogService, Action<float> resultCallback, string content = null, string okButtonContent = null, float defaultValue = 0f, int precision = 3, string unit = null) =>
      await TryPromptFloatAsync(dialogService, resultCallback, new PromptFloatDialogOptions { Content = content, OkButtonContent = okButtonContent, DefaultValue = defaultValue, Precision = precision, Unit = unit });


    /// <summary>
    /// Confirm-then-callback with an int read from the document.
    /// </summary>
    public async static Task<bool> TryPromptIntAsync(this IDialogService dialogService, Action<int> resultCallback, PromptIntDialogOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IPromptIntDialog>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultCallback.Invoke(doc.Value);

        return true;
      }

      return false;
    }

    /// <summary>
    /// defaultValue 0 and unit null unless given.
    /// </summary>
    public async static Task<bool> TryPromptIntAsync(this IDialogService dialogService, Action<int> resultCallback, string content = null, string okButtonContent = null, int defaultValue = 0, string unit = null) =>
      await TryPromptIntAsync(dialogService, resultCallback, new PromptIntDialogOptions { Content = content, OkButtonContent = okButtonContent, DefaultValue = defaultValue, Unit = unit });


    /// <summary>
    /// The callback type is DateTime?, so a confirmed dialog can still report null.
    /// </summary>
    public async static Task<bool> TryPromptDateTimeAsync(this IDialogService dialogService, Action<DateTime?> resultCallback, PromptDateTimeDialogOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<IPromptDateTimeDialog>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultCallback.Invoke(doc.Value);

        return true;
      }

      return false;
    }


    /// <summary>
    /// defaultValue null leaves DefaultValue unset in the options.
    /// </summary>
    public async static Task<bool> TryPromptDateTimeAsync(this IDialogService dialogService, Action<DateTime?> resultCallback,
      string content = null, string okButtonContent = null, DateTime? defaultValue = null) =>
      await TryPromptDateTimeAsync(dialogService, resultCallback, new PromptDateTimeDialogOptions { Content = content, OkButtonContent = okButtonContent, DefaultValue = defaultValue });

    #endregion

    #region select

    /// <summary>
    /// A null or empty Values collection returns false before any dialog is created. On confirm the
    /// callback receives the document's int Value.
    /// </summary>
    public async static Task<bool> TrySelectAsync(this IDialogService dialogService, Action<int> resultKeyCallback, SelectDialogOptions options)
    {
      if (options.Values.IsNullOrEmpty()) return false;

      var doc = Infrastructure.Instance.MakeDocumentByIoC<ISelectDialog>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultKeyCallback.Invoke(doc.Value);

        return true;
      }

      return false;
    }


    /// <summary>
    /// Returns null both for an empty choice list and for a cancelled dialog, so callers cannot
    /// tell the two apart from the result alone.
    /// </summary>
    public async static Task<ICollection<int>> MultiSelectAsync(this IDialogService dialogService, MultiSelectDialogOptions options)
    {
      if (options.Values.IsNullOrEmpty()) return null;

      var doc = Infrastructure.Instance.MakeDocumentByIoC<IMultiSelectDialog>().SetOptions(options);

      return await dialogService.ShowAsync(doc, options.Title) ? doc.SelectedValues : null;
    }


    /// <summary>
    /// Same guard and flow as TrySelectAsync, with Guid keys.
    /// </summary>
    public async static Task<bool> TrySelectGuidAsync(this IDialogService dialogService, Action<Guid> resultKeyCallback, SelectGuidDialogOptions options)
    {
      if (options.Values.IsNullOrEmpty()) return false;

      var doc = Infrastructure.Instance.MakeDocumentByIoC<ISelectGuidDialog>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultKeyCallback.Invoke(doc.Value);

        return true;
      }

      return false;
    }


    /// <summary>
    /// Guards on Documents rather than Values; the callback gets both the chosen id and its binding
    /// type.
    /// </summary>
    public async static Task<bool> TrySelectDocumentAsync(this IDialogService dialogService, Action<Guid, TobBindingType> resultKeyCallback, SelectDocumentOptions options)
    {
      if (options.Documents.IsNullOrEmpty()) return false;

      var doc = Infrastructure.Instance.MakeDocumentByIoC<ISelectDocument>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title))
      {
        resultKeyCallback.Invoke(doc.ValueId, doc.ValueBindingType);

        return true;
      }

      return false;
    }


    /// <summary>
    /// Has no empty-list guard. Confirming with no equipment chosen (EquipmentId null) still
    /// returns false and skips the callback.
    /// </summary>
    public async static Task<bool> TrySelectCimEquipmentAsync(this IDialogService dialogService, Action<Guid> resultCallback, SelectCimEquipmentOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<ISelectCimEquipment>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title) && doc.EquipmentId.HasValue)
      {
        resultCallback.Invoke(doc.EquipmentId.Value);

        return true;
      }

      return false;
    }


    /// <summary>
    /// Same rule as the equipment picker: success needs both a confirm and a non-null SubstationId.
    /// </summary>
    public async static Task<bool> TrySelectCimSubstationAsync(this IDialogService dialogService, Action<Guid> resultCallback, SelectCimSubstationOptions options)
    {
      var doc = Infrastructure.Instance.MakeDocumentByIoC<ISelectCimSubstation>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title) && doc.SubstationId.HasValue)
      {
        resultCallback.Invoke(doc.SubstationId.Value);

        return true;
      }

      return false;
    }


    /// <summary>
    /// Success needs a current item whose Key is non-null; the ?. makes a missing CurrentItem count
    /// as no selection.
    /// </summary>
    public async static Task<bool> TrySelectVarKeyAsync(this IDialogService dialogService, Action<VarKeyPresentation> resultItemCallback, SelectVarKeyOptions options)
    {
      if (options.Choices.IsNullOrEmpty()) return false;

      var doc = Infrastructure.Instance.MakeDocumentByIoC<ISelectVarKeyDialog>().SetOptions(options);

      if (await dialogService.ShowAsync(doc, options.Title) && !VarKey.IsNull(doc.CurrentItem?.Key))
      {
        resultItemCallback.Invoke(doc.CurrentItem);

        return true;
      }

      return false;
    }

    #endregion

    #region overview

    /// <summary>
    /// Creates the overview document directly instead of through IoC, applies dialog options, then
    /// content options, and calls Complete before showing; this order is kept in all three
    /// overloads.
    /// </summary>
    public async static Task ShowOverviewAsync(this IDialogService dialogService, DocumentOverviewOptions options, DialogOptions? dialogOptions = null)
    {
      var doc = new DocumentOverview();

      doc.SetDialogOptions(dialogOptions);
      doc.SetOptions(options);
      doc.Complete();

      // The (string) cast selects the title overload of ShowAsync; an untyped null would also
      // match the overload taking a setup handler.
      await dialogService.ShowAsync(doc, (string)null);
    }


    /// <summary>
    /// Targets a document by global id and optional type; no DialogOptions are applied here.
    /// </summary>
    public async static Task ShowOverviewAsync(this IDialogService dialogService, Guid globalDocId, object? documentContext = null, DocumentType docType = DocumentType.Undefined)
    {
      var doc = new DocumentOverview();

      doc.SetOptions(new DocumentOverviewOptions { TargetGlobalDocId = globalDocId, TargetDocType = docType, TargetDocumentContext = documentContext });
      doc.Complete();

      await dialogService.ShowAsync(doc, (string)null);
    }


    /// <summary>
    /// Targets a document by factory key and document key instead of a global id.
    /// </summary>
    public async static Task ShowOverviewAsync(this IDialogService dialogService, VarKey? docFactoryId, VarKey? docId, object? documentContext = null)
    {
      var doc = new DocumentOverview();

      doc.SetOptions(new DocumentOverviewOptions { TargetDocFactoryId = docFactoryId, TargetDocId = docId, TargetDocumentContext = documentContext });
      doc.Complete();

      await dialogService.ShowAsync(doc, (string)null);
    }

    #endregion

    #region editor

    /// <summary>
    /// Wraps dataObject into an editable object with both option sets, then resolves the property
    /// grid editor through IoC and hands it that object together with options.Title.
    /// </summary>
    public async static Task<bool> EditObjectAsync(this IDialogService dialogService, object dataObject, PropertyGridEditorOptions options, DialogOptions? dialogOptions = null)
    {
      var editable = Infrastructure.Instance.CreateEditableObject(dataObject, options, dialogOptions);

      return await ((IEditorDocument)IoC.GetInstance(typeof(IPropertyGridEditorDocument), null)).EditAsync(dialogService, editable, false, options.Title, null);
    }

    #endregion

    #region process dialog

    /// <summary>
    /// Synchronous counterpart on IGlobalModalService that forwards every argument to
    /// ProcessDialog.ShowModal; NaN for width and height is simply the default passed through.
    /// </summary>
    public static void ShowProcessDialogModal(this IGlobalModalService dialogService, string title, AllowType allowCancel, Func<IProcessDialogApi, Task> processBodyHandler, Action<IProcessDialogApi, ProcessResult, Exception?>? processDoneHandler = null, double width = double.NaN, double height = double.NaN, Action<IProcessDialog, DialogGenesis>? configureHandler = null) =>
      ProcessDialog.ShowModal(dialogService, title, allowCancel, processBodyHandler, processDoneHandler, width, height, configureHandler);


    /// <summary>
    /// Async form bound to a dialog service; processBodyHandler runs the work, and
    /// processDoneHandler receives the result and any exception.
    /// </summary>
    public async static Task ShowProcessDialog(this IDialogService dialogService, string title, AllowType allowCancel, Func<IProcessDialogApi, Task> processBodyHandler, Action<IProcessDialogApi, ProcessResult, Exception?>? processDoneHandler = null, double width = double.NaN, double height = double.NaN, Action<IProcessDialog, DialogGenesis>? configureHandler = null) =>
      await ProcessDialog.ShowAsync(dialogService, title, allowCancel, processBodyHandler, processDoneHandler, width, height, configureHandler);


    /// <summary>
    /// Same as above but anchored to an owning document instead of a dialog service.
    /// </summary>
    public async static Task ShowProcessDialog(this IDocument owner, string title, AllowType allowCancel, Func<IProcessDialogApi, Task> processBodyHandler, Action<IProcessDialogApi, ProcessResult, Exception?>? processDoneHandler = null, double width = double.NaN, double height = double.NaN, Action<IProcessDialog, DialogGenesis>? configureHandler = null) =>
      await ProcessDialog.ShowAsync(owner, title, allowCancel, processBodyHandler, processDoneHandler, width, height, configureHandler);

    #endregion
  }


  /// <summary>
  /// Title is passed to ShowAsync apart from the document; the other two texts go through
  /// SetOptions.
  /// </summary>
  public class AlertDialogOptions
  {
    public string? Title { get; set; }
    public string? Content { get; set; }
    public string? OkButtonContent { get; set; }
  }


  /// <summary>
  /// Shared by ConfirmAsync and ConfirmWithExtraToggleAsync; the extra toggle fields take effect
  /// there.
  /// </summary>
  public class ConfirmDialogOptions
  {
    public string? Title { get; set; }
    public string? Content { get; set; }
    public string? OkButtonContent { get; set; }
    public string? CancelButtonContent { get; set; }
    public string? ExtraToggleContent { get; set; }
    public bool ExtraToggleDefaultValue { get; set; }
  }


  /// <summary>
  /// Three button texts matching the Save, Discard and Cancel results of ConfirmSaveAsync.
  /// </summary>
  public class ConfirmSaveDialogOptions
  {
    public string? Title { get; set; }
    public string? Content { get; set; }
    public string? SaveButtonContent { get; set; }
    public string? DiscardButtonContent { get; set; }
    public string? CancelButtonContent { get; set; }
  }


  /// <summary>
  /// Common base for the string, password, int and float prompt options.
  /// </summary>
  public abstract class PromptDialogOptions
  {
    public string? Title { get; set; }
    public string? Content { get; set; }
    public string? OkButtonContent { get; set; }
    public string? CancelButtonContent { get; set; }
    public string? ExtraToggleContent { get; set; }
    public bool ExtraToggleDefaultValue { get; set; }
  }


  /// <summary>
  /// Start text of the input field.
  /// </summary>
  public class PromptStringDialogOptions: PromptDialogOptions
  {
    public string? DefaultValue { get; set; }
  }


  /// <summary>
  /// Adds nothing to the base; the type selects the password overloads.
  /// </summary>
  public class PromptPasswordDialogOptions: PromptDialogOptions
  {
  }


  /// <summary>
  /// Unit is an optional label shown with the number.
  /// </summary>
  public class PromptIntDialogOptions : PromptDialogOptions
  {
    public int DefaultValue { get; set; }
    public string? Unit { get; set; }
  }


  /// <summary>
  /// Precision defaults to 0 here; the convenience overloads pass 3.
  /// </summary>
  public class PromptFloatDialogOptions : PromptDialogOptions
  {
    public float DefaultValue { get; set; }
    public int Precision { get; set; }
    public string? Unit { get; set; }
  }


  /// <summary>
  /// Does not derive from PromptDialogOptions; the length of Labels decides which 2-, 3- or 4-field
  /// dialog is used.
  /// </summary>
  public class PromptStringsDialogOptions
  {
    public string? Title { get; set; }
    public string[]? Labels { get; set; }
    public string? OkButtonContent { get; set; }
    public string? CancelButtonContent { get; set; }
    public string[]? DefaultValues { get; set; }
  }


  /// <summary>
  /// Separate from PromptDialogOptions, so TmAddr prompts have no extra toggle; TmType sets what
  /// kind of address is asked for.
  /// </summary>
  public class PromptTmAddrDialogOptions
  {
    public string? Title { get; set; }
    public string? Content { get; set; }
    public string? OkButtonContent { get; set; }
    public string? CancelButtonContent { get; set; }
    public TmType TmType { get; set; }
    public TmAddr? DefaultValue { get; set; }
  }
}
