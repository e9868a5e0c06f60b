using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Editors.TagCollectionEditor;

/// <summary>
/// Key of one RTU's tags of one type: the editor caches its source items by it.
/// </summary>
public readonly record struct ChRtuType(int Ch, int Rtu, TmType Type);
