/*
 * A display entry shown either as a font glyph or as an icon from a Uri, with a subclass that
 * compares by an int Id.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class PresentationItem
    {
        public PresentationItem()
        {
            // The glyph size is 16 until a caller sets it.
            GlyphFontSize = 16;
        }

        public string DisplayName { get; set; }

        public char Glyph { get; set; }

        public double GlyphFontSize { get; set; }

        public Uri IconUri { get; set; }

        public bool IsGlyph => Glyph != default(char);

        /// <summary>
        /// A set glyph takes precedence: an item with both a glyph and an IconUri counts only as a
        /// glyph.
        /// </summary>
        public bool IsIcon => !IsGlyph && IconUri != null;

        public override string ToString()
        {
            return DisplayName ?? base.ToString();
        }
    }

    public class PresentationItemWithId : PresentationItem
    {
        public PresentationItemWithId(int id)
        {
            this.Id = id;
        }

        public int Id { get; }

        /// <summary>
        /// Hash and equality use only Id, so items with the same Id but different names are equal.
        /// Null, or an object of another type, compares unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PresentationItemWithId);
        }

        public bool Equals(PresentationItemWithId other)
        {
            return Id == other?.Id;
        }
    }
}
