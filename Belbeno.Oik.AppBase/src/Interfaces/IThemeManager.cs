/*
 * Holds the list of themes and the current theme; SetCurrentTheme picks one by name and returns a
 * bool, and CurrentThemeChanged lets listeners follow the current theme.
 */
using System;
using System.Collections.Generic;


namespace AppBaseNs.Interfaces
{
    public interface IThemeManager
    {
        event EventHandler CurrentThemeChanged;

        List<ITheme> Themes { get; }

        ITheme CurrentTheme { get; }

        bool SetCurrentTheme(string name);
    }
}
