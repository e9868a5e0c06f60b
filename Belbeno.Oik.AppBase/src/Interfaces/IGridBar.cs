using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.IO;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Сетчатая панель, может вместить дочерние документы (панели - виджеты)
    /// Доки могут занимать строки, сбоку обычно есть FixBar
    /// Это не документ, но для интерфейса работы с коллекцией потомков унифицирован с документом
    /// Предельная емкость панели фиксирована в указанных в ней размерах.
    /// </summary>
    public interface IGridBar : IScreen, IHaveContextResources
    {
        /// <summary>
        /// The side of the host the panel is docked to.
        /// </summary>
        Dock Dock { get; }

        /// <summary>
        /// Ширина панели в ячейках панели
        /// </summary>
        int WidthInCells { get; set; }

        /// <summary>
        /// Ожидает пока прорисуется представление панели
        /// </summary>
        Task WaitViewLoadedAsync();
        /// <summary>
        /// Reports whether the view has already loaded, without waiting.
        /// </summary>
        bool IsViewLoaded { get; }

        /// <summary>
        /// Режим работы панели. В режиме дизайнера работает обычная мышь и можно переносить items-ы в разные места
        /// </summary>
        bool IsDesignMode { get; set; }


        /// <summary>
        /// Коллекция, она же элементы визуального списка.
        /// Рекомендуется избегать удаления элементов напрямую, т.е. unsafe операций
        /// </summary>
        IObservableCollection<IGridBarItem> Items { get; }

        /// <summary>
        /// Добавляет док в панель
        /// </summary>
        IGridBarItem AddItem(ICellDocument doc, int row, int col, bool uiMode = true);

        /// <summary>
        /// Добавляет док в внутреннюю коллекцию Items (без аккуратного размещения в представлении)
        /// </summary>
        IGridBarItem AddItemCore(ICellDocument doc, int row, int col);

        /// <summary>
        /// Удаляет док из панели (с диалогом подтверждения)
        /// </summary>
        void RemoveItemWithConfirm(IGridBarItem item);

        /// <summary>
        /// Удаляет док из панели
        /// </summary>
        void RemoveItem(IGridBarItem item, bool uiMode = true);

        /// <summary>
        /// Удаляет все доки
        /// </summary>
        void RemoveItems(bool uiMode = true);

        /// <summary>
        /// Переносит док с одного места на другое
        /// </summary>
        void MoveItem(IGridBarItem item, int row, int col);

        /// <summary>
        /// Применяет установленную ширину (показывает ее визуально).
        /// </summary>
        void ApplyDimensions(int widthInCells);

        /// <summary>
        /// Проверяет, сколько доков будет удалено при новой ширине (без удаления).
        /// </summary>
        void TestApplyDimensions(int widthInCells, out int itemCountWillBeRemoved);

        /// <summary>
        /// Activates the content without waiting for normal activation.
        /// </summary>
        void ForceActivateContent();

        /// <summary>
        /// Закрывает панель и все доки в ней
        /// </summary>
        void Close();

        /// <summary>
        /// Обновляет содержимое панели по образцу другой панели
        /// </summary>
        void ApplyNewContent(IGridBar templateBar);

        /// <summary>
        /// Свободно ли место по заданным координатам, для dnd-а
        /// </summary>
        bool IsAvailableSpace(int row, int col, int rowSpan, int colSpan);

        /// <summary>
        /// Like IsAvailableSpace, but the cells held by movingItem count as free, so an item can be
        /// placed over its own old position.
        /// </summary>
        bool IsAvailableSpaceEx(int row, int col, int rowSpan, int colSpan, IGridBarItem movingItem);

        /// <summary>
        /// Возвращает ячейку (строку и столбец), в которую попадает точка
        /// </summary>
        (int row, int col) HitTest(Point point);

        /// <summary>
        /// Переключает выравнивание элемента (IsFarAlign)
        /// </summary>
        void ToggleAlign(IGridBarItem barItem, bool isSmartMethod);

        /// <summary>
        /// Удаляет все элементы
        /// </summary>
        void Clear();

        /// <summary>
        /// Clears the far-aligned items, starting from fromBarItem.
        /// </summary>
        void ClearFar(IGridBarItem fromBarItem);
    }
}
