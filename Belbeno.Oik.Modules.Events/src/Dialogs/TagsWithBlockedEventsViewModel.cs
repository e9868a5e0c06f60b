/*
 * View model for a dialog listing tags whose events are blocked. Activation calls Update, which
 * fetches the list from the data API and replaces Tags, with null treated as empty. Row actions
 * copy a tag's TmAddr to the clipboard, open its events archive in a new tab, or unblock it.
 * Unblocking calls the API, publishes to the message queue, shows a toast and refreshes. SetOwner
 * must be called before copy or unblock, because both show toasts through _owner.
 */
namespace Belbeno.Oik.Modules.Events.Dialogs;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Interfaces;
using Tm.Interfaces;

[Export(typeof(ITagsWithBlockedEvents))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class TagsWithBlockedEventsViewModel : Document, ITagsWithBlockedEvents
{
    /// <summary>
    /// Clicking outside the dialog closes it.
    /// </summary>
    public override DialogOptions GetDialogOptions() =>
        new(DialogHeaderType.Title, false) { CloseWhenClickOutside = true };

    public IObservableCollection<TmTag> Tags { get; }
    public bool IsTmAddrVisible { get; }

    [ImportingConstructor]
    public TagsWithBlockedEventsViewModel(IOikDataApi api, IMqService mqService, IInfrastructure infr, IShell shell)
    {
        _shell = shell;
        _api = api;
        _mqService = mqService;
        DisplayName = "Заблокированные сигналы и измерения";
        Tags = new BindableCollection<TmTag>();
        // Read once when the view model is built; later changes to the setting are not picked up.
        IsTmAddrVisible = infr.DataContext.GetUserSettings().IsTablesTmAddrVisible;
    }

    public IDocument SetOwner(IDocument owner)
    {
        _owner = owner;
        return this;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        Update();
    }

    public async void Update()
    {
        var tags = await _api.GetTagsWithBlockedEvents();
        // The list is cleared only after the await, so the old rows stay visible until new data
        // arrives.
        Tags.Clear();
        Tags.AddRange(tags ?? Array.Empty<TmTag>());
    }

    public void CopyTmAddrToClipboard(TmTag tmTag)
    {
        Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
        _owner.ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
    }

    public void OpenEventsArchive(TmTag tmTag)
    {
        _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);
    }

    public async void Unblock(TmTag tmTag)
    {
        // The queue publish happens only after the API call completes. The toast and the refresh
        // follow in that order.
        await _api.UnblockTagEvents(tmTag);
        await _mqService.PublishTmTagEventsUnblocked(tmTag);
        _owner.ShowToast("Команда на снятие блокировки подана");
        Update();
    }

    private readonly IShell _shell;
    private readonly IOikDataApi _api;
    private readonly IMqService _mqService;
    private IDocument _owner;
}
