/*
 * Document for a side panel, with its height and width and an OnShow hook that returns a bool.
 */
using System.Windows;
using AppBaseNs.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    public interface ISideDocument : IDocumentBase
    {
        double Height { get; }

        double Width { get; }

        bool OnShow();
    }
}
