/*
 * Lists saved page bookmarks in a popup and adds the current tab as a new bookmark. Each
 * activation proposes a name from the current workspace and rebuilds the list from the own and
 * foreign page collections, with a separator between the two groups. Picking a bookmark rebuilds
 * its workspace from the stored XML through the infrastructure. The infrastructure is taken from
 * the IoC container once composition finishes, and the loaded view is kept for focus calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Serilog.Events;
using TmLoadOptions = System.Xml.Linq.LoadOptions;

namespace AppBaseNs.Ui.SideDocuments.BookmarkList;

[PopupDocument(FactoryId = "BookmarkList", DocumentType = typeof(IBookmarkListDocument), FactoryName = "Закладки")]
[Export(typeof(IBookmarkListDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class BookmarkListDocumentViewModel : Document, IPartImportsSatisfiedNotification, IBookmarkListDocument
{
	public BookmarkListDocumentViewModel()
	{
		ToggleAddDialogCommand = new Tin.Core.Commands.RelayCommand(p => { ToggleAddDialog(); });
		// Adding is enabled only while a tab workspace is current; the check reads _infr, so it
		// relies on imports having been satisfied first.
		AddItemCommand = new Tin.Core.Commands.RelayCommand(p => { AddBookmark(); }, p => _infr.Shell.CurrentTabWorkspace != null);
		DisplayName = "Закладки";
	}

	private IInfrastructure _infr = null!;
	private IBookmarkListDocumentView? _view;
	public IInfrastructure Infr => _infr;

	public BindableCollection<Bookmark> Bookmarks { get; } = new();

	private bool _isAddDialogVisible;
	public bool IsAddDialogVisible { get => _isAddDialogVisible; set => SetPropertyValue(ref _isAddDialogVisible, value); }

	private string _newName = null!;
	public string NewName { get => _newName; set => SetPropertyValue(ref _newName, value); }

	public ICommand ToggleAddDialogCommand { get; }
	public ICommand AddItemCommand { get; }

	private void ToggleAddDialog()
	{
		IsAddDialogVisible = !IsAddDialogVisible;
		if (IsAddDialogVisible)
			_view?.SetFocusToNewNameTextBox();
	}

	protected override void OnViewLoaded(object view)
	{
		base.OnViewLoaded(view);
		_view = view as IBookmarkListDocumentView;
	}

	public override object GetView(object? context = null) =>
		_view ?? base.GetView(context)!;

	void IPartImportsSatisfiedNotification.OnImportsSatisfied()
	{
		_infr = IoC.Get<IInfrastructure>();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		var cw = _infr.Shell.CurrentTabWorkspace;
		// With no current workspace the proposed name is empty. An identity-named workspace
		// proposes its workspace name; otherwise the full display name is used, replaced by a
		// fixed label for a canvas workspace whose Bed is an empty class.
		var newName = "";
		if (cw != null)
		{
			if (cw.ShortDisplayNameType == DisplayNameType.Identity)
				newName = cw.WorkspaceName;
			else
			{
				newName = cw.FullDisplayName;
				if (cw is ICanvasWorkspace { Bed.IsEmptyClass: true })
					newName = "Виджеты";
			}
		}
		NewName = newName;
		IsAddDialogVisible = false;

		PopulateBookmarks();
	}

	private void PopulateBookmarks()
	{
		var ownItems = new List<Bookmark>();
		if (_infr.DataContext.OwnPageCollection is { } ownPageCollection)
		{
			ownPageCollection.Values.ForEach(dto => ownItems.Add(new(this, dto)));
		}

		var foreignItems = new List<Bookmark>();
		if (_infr.DataContext.ForeignPageCollection is { } foreignPageCollection)
		{
			foreignPageCollection.Values.ForEach(dto => foreignItems.Add(new(this, dto)));
		}

		// Ties on OrderIx fall back to a current-culture name comparison; List.Sort is unstable,
		// so entries equal on both may come in any order.
		ownItems.Sort((it1, it2) =>
		{
			var comp = it1.OrderIx.CompareTo(it2.OrderIx);
			if (comp == 0)
			{
				comp = string.Compare(it1.Name, it2.Name, StringComparison.CurrentCulture);
			}
			return comp;
		});

		foreignItems.Sort((it1, it2) =>
		{
			var comp = it1.OrderIx.CompareTo(it2.OrderIx);
			if (comp == 0)
			{
				comp = string.Compare(it1.Name, it2.Name, StringComparison.CurrentCulture);
			}
			return comp;
		});

		Bookmarks.Clear();
		Bookmarks.AddRange(ownItems);
		
		// The separator is added only when foreign bookmarks exist: own [b:2, a:1] with no foreign
		// gives [a, b], while no own and one foreign x gives [separator, x].
		if (foreignItems.Count == 0)
			return;

		Bookmarks.Add(new());
		Bookmarks.AddRange(foreignItems);
	}

	public void OnBookmarkSelect(Bookmark? bookmark)
	{
		if (bookmark == null || bookmark.IsSeparator)
			return;

		JoLog.Write(LogEventLevel.Information, 99, 10, () => "OnBookmarkSelect", null, false);

		MainExecute(bookmark);
	}

	private void AddBookmark()
	{
		if (_infr.Shell.CurrentTabWorkspace == null)
			return;

		// The page is stored through PageUpdateApi; the visible list is not refreshed here and is
		// rebuilt on the next activation.
		_infr.DataContext.PageUpdateApi.Add(_infr.Shell.CurrentTabWorkspace, NewName);

		HideMeInSidePanel();
	}

	protected override void MainExecuteCore(int commandIndex, object parameter)
	{
		if (parameter is not Bookmark bookmark)
			return;

		var holder = _infr.Shell.CurrentTabWorkspaceHolder;
		// Command index 1 passes a null holder instead of the current one; the returned task is
		// discarded, so this method does not wait for the build.
		if (commandIndex == 1)
			holder = null;

		_ = _infr.BuildAndActivateWorkspaceAsync(holder, bookmark.Id, bookmark.XmlContent, bookmark.Name, true, TmLoadOptions.None);
	}
}

/// <summary>
/// A row that is either a page copied from a PageDto or, through the parameterless constructor, a
/// separator with no data.
/// </summary>
public class Bookmark : EditableBookmark
{
	public bool IsSeparator { get; }

	public Bookmark()
	{
		IsSeparator = true;
	}

	public Bookmark(IBookmarkListDocument owner, PageDto dto)
	{
		dto.CopyTo(this);
	}
}
