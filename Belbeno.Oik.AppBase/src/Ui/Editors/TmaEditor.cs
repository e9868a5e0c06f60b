/*
 * Shows a dialog editor for an EditableTma restricted to one TmaType, using TmaEditorView with a
 * single child TmaScreen built from the data. Some overloads take an EditableTma directly. Others
 * wrap a TmaStruct in a new EditableTma and read the result back with GetData. Each overload shows
 * the dialog modally or asynchronously and turns any onOk callback into a parameterless one bound
 * to that data.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;
using AppBaseNs.UiServices;

namespace AppBaseNs.Ui.Editors;

[Export(typeof(ITmaEditorDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class TmaEditor : EditorBase<EditableTma>, ITmaEditorDocument, IOrderParentContextResources
{
  /// <summary>
  /// Creates a fresh editor for each call and forwards to the instance ref overload with no
  /// caption.
  /// </summary>
  public static bool EditModal(TmaType restrictToTmaType,
    ref TmaStruct tmaStru, Func<TmaStruct, bool>? onOk = null)
  {
    return new TmaEditor().EditModal(restrictToTmaType, ref tmaStru, null, onOk);
  }

  public override ResizeMode ResizeMode => ResizeMode.NoResize;

  public TmaScreen TmaScreen { get; private set; }

  public string WatermarkText
  {
    get
    {
      // A null TypedData or any other TmaType yields an empty string; ContentText follows the same
      // rule.
      return TypedData?.RestrictToTmaType switch
      {
        TmaType.Status => "#TC0:0:0",
        TmaType.Analog => "#TT0:0:0",
        TmaType.Accum => "#TI0:0:0",
        _ => "",
      };
    }
  }

  public string ContentText
  {
    get
    {
      return TypedData?.RestrictToTmaType switch
      {
        TmaType.Status => "Введите адрес сигнала",
        TmaType.Analog => "Введите адрес измерения",
        TmaType.Accum => "Введите адрес интегрального измерения",
        _ => ""
      };
    }
  }

  public TmaEditor()
  {
  }

  protected override void OnBaseCreated()
  {
    base.OnBaseCreated();
    OverrideViewType(typeof(TmaEditorView));
  }

  /// <summary>
  /// This must have run before the view loads, because TmaEditorView's Loaded handler calls into
  /// TmaScreen.
  /// </summary>
  protected override void RegisterChildScreens()
  {
    var data = TypedData;
    TmaScreen = new TmaScreen(data);
    RegisterChildScreen(TmaScreen);
  }

  public bool EditModal(EditableTma data, string? caption = null,
    Func<EditableTma, bool>? onOk = null)
  {
    // The callback receives the same EditableTma the dialog edits, so it judges the state present
    // when OK is pressed.
    var onOkModal = onOk != null ? () => { return onOk(data); } : (Func<bool>?)null;
    return ShowModal(EditorMode.Edit, data, true, caption, onOkModal);
  }

  public Task<bool> EditAsync(EditableTma data, string? caption = null,
    Func<EditableTma, bool>? onOk = null)
  {
    return EditAsync(null, data, caption, onOk);
  }

  public Task<bool> EditAsync(IDialogService? dialogService, EditableTma data,
    string? caption = null, Func<EditableTma, bool>? onOk = null)
  {
    var onOkModal = onOk != null ? () => { return onOk(data); } : (Func<bool>?)null;
    return ShowAsync(dialogService, EditorMode.Edit, data, true, caption, onOkModal);
  }

  public async Task<(bool isOk, TmaStruct tmaStru)> EditAsync(IDialogService? dialogService,
    TmaType restrictToTmaType, TmaStruct tmaStru, string? caption = null, Func<TmaStruct, bool>? onOk = null)
  {
    var data = new EditableTma(restrictToTmaType, false);
    data.UnsafeSetData(tmaStru);
    // onOk receives a fresh GetData snapshot each time it runs, not the struct that was passed in.
    var onOkModal = onOk != null ? () => { return onOk(data.GetData()); } : (Func<bool>?)null;
    var result = await ShowAsync(dialogService, EditorMode.Edit, data, false, caption, onOkModal);
    // The tuple carries the editor's struct whether or not the dialog returned true, so callers
    // check isOk first.
    return (result, data.GetData());
  }

  public Task<bool> EditAsync(IDialogService? dialogService,
    TmaType restrictToTmaType, TmaStruct tmaStru, Func<TmaStruct, bool> onOk, string? caption = null)
  {
    // A null onOk throws before any dialog is shown; the same check guards the modal overload
    // below.
    if (onOk == null)
      throw new Exception("А смысл?");
    var data = new EditableTma(restrictToTmaType, false);
    data.UnsafeSetData(tmaStru);
    return ShowAsync(dialogService, EditorMode.Edit, data, false, caption, () => { return onOk(data.GetData()); });
  }

  public bool EditModal(TmaType restrictToTmaType,
    ref TmaStruct tmaStru, string? caption = null, Func<TmaStruct, bool>? onOk = null)
  {
    var data = new EditableTma(restrictToTmaType, false);
    data.UnsafeSetData(tmaStru);
    var onOkModal = onOk != null ? () => { return onOk(data.GetData()); } : (Func<bool>?)null;
    var result = ShowModal(EditorMode.Edit, data, true, caption, onOkModal);
    // The ref struct is overwritten with the editor's data even when the result is false.
    tmaStru = data.GetData();
    return result;
  }

  public void EditModal(TmaType restrictToTmaType,
    TmaStruct tmaStru, Func<TmaStruct, bool> onOk, string? caption = null)
  {
    if (onOk == null)
      throw new Exception("А смысл?");
    var data = new EditableTma(restrictToTmaType, false);
    data.UnsafeSetData(tmaStru);
    // ShowModal's result is discarded, so the caller learns about OK only through onOk.
    ShowModal(EditorMode.Edit, data, false, caption, () => { return onOk(data.GetData()); });
  }
}
