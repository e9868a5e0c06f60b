namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Положение плаката относительно элемента. Center = 0: незаданное положение - по центру.
    /// </summary>
    public enum TmPlacardPosition
    {
        Center,
        TopLeft,
        Top,
        TopRight,
        Left,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }
}
