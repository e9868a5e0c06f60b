using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Belbeno.Oik.Modules.Events.Interfaces;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Events.Documents.EventsArchive
{
    /// <summary>
    ///     Логика взаимодействия для EventsArchiveFilterDocumentView.xaml
    /// </summary>
    public partial class EventsArchiveFilterDocumentView : UserControl, IEventsArchiveFilterDocumentView
    {
        private IEventsArchiveFilterDocument _viewModel;

        /// <summary>
        /// Created once on the first opening with templates and reused by every later menu. Each
        /// item tells templates apart by its CommandParameter, not by its command.
        /// </summary>
        private ICommand _applyTemplateCommand;
        private ICommand _applyTemplateWithoutAddrCommand;

        public EventsArchiveFilterDocumentView()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Передача вьюхе управления её моделью и базовой инфраструктурой приложения.
        /// </summary>
        /// <param name="viewModel">Модель и инфраструктура приложения.</param>
        public void OnModelLoaded(IEventsArchiveFilterDocument viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// SelectAll comes before Focus, so typing replaces the whole existing name.
        /// </summary>
        public void SetFocusToNewTemplateNameTextBox()
        {
            NewTemplateNameTextBox.SelectAll();
            NewTemplateNameTextBox.Focus();
        }

        private void ApplyTemplateMenu_OnOpening(object sender, RadRoutedEventArgs e)
        {
            // Throws if OnModelLoaded has not been called yet, since _viewModel is still null.
            var infrastructure = _viewModel.Infrastructure;

            // Set before any check, so a sender that is not a RadContextMenu, or an empty read,
            // keeps the menu closed.
            e.Handled = true; // нужно, чтобы сработал переданный обработчик
            if (!(sender is RadContextMenu radMenu))
                return;

            // шаблоны, которые прочитаны в моделе, игнорируем - можем обновился сервер между вызовами открытия меню
            var templates = infrastructure.DbService.ReadEventsFilterTemplates(4);

            // если ничего не прочитали, сообщаем о пустом списке
            if (templates is null || templates.Count == 0)
            {
                // No menu opens in this case; the toast is the only feedback.
                infrastructure.ToastService.Show(this, "Отсутствуют шаблоны фильтров архива событий", false);
                return;
            }

            // создаём команду для обработки нажатия команды
            _applyTemplateCommand ??=
                RelayCommand.Create<DbNamedItemDto>(dto => _viewModel.ApplyTemplate(dto, true));

            _applyTemplateWithoutAddrCommand ??=
                RelayCommand.Create<DbNamedItemDto>(dto => _viewModel.ApplyTemplate(dto, false));

            // строим контекстное меню
            radMenu.ItemsSource = BuildTemplatesMenu(templates);

            // Clearing Handled last means every early return above leaves the menu suppressed. The
            // menu opens only once templates were read and its items assigned.
            e.Handled = false; // и разрешим открыть контекстное меню
        }

        /// <summary>
        ///     Строит набор элементов контекстного меню с именами шаблонов для применения к фильтру архива событий.
        /// </summary>
        /// <param name="list">Список шаблонов.</param>
        /// <returns>Набор элементов базового типа.</returns>
        private List<ItemBase> BuildTemplatesMenu(List<DbNamedItemDto> list)
        {
            // отсортируем шаблоны по произвольному порядку сортировки
            list.Sort((dto1, dto2) => dto1.OrderIx.CompareTo(dto2.OrderIx));

            // Capacity is two items per template plus the separator. For 3 templates that is 7
            // items: 3 with addresses, 1 separator, 3 without.
            var menu = new List<ItemBase>(list.Count * 2 + 1);

            menu.AddRange(list.Select(dto => new CommandItem
                                             {
                                                 DisplayName = dto.Name,
                                                 Command = _applyTemplateCommand,
                                                 CommandParameter = dto
                                             }));

            menu.Add(new SeparatorItem());

            // Lists the same templates in the same sorted order, so each template appears twice,
            // once on each side of the separator.
            menu.AddRange(list.Select(dto => new CommandItem
                                             {
                                                 DisplayName = $"{dto.Name} без адресов",
                                                 Command = _applyTemplateWithoutAddrCommand,
                                                 CommandParameter = dto
                                             }));
            return menu;
        }
    }
}
