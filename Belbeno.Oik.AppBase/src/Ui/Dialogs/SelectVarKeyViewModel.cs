/*
 * Lets the user choose one VarKeyPresentation from Choices. SetOptions stores the choices, an
 * initial item and an initial key. When the dialog initializes, HandleInitialKey looks for the
 * choice whose Key equals InitialKey and makes it current, overriding InitialItem. CurrentKey
 * always reflects the current item.
 */
using Caliburn.Micro;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tin.Core;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Microsoft.Xaml.Behaviors;
using System.Linq;

namespace AppBaseNs.Ui.Dialogs;

[Export(typeof(ISelectVarKeyDialog))]
[PartCreationPolicy(CreationPolicy.NonShared)]
[ViewType(typeof(SelectVarKeyView))]
public class SelectVarKeyViewModel : DialogBase, ISelectVarKeyDialog
{
    public VarKeyPresentation CurrentItem
    {
        get => _currentItem;
        set => this.SetPropertyValue(ref _currentItem, value);
    }
    private VarKeyPresentation _currentItem;


    public IList<VarKeyPresentation> Choices { get; set; }


    public VarKey InitialKey { get; set; }


    /// <summary>
    /// Null when no item is selected.
    /// </summary>
    public VarKey CurrentKey => _currentItem?.Key;


    public override DialogOptions GetDialogOptions()
    {
        return new DialogOptions(DialogHeaderType.NormalHeader)
        {
            CloseWhenEnter = true
        };
    }


    public ISelectVarKeyDialog SetOptions(SelectVarKeyOptions options)
    {
        this.Content = options.Content;
        this.OkButtonContent = options.OkButtonContent ?? "ОК";
        this.CancelButtonContent = options.CancelButtonContent ?? "Отмена";
        this.Choices = options.Choices;
        // Can be replaced during OnInitialize when InitialKey matches a choice.
        this.CurrentItem = options.InitialItem;
        this.InitialKey = options.InitialKey;
        return this;
    }


    protected override void OnInitialize()
    {
        base.OnInitialize();
        
        HandleInitialKey();
    }


    private void HandleInitialKey()
    {
        // With no choices, a null key or no matching choice, the InitialItem from SetOptions stays
        // current.
        if (Choices == null || VarKey.IsNull(InitialKey))
        {
            return;
        }

        VarKeyPresentation initialItem = Choices.FirstOrDefault(it => VarKey.Equals(it.Key, InitialKey));
        if (initialItem != null)
        {
            this.CurrentItem = initialItem;
        }
    }
}
