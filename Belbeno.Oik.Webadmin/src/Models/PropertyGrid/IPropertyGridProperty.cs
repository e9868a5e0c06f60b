/*
 * Describes one property-grid row: its name, labels, group, order, visibility and value, with a
 * dirty flag that SetClean clears. ComponentType and ComponentParameters carry a type and a
 * string-keyed argument map, and SetCallback registers a synchronous or asynchronous callback. The
 * selector variant adds options and is initialized from an ISelectorProperty.
 */
namespace Belbeno.Oik.Webadmin.Models.PropertyGrid
{
    public interface IPropertyGridProperty
    {
        string Name { get; }
        bool IsDirty { get; }
        bool Enabled { get; }
        bool Visible { get; }
        string DisplayName { get; }
        string Group { get; }
        int Order { get; }
        bool HasMenu { get; }
        object? Value { get; }
        void SetClean();
        public Type ComponentType { get; }
        public Dictionary<string, object?> ComponentParameters { get; }
        public void SetCallback(Action callback);
        public void SetCallback(Func<Task> callback);        
    }

    public interface IPropertyGridPropertyWithSelector : IPropertyGridProperty
    {
        System.Collections.IEnumerable GenericOptions { get; }
        void Initialize(ISelectorProperty value, PropertyGridPropertyOptions options);
    }
}
