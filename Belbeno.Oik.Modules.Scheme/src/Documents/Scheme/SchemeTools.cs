/*
 * Tools tab for the scheme document and its pages. SetTmTagLists rebuilds a context menu in which
 * each tag list becomes an item that toggles that list on the owner by Id.
 * TryScrollToCurrentPageTab brings the tab of a given page into view.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.DataPresentation;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Model;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme;

/// <summary>
/// Вкладка инструментов для документа со схемой и его страницами
/// </summary>
internal sealed class SchemeTools : CustomTools<SchemeDocumentViewModel, SchemeToolsView>
{
    #region construction and destruction

    internal SchemeTools(SchemeDocumentViewModel owner) : base(owner)
    {
    }

    #endregion

    #region public and private fields, properties, indexer

    public IObservableCollection<ItemBase> TmTagListsContextMenu { get; } = new BindableCollection<ItemBase>();

    #endregion

    #region public functions

    internal void SetTmTagLists(List<SchemeTmTagList> lists)
    {
        TmTagListsContextMenu.Clear();
        // Items are sorted by Name, so lists named "B" and "A" appear as A, B.
        TmTagListsContextMenu.AddRange(lists
            .OrderBy(list => list.Name)
            .Select(list =>
                {
                    var item = new CommandItem
                    {
                        DisplayName = list.Name,
                        Command = new RelayCommand(_ => { Owner.ToggleTmTagList(list.Id); })
                    };
                    return item;
                }
            )
        );
    }

    #endregion

    #region internal functions

    internal void TryScrollToCurrentPageTab(SchemePage page)
    {
        // The layout pass creates the tab containers, so ContainerFromItem can find a page that
        // was just added. If it still finds none, the pattern match fails and nothing scrolls.
        View.PagesTab.UpdateLayout(); // Обязательно!
        if (View.PagesTab.ItemContainerGenerator.ContainerFromItem(page) is FrameworkElement container)
        {
            container.BringIntoView();
        }
    }

    #endregion
}
