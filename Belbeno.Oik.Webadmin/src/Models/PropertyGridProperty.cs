using Belbeno.Oik.Webadmin.Resources.Models;
using System.Globalization;

namespace Belbeno.Oik.Webadmin.Models
{
    /// <summary>
    /// Общее поведение для свойств объекта
    /// </summary>
    /// <typeparam name="T">Тип свойства</typeparam>
    public abstract class PropertyGridProperty<T> : IPropertyGridProperty
    {
        private T _innerValue;

        /// <summary>
        /// Значение свойства
        /// </summary>
        protected T InnerValue
        {
            get => _innerValue;
            set 
            { 
                _innerValue = value;
                // Any assignment marks the property dirty, even one that keeps the same value;
                // only SetClean clears the flag.
                IsDirty = true;
            }
        }

        /// <inheritdoc/>
        public string Name { get; private set; } = String.Empty;

        /// <inheritdoc/>
        public bool IsDirty { get; private set; }

        /// <inheritdoc/>
        public string DisplayName { get; private set; } = String.Empty;

        /// <inheritdoc/>
        public bool Enabled { get; } = true;

        /// <inheritdoc/>
        public bool Visible { get; } = true;

        /// <inheritdoc/>
        public string Group { get; private set; } = String.Empty;

        /// <inheritdoc/>
        public int Order {  get; private set; }

        /// <inheritdoc/>
        public object? Value => InnerValue;

        /// <inheritdoc/>
        protected PropertyGridProperty()
        {
        }

        /// <summary>
        /// Инициализация свойства
        /// </summary>
        /// <param name="value">Начальное значение</param>
        /// <param name="name">Название свойства</param>
        /// <param name="modelName">Название модели</param>
        /// <param name="groupName">Название группы модели</param>
        /// <param name="order">Сортировочный индекс</param>
        protected void Initialize(T value, string name, string modelName, string groupName, int order)
        {
            // Writes the backing field directly so the starting value does not mark the property
            // dirty.
            _innerValue = value;
            Name = name;
            DisplayName = GetDisplayName(name, modelName);
            // An empty group name looks up the key "Group_Common", shared by all models. Any other
            // group uses a model-specific key: model "Tag" with group "Load" gives
            // "Tag_Group_Load".
            Group = (groupName == String.Empty) ? GetDisplayName("Common", "Group") : GetDisplayName("Group_" + groupName, modelName);
            Order = order;
        }

        /// <summary>
        /// Получить отображаемое имя свойства модели
        /// </summary>
        /// <param name="propName">Имя свойства</param>
        /// <param name="modelName">Имя модели</param>
        protected static string GetDisplayName(string propName, string modelName)
        {
            // If Culture is null, ResourceManager falls back to the current UI culture.
            CultureInfo culture = PropetyGridProperties_L.Culture;
            string key = $"{modelName}_{propName}";
            // The key is "{modelName}_{propName}". A missing resource falls back to the bare
            // property name, so an unlocalized common group shows as "Common".
            return PropetyGridProperties_L.ResourceManager.GetString(key, culture) ?? propName;
        }

        /// <inheritdoc/>
        public void SetClean()
        {
            IsDirty = false;
        }
    }
}
