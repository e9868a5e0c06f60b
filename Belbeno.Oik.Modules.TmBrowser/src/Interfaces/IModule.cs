namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

/// <summary>
/// The TmBrowser module itself, exported by its InitialModule.
/// </summary>
public interface IModule
{
}
