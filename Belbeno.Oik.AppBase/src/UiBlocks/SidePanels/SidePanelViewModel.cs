/*
 * View model for one side panel that is reused for each shown item. OnShow copies an item's
 * document, side, margin, caption and header or button flags into fields. It then closes the
 * shell's popup panel, works out the alignment and refreshes all bindings at once. OnHide clears
 * visibility and the document. The size toggle switches between docked and stretched alignment.
 */
using System.Windows;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.UiBlocks.SidePanels;

public class SidePanelViewModel : SyncScreen, ISidePanel
{
    private readonly static Thickness ZeroMargin = new(0, 0, 0, 0);

    /// <summary>
    /// OnShow picks one of these margins by item.MarginType. Both top variants push the panel down
    /// by 40.
    /// </summary>
    private readonly static Thickness Top1Margin = new(0, 40, 0, 0);
    private readonly static Thickness Top2Margin = new(0, 40, 0, 0);

    /// <summary>
    /// OnShow writes _visible and _document directly and skips their setters, so only its closing
    /// Refresh announces them.
    /// </summary>
    private bool _visible;
    private bool _isMaximized;

    private IDocumentBase _document;

    private Sides _side;
    private HorizontalAlignment _horizontalAlignment;
    private VerticalAlignment _verticalAlignment;
    private Thickness _margin;

    private string _caption;
    private bool _usesHeader;
    private bool _usesMaximizeButton;
    private bool _usesCloseButton;

    public ICommand SizeToggleCommand { get; }
    public ICommand CloseCommand { get; }

    public SidePanelManager Manager { get; }

    public IDocumentBase Document
    {
        get => _document;
        private set => this.SetPropertyValue(ref _document, value);
    }

    public bool Visible
    {
        get => _visible;
        private set => this.SetPropertyValue(ref _visible, value);
    }

    /// <summary>
    /// These getter-only properties raise no change notification of their own, so any code that
    /// changes the fields behind them must call Refresh afterwards.
    /// </summary>
    public HorizontalAlignment HorizontalAlignment => _horizontalAlignment;

    public VerticalAlignment VerticalAlignment => _verticalAlignment;

    public Thickness Margin => _margin;

    public string Caption => _caption;

    public bool UsesHeader => _usesHeader;

    public bool UsesCloseButton => _usesCloseButton;

    /// <summary>
    /// The close button is drawn inside the panel only when there is no header. For example, a
    /// close button with no header gives true, and one with a header gives false.
    /// </summary>
    public bool UsesCloseButtonInPlace => _usesCloseButton && !_usesHeader;

    public bool UsesMaximizeButton => _usesMaximizeButton;

    public SidePanelViewModel(SidePanelManager manager)
    {
        Manager = manager;

        // Closing goes through Manager.HidePanel instead of clearing state here.
        CloseCommand = new RelayCommand(o => Manager.HidePanel());
        SizeToggleCommand = new RelayCommand(o =>
        {
            // Flipping the flag alone changes nothing on screen. ProceedSettings recomputes the
            // alignment and Refresh publishes it.
            _isMaximized = !_isMaximized;

            ProceedSettings();
            Refresh();
        }); ;
    }

    internal void OnShow(SideItem item)
    {
        // A null item is ignored, and the panel keeps whatever it showed before.
        if (item == null)
        {
            return;
        }

        Manager.Shell.PopupManager.HidePanel();

        _document = item.Document;
        _side = item.Side;

        // The maximized state is reset on every show, so a toggle does not carry over to the next
        // item.
        _isMaximized = item.MaximizedOnShow;

        // Any margin type other than Top1 or Top2 gets no margin.
        _margin = item.MarginType switch
        {
            SideItemMarginType.Top1 => Top1Margin,
            SideItemMarginType.Top2 => Top2Margin,
            _ => ZeroMargin
        };

        _caption = item.Caption;

        _usesHeader = item.UsesHeader;
        _usesMaximizeButton = item.UsesMaximizeButton;
        _usesCloseButton = item.UsesCloseButton;

        ProceedSettings();

        _visible = true;
        Refresh();
    }

    internal void OnHide()
    {
        // Only visibility and the document are cleared. Caption, flags and alignment keep the last
        // item's values until the next OnShow.
        Visible = false;
        Document = null;
    }

    private void ProceedSettings()
    {
        // Maximizing overrides the side and stretches the panel in both directions.
        if (_isMaximized)
        {
            _horizontalAlignment = HorizontalAlignment.Stretch;
            _verticalAlignment = VerticalAlignment.Stretch;
            return;
        }

        switch (_side)
        {
            case Sides.Left:
                _horizontalAlignment = HorizontalAlignment.Left;
                _verticalAlignment = VerticalAlignment.Stretch;
                break;

            case Sides.Right:
                _horizontalAlignment = HorizontalAlignment.Right;
                _verticalAlignment = VerticalAlignment.Stretch;
                break;

            // Any side other than Left or Right spans the full width and sits at the top.
            default:
                _horizontalAlignment = HorizontalAlignment.Stretch;
                _verticalAlignment = VerticalAlignment.Top;
                break;
        }
    }
}
