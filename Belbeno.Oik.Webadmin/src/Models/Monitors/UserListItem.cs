/*
 * Leaf tree node with an empty Id and a title given at construction that SetTitle can later
 * replace; it never has children.
 */
using System;
using System.Collections.Generic;

namespace Belbeno.Oik.Webadmin.Models.Monitors
{
    public class UserListItem : ITmsTreeItem
    {
        public UserListItem(string title)
        {
            Title = title;
        }

        public string Id => string.Empty;

        public string Title { get; private set; }

        public void SetTitle(string newTitle)
        {
            Title = newTitle;
        }

        /// <summary>
        /// An empty array, so adding a child through this collection throws NotSupportedException
        /// instead of growing it.
        /// </summary>
        public ICollection<ITmsTreeItem> Children => Array.Empty<Monitors.ITmsTreeItem>();

        public bool HasChildren => false;
    }
}
