using System;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// Names the editor's interface type for an editable model class: CreateEditor resolves it from IoC.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class EditorInterfaceTypeAttribute : Attribute
    {
        public EditorInterfaceTypeAttribute(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }

        public Type InterfaceType { get; }
    }
}
