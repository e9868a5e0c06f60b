/*
 * Checks the web admin's rules in-process, with no server running. Each test builds its own inputs
 * by hand: a small configuration tree, backup file names, a master service tree, an event bus, a
 * temporary ini file, a controller with a stub URL helper and an update service. It then asserts
 * what the admin's own types return. Tree() builds a fresh tree on each call, so one test's
 * changes never reach another.
 */
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Controllers;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Services;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The rules the web admin's pages rest on: configuration trees, backup kinds, the master service tree's
/// properties, the event bus, ini files and the culture switch.
/// </summary>
public class WebadminRulesTests
{
    /// <summary>
    /// A root with two children, the second disabled and with empty properties, so the round trips
    /// below cover a disabled node and one with nothing to keep.
    /// </summary>
    private static List<CfTreeNode> Tree()
    {
        var root = new CfTreeNode("calc") { CfProperties = new() { ["Period"] = "5" } };
        // Each child gets root in its constructor, so the Parent links exist before flattening.
        root.Children = new List<CfTreeNode>
        {
            new("s1", root) { CfProperties = new() { ["File"] = "s1.clc" }, Children = new() },
            new("s2", root) { Disabled = true, CfProperties = new(), Children = new() },
        };
        return new List<CfTreeNode> { root };
    }

    [Fact]
    public void ConfigTree_FlattensToPathsAndBuildsBack()
    {
        // Flattening names each node by its full path after a leading separator, root first and
        // then its children in order: s1 under calc becomes "/calc/s1".
        var flat = Tree().ToFlatList('/')!;
        Assert.Equal(new[] { "/calc", "/calc/s1", "/calc/s2" }, flat.Select(n => n.Name));

        // Building back must restore the short names, the properties, the disabled flag and the
        // Parent link; Assert.Same checks that the link is the very root object, not an equal one.
        var tree = flat.FromFlatList('/')!;
        var root = Assert.Single(tree);
        Assert.Equal("5", root.CfProperties["Period"]);
        Assert.Equal(new[] { "s1", "s2" }, root.Children.Select(c => c.Name));
        Assert.True(root.Children[1].Disabled);
        Assert.Same(root, root.Children[0].Parent);
    }

    [Fact]
    public void ConfigTree_FileKeepsNamesPropertiesAndDisabledNodes()
    {
        // The tree goes through text and back, and an empty text parses to an empty list rather
        // than failing.
        var parsed = CfTreeSerializer.Parse(CfTreeSerializer.Print(Tree()));
        var root = Assert.Single(parsed);
        Assert.Equal("s1.clc", root.Children[0].CfProperties["File"]);
        Assert.True(root.Children[1].Disabled);
        Assert.Empty(CfTreeSerializer.Parse(""));
    }

    /// <summary>
    /// The kind comes from the file name alone: "other.pkf" matches none of the named patterns and
    /// still counts as a pkf, while "notes.txt" is Undefined.
    /// </summary>
    [Theory]
    [InlineData("vm_20261213_101500.cfim", BackupFileType.UndefinedCfim)]
    [InlineData("autobackup_20261213.cfim", BackupFileType.AutoBackup)]
    [InlineData("msec.vm.20261213_101500.pkf", BackupFileType.UserBase)]
    [InlineData("tms_TMS_20261213_101500.pkf", BackupFileType.TmBackup)]
    [InlineData("rbs_RBS_20261213_101500.pkf", BackupFileType.RbBackup)]
    [InlineData("cfg_20261213_retro.pkf", BackupFileType.ConfigurationWithRetro)]
    [InlineData("other.pkf", BackupFileType.UndefinedPkf)]
    [InlineData("notes.txt", BackupFileType.Undefined)]
    public void BackupFile_KindFollowsFromItsName(string name, BackupFileType type) =>
        Assert.Equal(type, new BackupFilePresentation(name).Type);

    [Fact]
    public void MasterServiceTree_PropertiesKeepTheirKindBothWays()
    {
        var root = new MSTreeNode("portcore") { Properties = new MSTreeNodeProperties() };
        root.Children.Add(new MSTreeNode("pcsrv", root) { Properties = new TmsNodeProperties { PipeName = "TMS", Type = 1, Port = 1010, PassiveMode = true } });
        root.Children.Add(new MSTreeNode("rbsrv", root) { Properties = new RbsNodeProperties { PipeName = "RBS", RedirectorPort = 5432 } });
        root.Children.Add(new MSTreeNode("tmcalc_pc", root) { Properties = new TmCalcNodeProperties { PipeName = "TMS", SRel = true } });
        root.Children.Add(new MSTreeNode("_ext_pc", root) { Properties = new ExternalTaskNodeProperties { TaskPath = "/opt/task" } });

        // The presentation gives each child a node type by its property class and a FullName of
        // parent path, node name and pipe name, as "portcore/pcsrv TMS".
        var presentation = root.ToPresentation();
        Assert.Equal(new[] { MsNodeType.Tm, MsNodeType.Rb, MsNodeType.TmCalc, MsNodeType.ExternalTask },
            presentation.Children!.Select(c => c.Type));
        Assert.Equal(ReserveType.Main, ((NewTmsNodePropertyPresentation)presentation.Children![0].Properties).Type);
        Assert.Equal("portcore/pcsrv TMS", presentation.Children[0].FullName);

        // Presentation to model to JSON and back: Assert.IsType checks that each node's concrete
        // property class survives, and the short ports 1010 and 5432 keep their values.
        var model = MsTreeSerializer.ToNode(MsTreeSerializer.ToJson(presentation.ToModel()), null);
        var tms = Assert.IsType<TmsNodeProperties>(model.Children[0].Properties);
        Assert.True(tms.PassiveMode);
        Assert.Equal((short)1010, tms.Port);
        Assert.Equal((short)5432, Assert.IsType<RbsNodeProperties>(model.Children[1].Properties).RedirectorPort);
        Assert.True(Assert.IsType<TmCalcNodeProperties>(model.Children[2].Properties).SRel);
        Assert.Equal("/opt/task", Assert.IsType<ExternalTaskNodeProperties>(model.Children[3].Properties).TaskPath);
    }

    [Fact]
    public async Task EventBus_DeliversToSubscribersOfTheTypeUntilTheyUnsubscribe()
    {
        IEventBus bus = new EventBus();
        var toasts = new List<string>();
        EventBusHandler<ToastEvent> handler = e => toasts.Add(e.Text);
        bus.Subscribe(handler);
        // The same handler is subscribed twice, yet "a" arrives once, so a duplicate subscription
        // adds no second delivery.
        bus.Subscribe(handler);
        bus.Publish(new ToastEvent("a", ToastEvent.ToastType.Message));
        // No ToastEvent handler receives this event, and after Unsubscribe "b" is not delivered
        // either.
        bus.Publish(new WindowResizedEvent());
        bus.Unsubscribe(handler);
        bus.Publish(new ToastEvent("b", ToastEvent.ToastType.Message));
        Assert.Equal(new[] { "a" }, toasts);

        var model = new ConfirmDialogModel("title", "ok");
        bus.Subscribe<ConfirmDialogModel>(async m =>
        {
            // Task.Yield makes the handler finish asynchronously, so ConfirmAsync returns true
            // only if it waits for the handler before reading IsConfirmed.
            await Task.Yield();
            m.IsConfirmed = true;
        });
        Assert.True(await new PopupService(bus).ConfirmAsync(model));
    }

    [Fact]
    public void IniFile_SectionsKeepTheirPairsInOrder()
    {
        var path = Path.Combine(Path.GetTempPath(), $"webadmin-{Guid.NewGuid():N}.ini");
        // The section is looked up below as "ch" against [CH], so section names match regardless
        // of case; the leading "; help" line is a comment.
        File.WriteAllText(path, "; help\n[__Nodes__]\nCH=Канал\nKP=КП\n[CH]\nusage=always\n");
        try
        {
            using var ini = new IniManager(path);
            Assert.Equal(new[] { "CH", "KP" }, ini.GetPrivateSection("__Nodes__").Select(p => p.Key));
            Assert.Equal("always", Assert.Single(ini.GetPrivateSection("ch")).Value);
            Assert.Empty(ini.GetPrivateSection("none"));
            // A missing file gives an empty section instead of throwing.
            Assert.Empty(new IniManager(path + ".missing").GetPrivateSection("__Nodes__"));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void CultureSwitch_SetsTheCookieAndGoesBackOnlyWithinTheSite()
    {
        // DefaultHttpContext supplies a response whose Set-Cookie header can be read, and
        // LocalUrlHelper decides which return addresses count as local.
        var controller = new CultureController
        {
            ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() },
            Url = new LocalUrlHelper(),
        };
        var result = Assert.IsType<LocalRedirectResult>(controller.Set("en-US", "/journals"));
        Assert.Equal("/journals", result.Url);
        // The cookie value is URL-encoded, so %7C and %3D are turned back into | and = before the
        // check.
        Assert.Contains("c=en-US|uic=en-US", controller.HttpContext.Response.Headers.SetCookie.ToString().Replace("%7C", "|").Replace("%3D", "="));

        // An absolute address on another host is not local, so the redirect falls back to "/".
        Assert.Equal("/", Assert.IsType<LocalRedirectResult>(controller.Set("ru-RU", "https://elsewhere.example/")).Url);
    }

    [Fact]
    public async Task EventBus_PublishAndWaitWaitsForAnAsyncHandlerOnTheUiContext()
    {
        IEventBus bus = new EventBus();
        var model = new ConfirmDialogModel("title", "ok");
        bus.SubscribeOnUiContext<ConfirmDialogModel>(async m =>
        {
            // PublishAndWait must await this 50 ms delay, or IsConfirmed would still be false
            // right after it returns.
            await Task.Delay(50);
            m.IsConfirmed = true;
        });
        await bus.PublishAndWait(model);
        Assert.True(model.IsConfirmed);
    }

    [Fact]
    public async Task UpdateService_GoesOnAfterAFailedUpdate()
    {
        var runs = 0;
        // The first update throws; the service must keep calling on its 20 ms period, and
        // Interlocked counts calls that may run on other threads.
        await using var updates = new UpdateService(TimeSpan.FromMilliseconds(20), () =>
            Interlocked.Increment(ref runs) == 1 ? throw new InvalidOperationException("the first update fails") : Task.CompletedTask);
        updates.Start();
        // Polls up to 100 times every 20 ms, about two seconds, until a third run; reaching three
        // proves the loop outlived the failure.
        for (var i = 0; i < 100 && Volatile.Read(ref runs) < 3; i++) await Task.Delay(20);
        await updates.StopAsync();
        Assert.True(runs >= 3);
    }

    private sealed class LocalUrlHelper : IUrlHelper
    {
        public ActionContext ActionContext => null!;
        public bool IsLocalUrl(string url) => url.StartsWith('/') && !url.StartsWith("//");
        /// <summary>
        /// Members the controller is not expected to call throw, so any use of them fails the test.
        /// </summary>
        public string Action(UrlActionContext actionContext) => throw new NotSupportedException();
        public string Content(string contentPath) => contentPath;
        public string Link(string routeName, object values) => throw new NotSupportedException();
        public string RouteUrl(UrlRouteContext routeContext) => throw new NotSupportedException();
    }
}
