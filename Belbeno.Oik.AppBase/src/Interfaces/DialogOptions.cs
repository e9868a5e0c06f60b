namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// How a dialog host shows a document: the header, the close button and what closes it. A
    /// value type: a changed copy must be handed back.
    /// </summary>
    public struct DialogOptions
    {
        public static DialogOptions Default => new DialogOptions(DialogHeaderType.NormalHeader);

        public DialogOptions(DialogHeaderType headerType, bool isSmallCloseButton = true)
        {
            HeaderType = headerType;
            IsSmallCloseButton = isSmallCloseButton;
            UsesCloseButton = true;
            CloseWhenEnter = false;
            CloseWhenEscape = true;
            CloseWhenClickOutside = false;
            CanFullSize = true;
            IsOverlayRightMargin = false;
        }

        public DialogHeaderType HeaderType { get; set; }
        public bool IsSmallCloseButton { get; set; }
        public bool UsesCloseButton { get; set; }
        public bool CloseWhenEnter { get; set; }
        public bool CloseWhenEscape { get; set; }
        public bool CloseWhenClickOutside { get; set; }
        public bool CanFullSize { get; set; }
        public bool IsOverlayRightMargin { get; set; }

        public bool IsOverlay => HeaderType == DialogHeaderType.NoHeaderAndOverlay || HeaderType == DialogHeaderType.ThinHeaderAndOverlay;

        /// <summary>Fits the options to what the host can do: an unset header is the normal one, an overlay is never full size.</summary>
        public void Coerce()
        {
            if (HeaderType == DialogHeaderType.Undefined) HeaderType = DialogHeaderType.NormalHeader;
            if (IsOverlay) CanFullSize = false;
        }
    }
}
