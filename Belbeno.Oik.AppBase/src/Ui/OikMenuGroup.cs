/*
 * Groups schemes under a display name that is shown with either a font glyph or an icon.
 */
using System;
using System.Collections.Generic;

namespace AppBaseNs.Ui {
	public class OikSchemeGroup {
		public string DisplayName { get; set; }
		public char Glyph { get; set; }
		public double GlyphFontSize { get; set; }
		public Uri IconUri { get; set; }
		public List<OikScheme> SchemeCollection { get; } = new List<OikScheme>();
		/// <summary>
		/// The glyph wins: IsIcon is true only when Glyph is the default '\0' character and IconUri
		/// is set.
		/// </summary>
		public bool IsGlyph => Glyph != default(char);
		public bool IsIcon => !IsGlyph && IconUri != null;

		public OikSchemeGroup() {
			GlyphFontSize = 16;
		}
	}

	public class OikScheme {
		public string DisplayName { get; set; }
		public Interfaces.VarKey DocId { get; set; }
	}
}
