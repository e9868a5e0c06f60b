/*
 * Exported through MEF as the module's entry point, it registers itself as ITechModelApi for the
 * container and publishes itself in a static Instance that each XsdeParser reads. Updates either
 * take XSDE text directly or fetch it by document id, then parse and save through a new
 * XsdeParser. The test methods only parse and never write. DbService is created once the container
 * has satisfied imports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using static AppBaseNs.Feature;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Tob.Data;
using Belbeno.Oik.Modules.Tob.Interfaces;
using Belbeno.Oik.Modules.Tob.Xsde;

namespace Belbeno.Oik.Modules.Tob;

[Export(typeof(IInitialModule))]
[Export(typeof(IModule))]
public class InitialModule : InitialModuleBase, IModule, ITechModelApi
{
    [ImportingConstructor]
    public InitialModule()
    {
        // Set in the constructor because XsdeParser takes the module from Instance rather than as
        // an argument; a second construction would replace the stored reference.
        Instance = this;
    }

    internal static InitialModule Instance { get; private set; } = null!;

    internal DbService DbService { get; private set; } = null!;

    /// <summary>
    /// Временно для отладки
    /// </summary>
    internal bool UseSqlBulk { get; private set; } = true;

    protected override void OnImportsSatisfied()
    {
        base.OnImportsSatisfied();

        DbService = new DbService(this);
    }

    public override IEnumerable<(Type TypeWithoutNs, object Instance)> GetInstancesForIoc()
    {
        yield return (typeof(ITechModelApi), this);
    }

    public override void Initialize()
    {
    }

    public async Task DbUpdateTobAsync(int schemeId, string xsdeContent, WatchContext? watchContext = null)
    {
        // Runs the whole synchronous parse-and-save on a thread-pool thread; exceptions from it
        // surface when the returned task is awaited.
        await Task.Run(() => DbUpdateTob(schemeId, xsdeContent, watchContext));
    }

    public void DbUpdateTob(int schemeId, string xsdeContent, WatchContext? watchContext = null)
    {
        watchContext?.EnsureStart();

        var xsdeParser = new XsdeParser(watchContext);
        xsdeParser.DbUpdateTob(schemeId, xsdeContent);
    }

    public void DbUpdateTob(Guid documentId, int schemeId, WatchContext? watchContext = null)
    {
        watchContext?.EnsureStart();

        var xsdeContent = GetXsde(documentId, watchContext);
        DbUpdateTob(schemeId, xsdeContent, watchContext);
    }

    public void ParseXsdeTest(Guid documentId, WatchContext watchContext)
    {
        // When DevOnly is enabled, each call flips between bulk COPY and per-row INSERT; this
        // method only parses, so the change affects the next DbUpdateTob save.
        if (DevOnly.IsEnabled)
            UseSqlBulk = !UseSqlBulk;

        watchContext?.EnsureStart();

        var xsdeContent = GetXsde(documentId, watchContext);
        ParseXsdeTest(xsdeContent, watchContext);
    }

    public void ParseXsdeTest(string xsdeContent, WatchContext watchContext)
    {
        watchContext?.EnsureStart();

        var xsdeParser = new XsdeParser(watchContext);
        xsdeParser.Parse(xsdeContent);
    }

    private string GetXsde(Guid documentId, WatchContext? watchContext = null)
    {
        var getContentTask = Infr.DbService.GetSchemeXsde(documentId);
        // Blocks the calling thread until the content is fetched; a failure is rethrown by Wait
        // wrapped in an AggregateException.
        getContentTask.Wait();
        var xsdeContent = getContentTask.Result;

        watchContext?.AddMessage("Get Xsde");
        return xsdeContent;
    }
}
