/*
 * Declares update operations keyed by scheme id, taking either XSDE text asynchronously or a
 * document Guid synchronously; WatchContext is optional except in ParseXsdeTest.
 */
using System;
using System.Threading.Tasks;

namespace AppBaseNs.Interfaces;

public interface ITechModelApi
{
    Task DbUpdateTobAsync(int schemeId, string xsdeContent, WatchContext? watchContext = null);

    void DbUpdateTob(Guid documentId, int schemeId, WatchContext? watchContext = null);

    void ParseXsdeTest(Guid documentId, WatchContext watchContext);
}
