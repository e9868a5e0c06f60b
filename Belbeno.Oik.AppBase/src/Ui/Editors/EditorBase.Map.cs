using AppBaseNs.UiServices;

namespace AppBaseNs.Ui.Editors;

/// <summary>
/// The inner screens registered by an editor take part in its dialog: shown before, closed after,
/// and asked on OK (their OnOkBegin first, then any error keeps the dialog open).
/// </summary>
public abstract partial class EditorBase
{
    private List<InnerScreen> ChildScreens { get; } = [];

    private void AddChildScreen(Caliburn.Micro.Screen screen)
    {
        if (screen is InnerScreen innerScreen) ChildScreens.Add(innerScreen);
    }

    private void ChildScreensShowBefore() => ChildScreens.ForEach(screen => screen.OnShowBefore());

    private void ChildScreensShowAfter(bool dialogResult) => ChildScreens.ForEach(screen => screen.OnShowAfter(dialogResult));

    private bool ChildScreensOk()
    {
        ChildScreens.ForEach(screen => screen.OnOkBegin());
        return !ChildScreens.Any(screen => screen.HasErrors());
    }
}
