/*
 * A point atom drawn as a single character, with a default font size of 32 and scaling by element
 * transform. Loading reads the Char attribute here and passes every other attribute to
 * MapPointAtom's parser.
 */
using AppBaseNs.Resources;
using System;
using Telerik.Windows.Controls.Map;
using System.Linq.Expressions;
using System.Xml.Linq;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using Belbeno.Oik.Utils;
using JetBrains.Annotations;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    /// <summary>
    /// Маркер карты. Задуман рисованным символом, но вполне может являться текстовым символом.
    /// </summary>
    [PublicAPI]
    public class MapMarkerAtom : MapPointAtom
    {
        private char _char;


        /// <summary>
        /// Тип данного атома карты.
        /// </summary>
        public override MapAtomType AtomType => MapAtomType.PointMarker;

        /// <summary>
        /// Используемый символ.
        /// </summary>
        public char Char
        {
            get => _char;
            set
            {
                if (_char == value)
                    return;
                _char = value;
                NotifyOfPropertyChange(nameof(Char));
            }
        }

        /// <summary>
        /// Используемый размер шрифта по умолчанию.
        /// </summary>
        public override double DefaultFontSize => 32.0;


        /// <summary>
        /// The base constructor runs first and reads the virtual DefaultFontSize, which resolves to
        /// this class's 32.0, so a new marker starts at FontSize 32. ScaleMethod then replaces the
        /// base default of None. Setting Char to (char)0 matches the field's default, so the setter
        /// returns early without notifying.
        /// </summary>
        public MapMarkerAtom([NotNull] MapPointEntity owner)
            : base(owner)
        {
            ScaleMethod = ScaleMethod.ElementTransform;
            Char = (char) 0;
        }


        protected override bool LoadRootAttribute(LoadingContext context, XAttribute attr)
        {
            switch (attr.Name.LocalName)
            {
                case nameof(Char):
                    // Only the first character is kept, so "AB" gives 'A'. An empty value leaves
                    // Char unchanged, but the attribute still counts as handled.
                    if (attr.Value.Length > 0)
                        Char = attr.Value[0];
                    return true;
            }

            return base.LoadRootAttribute(context, attr);
        }
    }
}
