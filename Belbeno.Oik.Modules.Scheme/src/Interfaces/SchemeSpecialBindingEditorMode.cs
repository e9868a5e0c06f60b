namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary> Режим работы редактора спецсервисов отображения </summary>
    public enum SchemeSpecialBindingEditorMode
    {
        /// <summary> Добавление новой привязки </summary>
        Add,

        /// <summary> Изменение существующей привязки </summary>
        Update,

        New = Add
    }
}
