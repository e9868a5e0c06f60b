/*
 * Declares the module's public operations: rebuilding a scheme's stored records from XSDE given as
 * text or fetched by document id, and parse-only checks taking either input.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Tob.Interfaces;

public interface IModule
{
    void DbUpdateTob(Guid documentId, int schemeId, WatchContext? watchContext = null);
    void DbUpdateTob(int schemeId, string xsdeContent, WatchContext? watchContext = null);
    void ParseXsdeTest(Guid documentId, WatchContext watchContext);
    void ParseXsdeTest(string xsdeContent, WatchContext watchContext);
}
