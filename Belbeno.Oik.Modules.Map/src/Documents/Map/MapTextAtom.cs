using AppBaseNs.Resources;
using System;
using System.Xml.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;
using JetBrains.Annotations;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.DataServices;
using System.Windows.Media;
using System.Windows;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    /// <summary>
    /// Текстовый атом. Задуман для отображения любых надписей,
    /// а также может использоваться как базовый тип для других немаркерных
    /// типов.
    /// </summary>
    [PublicAPI]
    public class MapTextAtom : MapPointAtom
    {
        private FontFamily _fontFamily;
        private string _text;


        /// <summary>
        /// Тип данного атома карты.
        /// </summary>
        public override MapAtomType AtomType => MapAtomType.PointText;

        public FontFamily FontFamily
        {
            get => _fontFamily;
            set
            {
                if (Equals(_fontFamily, value))
                    return;
                _fontFamily = value;
                NotifyOfPropertyChange(nameof(FontFamily));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                    return;
                _text = value;
                NotifyOfPropertyChange(nameof(Text));
            }
        }

        /// <summary>
        /// Используемый по умолчанию размер шрифта.
        /// </summary>
        public override double DefaultFontSize => 16.0;


        public MapTextAtom([NotNull] MapPointEntity owner)
            : base(owner)
        {
            // Text is scaled through its font size, which ZoomLevelToFontSizeConverter computes
            // from the zoom level.
            ScaleMethod = ScaleMethod.FontSize;
            FontFamily = new FontFamily("Arial Unicode MS");
        }
        
        
        protected override bool LoadRootAttribute(LoadingContext context, XAttribute attr)
        {
            switch (attr.Name.LocalName)
            {
                case nameof(Text):
                    Text = attr.Value;
                    return true;
                case nameof(FontFamily):
                    // The attribute value is used whenever it is set. The typeface RadGlyph returns
                    // for "TelerikWebUI" is used only when the value is empty and that lookup
                    // succeeds.
                    var tf = RadGlyph.GetTypeface("TelerikWebUI");
                    FontFamily = tf != null && string.IsNullOrWhiteSpace(attr.Value) ? tf.FontFamily : new FontFamily(attr.Value);
                    return true;
            }

            return base.LoadRootAttribute(context, attr);
        }
    }
}
