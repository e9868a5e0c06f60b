/*
 * Attributes that tell the UI layer how to show a class or property. They cover the view type per
 * optional context, the text for boolean values, and plain presentation flags.
 */
using System;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Several can be applied to one class, for example one per context string; IdentityTest picks
    /// the matching one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ViewTypeAttribute : Attribute
    {
        public Type ViewType { get; }
        public string Context { get; }

        public ViewTypeAttribute() { }

        public ViewTypeAttribute(Type viewType)
        {
            ViewType = viewType;
        }

        public ViewTypeAttribute(Type viewType, string context)
        {
            ViewType = viewType;
            Context = context;
        }

        public bool IdentityTest(object context)
        {
            // A context-free attribute matches only a null context. Otherwise a string compare is
            // used, and any non-string context fails because the as-cast yields null.
            if (Context == null) return context == null;

            return Context.Equals(context as string);
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class BoolPresentationAttribute : Attribute
    {
        public BoolPresentation BoolPresentation { get; set; }

        public BoolPresentationAttribute(BoolPresentation boolPresentation)
        {
            BoolPresentation = boolPresentation;
        }

        /// <summary>
        /// Each shorthand constructor builds a BoolPresentation and chains to the main constructor.
        /// </summary>
        public BoolPresentationAttribute() 
            : this(BoolPresentation.Default) 
        { }

        public BoolPresentationAttribute(string text) 
            : this(new BoolPresentation(text))
        { }

        public BoolPresentationAttribute(string trueText, string falseText, string nullText) 
            : this(new BoolPresentation(trueText, falseText, nullText))
        { }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class PresentationAttribute : Attribute
    {
        public bool DevOnly { get; set; }
        public bool IsJohn { get; set; }
        public bool IsInitialFocus { get; set; }
    }
}
