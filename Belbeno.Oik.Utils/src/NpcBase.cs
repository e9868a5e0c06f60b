using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Caliburn.Micro;

namespace Belbeno.Oik.Utils;

using System.ComponentModel;

/// <summary>
/// Базовый класс для реализации <see cref="INotifyPropertyChanged"/>.
/// </summary>
public class NpcBase : INotifyPropertyChanged
{
    public NpcBase()
    {
        // Notifications are on by default; set IsNotifying to false to suppress them.
        IsNotifying = true;
    }

    /// <summary>
    /// Режим отправки уведомления об изменении свойства.
    /// true - отправляет события, иначе не отправляет.
    /// </summary>
    [Browsable(false)]
    public bool IsNotifying { get; set; }

    /// <summary>
    /// <seealso cref="INotifyPropertyChanged.PropertyChanged"/>.
    /// </summary>
    public virtual event PropertyChangedEventHandler? PropertyChanged;



    /// <summary>
    /// Оповещает об изменении всех свойств данного объекта.
    /// </summary>
    public virtual void Refresh()
    {
        // An empty property name tells WPF bindings that every property changed.
        NotifyOfPropertyChange(String.Empty);
    }

    /// <summary>
    /// Отправляет уведомление об изменении указанного свойства.
    /// </summary>
    /// <typeparam name="TProperty">Тип возвращаемого делегатом значения.</typeparam>
    /// <param name="property">Свойство.</param>
    public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
    {
        NotifyOfPropertyChange(property.GetMemberInfo().Name);
    }

    /// <summary>
    /// Отправляет уведомление об изменении указанного свойства.
    /// </summary>
    /// <param name="propertyName">Свойство.</param>
    public virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
    {
        // Checking for subscribers first avoids a UI-thread dispatch when nobody listens.
        if (!IsNotifying || PropertyChanged == null)
        {
            return;
        }

        // Raised through OnUIThread so subscribers get it on the UI thread; derived classes can
        // override the dispatch.
        OnUIThread(() => OnPropertyChanged(new PropertyChangedEventArgs(propertyName)));
    }

    /// <summary>
    /// Вызывает событие <see cref="PropertyChanged"/>.
    /// </summary>
    /// <param name="e">Описание события.</param>
    protected void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        // Null-conditional because derived classes can call this without the subscriber check in
        // NotifyOfPropertyChange.
        PropertyChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Обертывает переданное действие в вызов UI потока графического интерфейса.
    /// </summary>
    /// <param name="action">Действие для обертывания.</param>
    protected virtual void OnUIThread(Action action)
    {
        UiUtil.ExecuteOnUIThread(action);
    }

    /// <summary>
    /// Устанавливает значение в заданное поле и генерирует <see cref="PropertyChanged"/> если значения не одинаковые.
    /// </summary>
    /// <typeparam name="TValue">Тип свойства.</typeparam>
    /// <param name="field">Поле, ассоциированное со свойством.</param>
    /// <param name="value">Значение для установки.</param>
    /// <param name="propertyName">Имя свойства.</param>
    protected void SetPropertyValue<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
    {
        // object.Equals boxes value types, and reference types compare by their Equals override.
        // An equal value raises nothing.
        if (Equals(field, value))
        {
            return;
        }

        field = value;
        NotifyOfPropertyChange(propertyName);
    }
}
