/*
 * Inner screen that holds the editable tag collection and an add command, and hands itself to
 * TagsView once the view loads so the view can reach it.
 */
using System.Windows.Input;
using AppBaseNs.UiServices;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal class TagsScreen : InnerScreen
    {
        public BindableCollection<EditableTag> Tags { get; set; }
        /// <summary>
        /// Returns the same collection instance as Tags.
        /// </summary>
        public BindableCollection<EditableTag> Tags2 => Tags;
        public ICommand AddCommand { get; set; }


        protected new TagsView View => base.View as TagsView;


        public TagsScreen()
        {
            OverrideViewType(typeof(TagsView));
        }
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            View?.OnModelLoaded(this);
        }
    }
}
