using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Editors.TagCollectionEditor;

/// <summary>
/// A tag's type with its full address (channel, RTU, point).
/// </summary>
public readonly record struct TypeChRtuPoint(TmType Type, int Ch, int Rtu, int Point);
