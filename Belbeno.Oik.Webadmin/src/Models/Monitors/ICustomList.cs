/*
 * A list contract that exposes only a read-only title.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Models.Monitors
{
    public interface ICustomList
    {
        string Title { get; }
    }
}
