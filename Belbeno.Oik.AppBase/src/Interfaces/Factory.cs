/*
 * Concrete document attributes, one per hosting style. They inherit FactoryId, DocumentType and
 * the class-only usage from DocumentAttribute, because AttributeUsage is inherited by derived
 * attribute classes. Singleton derives from Regular, Split from Singleton, and Popup and Side from
 * Regular, so a check for a base type also accepts these subclasses. Defaults live in property
 * initializers and constructor parameters. The parameterless constructors skip the parameter
 * defaults, so their enum properties start at zero.
 */
using System;
using System.ComponentModel.Composition;

namespace AppBaseNs.Interfaces
{
    public class WidgetAttribute : DocumentAttribute
    {
        /// <summary>
        /// Defaults to true, so widgets are listed unless they opt out.
        /// </summary>
        public bool IsShowInLists { get; set; } = true;
        public uint GroupId { get; set; }
        public int OrderIx { get; set; }
        public char Glyph { get; set; }

        public WidgetAttribute() { }

        public WidgetAttribute(object factoryId, Type documentType = null)
            : base(factoryId, documentType) { }
    }

    public class RegularDocumentAttribute : DocumentAttribute
    {
        public bool IsEmptyClass{ get; set; }

        public RegularDocumentAttribute() { }

        public RegularDocumentAttribute(object factoryId, Type documentType = null)
            : base(factoryId, documentType) { }
    }

    public class SingletonDocumentAttribute : RegularDocumentAttribute
    {
        /// <summary>
        /// Defaults to Overlays for every singleton, including split documents.
        /// </summary>
        public WorkspaceHolderLockSeverity LockSeverity { get; set; } = WorkspaceHolderLockSeverity.Overlays;

        public SingletonDocumentAttribute() { }

        public SingletonDocumentAttribute(object factoryId, Type documentType = null)
            : base(factoryId, documentType) { }
    }

    public class SplitDocumentAttribute : SingletonDocumentAttribute
    {
        public Sides Side { get; set; } = Sides.Left;
        /// <summary>
        /// Defaults to 300 unless the attribute sets another value.
        /// </summary>
        public double BandWidth { get; set; } = 300;

        public SplitDocumentAttribute() { }

        public SplitDocumentAttribute(object factoryId, Type documentType = null)
            : base(factoryId, documentType) { }
    }

    public class PopupDocumentAttribute : RegularDocumentAttribute
    {
        public SideItemFlags SideItemFlags { get; set; }
        public bool DisposeOnHide { get; set; }

        public PopupDocumentAttribute() { }

        /// <summary>
        /// The flags parameter is copied into SideItemFlags; the parameterless form leaves it at
        /// the enum's zero value.
        /// </summary>
        public PopupDocumentAttribute(object factoryId, Type documentType = null, SideItemFlags flags = SideItemFlags.None)
            : base(factoryId, documentType)
        {
            SideItemFlags = flags;
        }
    }

    public class SideDocumentAttribute : RegularDocumentAttribute
    {
        public SideItemFlags SideItemFlags { get; set; }
        public Sides Sides { get; set; }
        public bool StaysOpen { get; set; }
        public bool DisposeOnHide { get; set; }

        public SideDocumentAttribute() { }

        /// <summary>
        /// Right applies only through this constructor. With the parameterless one, Sides keeps the
        /// enum's zero value.
        /// </summary>
        public SideDocumentAttribute(object factoryId, Type documentType = null, 
            Sides sides = Sides.Right, 
            SideItemFlags flags = SideItemFlags.None)
            : base(factoryId, documentType)
        {
            SideItemFlags = flags;
            Sides = sides;
        }
    }

    /// <summary>
    /// Applied to fields rather than classes; unlike the document attributes above, it does not
    /// derive from DocumentAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class WpfResourceAttribute : Attribute
    {
        public Type ResourceType { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public Type TargetType { get; set; }
        
        public WpfResourceAttribute() { }
        
        public WpfResourceAttribute(Type resourceType, string displayName)
        {
            ResourceType = resourceType;
            DisplayName = displayName;
        }
    }
}
