/*
 * Chooses a tab template. Workspace holders flagged as the special tab get AddTemplate, other
 * holders get RegularTemplate, and any other item falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiBlocks.Shell
{
    public class TabTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AddTemplate { get; set; }
        public DataTemplate RegularTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var workspaceHolder = item as IWorkspaceHolder;
            if (workspaceHolder != null)
            {
                return workspaceHolder.IsSpecialTab ? AddTemplate : RegularTemplate;
            }
            return base.SelectTemplate(item, container);
        }
    }
}
