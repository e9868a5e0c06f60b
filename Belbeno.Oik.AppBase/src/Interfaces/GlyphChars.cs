/*
 * Icon glyph characters, all in the Unicode private use range, plus conversions between a glyph
 * and its hexadecimal text in two forms: an XML character reference such as "&#xe11e;" and bare
 * digits such as "e11e". The parsers return '\0' for null, empty or unparsable text, so a '\0'
 * result cannot be told apart from a parsed "0".
 */
using System;
using System.Globalization;

namespace AppBaseNs.Interfaces
{
    public static class GlyphChars
    {
        /// <summary>
        /// Each constant has four hex digits, so ToText8 gives exactly eight characters and
        /// Text8ToChar reads it back.
        /// </summary>
        public const char GlyphPlus = '\ue11e';
        public const char GlyphClose = '\ue11b';
        public const char GlyphClock = '\ue107';
        public const char GlyphUser = '\ue801';
        public const char GlyphDragAndDrop = '\ue021';
        public const char GlyphImage = '\ue501';
        public const char GlyphPastePlainText = '\ue665';
        public const char GlyphLayoutSideBySide = '\ue02b';
        public const char GlyphGridLayout = '\ue024';
        public const char GlyphFile = '\ue906';
        public const char GlyphFolder = '\ue900';
        public const char GlyphListNumbered = '\ue613';
        public const char GlyphMoreVertical = '\ue031';
        public const char GlyphFieldsMore = '\ue904';
        public const char GlyphGears = '\ue13b';
        public const char GlyphWarning = '\ue403';
        public const char GlyphLogin = '\ue130';
        public const char GlyphLogout = '\ue131';
        public const char GlyphHyperlinkOpenSmall = '\ue135';
        public const char GlyphCalendar = '\ue108';
        public const char GlyphFlipHorizontal = '\ue508';
        public const char GlyphFlipVertical = '\ue509';
        public const char GlyphAnchor = '\ue675';
        public const char GlyphComment = '\ue655';
        public const char GlyphMinimize = '\ue139';
        public const char GlyphVideoExternal = '\ue65a';
        public const char GlyphToggleFullScreenMode = '\ue690';
        public const char GlyphGlobeOutline = '\ue700';
        public const char GlyphZoomActualFit = '\ue503';
        public const char GlyphZoomBestFit = '\ue504';
        public const char GlyphZoom = '\ue13e';
        public const char GlyphMarkerPin = '\ue702';
        public const char GlyphMarkerPinTarget = '\ue703';
        public const char GlyphCheckBox  = '\ue304';
        public const char GlyphCheckBoxChecked = '\ue305';
        public const char GlyphVolumeUp = '\ue206';
        public const char GlyphCircle = '\ue308';
        public const char GlyphSharpen = '\ue517';
        public const char GlyphAlignLeftElement = '\ue51e';
        public const char GlyphAlignRightElement = '\ue520';
        public const char GlyphBorderNo = '\ue637';
        public const char GlyphLayout2By2 = '\ue02a';
        public const char GlyphRotateRight = '\ue50b';
        public const char GlyphFormulaFx = '\ue691';
        public const char GlyphLock = '\ue113';
        public const char GlyphData = '\ue924';
        public const char GlyphListUnordered = '\ue614';
        public const char GlyphStarOutline = '\ue302';
        public const char GlyphImport = '\ue6a7';
        public const char GlyphQuestion = '\ue402';

        public static string ToText8(char glyph)
        {
            // Lowercase hex without padding: GlyphPlus becomes "&#xe11e;", while a char below
            // 0x1000 gives fewer than four digits and a shorter string.
            return $"&#x{(int)glyph:x};";
        }
        public static string ToText4(char glyph)
        {
            // Same digits without the reference markers, e.g. "e11e" for GlyphPlus; Text4ToChar
            // reverses it.
            return $"{(int)glyph:x}";
        }
        public static char Text8ToChar(string glyphCodeText)
        {
            if (string.IsNullOrEmpty(glyphCodeText))
                return default;

            // Only an exact length of 8 is taken as "&#xhhhh;", with the digits at positions 3 to
            // 6. Any other length is parsed whole, so "&#x21;" fails and yields '\0'.
            if (glyphCodeText.Length == 8)
                glyphCodeText = glyphCodeText.Substring(3, 4);
            // Example: "&#xe11e;" is cut to "e11e" and parsed as 0xE11E; a bare "e11e" is four
            // characters and parsed as it is.
            try
            {
                // Any parse failure is caught below and turned into '\0' rather than thrown.
                return (char)int.Parse(glyphCodeText, NumberStyles.HexNumber);
            }
            catch (Exception)
            {
                return default;
            }
        }
        public static char Text4ToChar(string glyphCodeText)
        {
            if (string.IsNullOrEmpty(glyphCodeText))
                return default;

            try
            {
                // Digits are parsed as given, with no markers stripped, so passing "&#xe11e;" here
                // fails and yields '\0'.
                return (char)int.Parse(glyphCodeText, NumberStyles.HexNumber);
            }
            catch (Exception)
            {
                return default;
            }
        }
    }

}
