/*
 * Treats two server tree items as equal when their Id and combined Text are equal, even when they
 * are different objects.
 */
using System.Collections.Generic;

using Belbeno.Oik.Tm.Interfaces;

using Telerik.Blazor.Components;
using Telerik.FontIcons;

namespace Belbeno.Oik.Webadmin.Components
{
    public class ServersComparer : IEqualityComparer<ServersTreeItem>
    {
        public bool Equals(ServersTreeItem? x, ServersTreeItem? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;
            // Text includes Title, Comment and CreationTime, so the same Id with a different
            // comment or time counts as a different item.
            return x.Id == y.Id
                && x.Text == y.Text;
        }

        public int GetHashCode(ServersTreeItem? obj)
        {
            if (obj is null) return 0;

            int hashId = obj.Id.GetHashCode();
            int hashText = obj.Text.GetHashCode();
            // The hash uses the same two fields as Equals, so equal items always hash alike.
            return hashId ^ hashText;
        }
    }
}
