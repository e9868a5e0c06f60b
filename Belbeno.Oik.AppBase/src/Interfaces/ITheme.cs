/*
 * Named theme that lists its resource URIs, split between the application and the main window.
 */
using System;
using System.Collections.Generic;

namespace AppBaseNs.Interfaces
{
    public interface ITheme
    {
        string Name { get; }

        IEnumerable<Uri> ApplicationResources { get; }

        IEnumerable<Uri> MainWindowResources { get; }
    }
}
