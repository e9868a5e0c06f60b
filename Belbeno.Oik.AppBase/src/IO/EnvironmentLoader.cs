/*
 * Rebuilds the shell layout from an XML description: main window placement, bars, tab workspaces,
 * floating workspace windows and a split pane. An instance resolves the infrastructure from the
 * IoC container and clears the shell's current bars, windows and tabs. It then loads each section
 * in turn and hands every workspace or singleton element to one dispatcher, which either builds a
 * workspace or shows a singleton item. The static helpers either load one holder element as a tab
 * or only count a layout's sections without touching the shell. The element names match those
 * EnvironmentSerializer writes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Serilog.Events;

namespace AppBaseNs.IO
{
	public sealed class EnvironmentLoader : IDisposable
	{
		//==============
		public static async Task OpenTabAsync(string text, int tabIndex = -1, LoadOptions options = LoadOptions.None)
		{
			// The document root itself is passed as the holder, so it must be a workspace or
			// singleton element, as written by
			// EnvironmentSerializer.SerializeWorkspaceHolderToString. A root with any other name
			// loads nothing and raises no error, and tabIndex is passed into the preferences
			// unchanged.
			var paramsEl = XDocument.Parse(text, options).Root;
			if(paramsEl == null) throw new BelbenoException("ERROR");
			using var loader = new EnvironmentLoader();
			var workspacePreferences = new CustomWorkspacePreferences(false, false, tabIndex);
			await loader.LoadFromWorkspaceHolderElementAsync(paramsEl, workspacePreferences);
		}
		//==============
		public static Info? GetInfo(string text, LoadOptions options = LoadOptions.None)
		{
			// Counts sections without loading anything and returns null when there is no root.
			// IsSplit is true only when split has child elements, matching the serializer, which
			// writes split whenever the feature is on but sets IsSplit only when a holder is
			// inside.
			var rootEl = XDocument.Parse(text, options).Root;
			if(rootEl == null) return null;
			var info = new Info
				{
					TabCount = rootEl.Element("tabs")?.Elements().Count() ?? 0,
					WinCount = rootEl.Element("wins")?.Elements().Count() ?? 0,
					IsSplit = rootEl.Element("split")?.HasElements ?? false,
				};
			// Every child of bars counts as a bar, whatever its name. For example, two bar
			// children holding 3 and 0 item elements give BarCount 2 and WidgetCount 3.
			foreach(var barEl in (rootEl.Element("bars")?.Elements() ?? Array.Empty<XElement>()))
			{
				info.BarCount++;
				info.WidgetCount += barEl.Element("items")?.Elements().Count() ?? 0;
			}
			return info;
		}
		//==============
		internal IInfrastructureInternal Infr { get; }
		/// <summary>
		/// Holds the root from the last LoadFromXElementAsync call; it is assigned before the null
		/// check, so a failed call leaves it null.
		/// </summary>
		public XElement? RootElement { get; private set; }
		//==============
		public bool IsLoadTabs { get; set; } = true;
		/// <summary>
		/// Both flags are read only inside LoadFromXElementAsync, so set them before calling it.
		/// When a flag is false its section is skipped, but existing tabs and windows are still
		/// cleared.
		/// </summary>
		public bool IsLoadWins { get; set; } = true;
		//==============
		public EnvironmentLoader()
		{
			// The infrastructure is resolved once per instance, so the container must already be
			// configured when the loader is created.
			this.Infr = IoC.Get<IInfrastructureInternal>();
		}
		//==============
		public Task LoadFromXmlStringAsync(string text, LoadOptions options = LoadOptions.None)
		{
			// A parse error propagates from XDocument.Parse before any shell state is cleared.
			var doc = XDocument.Parse(text, options);
			return this.LoadFromXElementAsync(doc.Root);
		}
		//==========
		public async Task LoadFromXElementAsync(XElement? rootElement)
		{
			RootElement = rootElement;
			if(RootElement == null) throw new BelbenoException("ERROR");
			// Existing bars, windows and tabs are cleared before anything is read, so loading
			// replaces the layout rather than merging into it. An exception in the main-window or
			// bars steps propagates after this clearing.
			Infr.Shell.ClearBars();
			Infr.Shell.ClearWinItems();
			Infr.Shell.ClearTabItems();
			//========
			MainWindowSettings? winPreferences = null;
			// Without a mainWin element, null preferences go to ReConfigureMainWindow; NaN is the
			// fallback given for each position and size attribute.
			var winEl = RootElement.Element("mainWin");
			if(winEl != null)
			{
				winPreferences = new MainWindowSettings
						{
							WindowState = winEl.Attribute("WindowState")?.Value.Parse(WindowState.Normal) ?? default,
							Top = ConvertUtils.ParseDoubleEx(winEl.Attribute("Top")?.Value, double.NaN),
							Left = ConvertUtils.ParseDoubleEx(winEl.Attribute("Left")?.Value, double.NaN),
							Width = ConvertUtils.ParseDoubleEx(winEl.Attribute("Width")?.Value, double.NaN),
							Height = ConvertUtils.ParseDoubleEx(winEl.Attribute("Height")?.Value, double.NaN),
						};
			}
			//----
			Infr.ReConfigureMainWindow(winPreferences);
			// Bars are loaded before tabs and windows, and the BarsLoader is disposed as soon as
			// its section is done.
			var barsEl = RootElement.Element("bars");
			if(barsEl != null)
			{
				using var barsLoader = new BarsLoader();
				await barsLoader.LoadFromXElementAsync(barsEl);
			}
			//----
			int tabIndex = -1;
			//--------------
			if(IsLoadTabs)
			{
				var tabsEl = RootElement.Element("tabs");
				if(tabsEl != null)
				{
					foreach(var holderElem in (tabsEl.Elements() ?? Array.Empty<XElement>()))
					{
						// Each tab holder has its own try, so one broken workspace is written to
						// the console and the remaining tabs still load.
						try
						{
							await LoadFromWorkspaceHolderElementAsync(holderElem, null);
						}
						catch(Exception ex)
						{
							Console.WriteLine(ex);
						}
					}
					// The selected tab index is only read here and is applied at the very end,
					// after windows and the split pane; a missing attribute leaves -1, which skips
					// selection.
					var tabIndexStr = tabsEl.Attribute("tabIndex")?.Value;
					if(tabIndexStr != null) tabIndex = tabIndexStr.Parse(-1);
				}
			}
			//--------------
			if(IsLoadWins)
			{
				var winsEl = RootElement.Element("wins");
				if(winsEl != null)
				{
					foreach(var winItemEl in (winsEl.Elements() ?? Array.Empty<XElement>()))
					{
						try
						{
							// Only win children are read; each one's own attributes give the
							// window placement, with a manual startup location.
							if(winItemEl.Name.LocalName != "win") continue;
							var workspacePreferences = new CustomWorkspacePreferences(true, false, -1)
								{
									WindowStartupLocation = WindowStartupLocation.Manual,
									WindowState = winItemEl.Attribute("WindowState")?.Value.Parse(WindowState.Normal) ?? default,
									Top = ConvertUtils.ParseDoubleEx(winItemEl.Attribute("Top")?.Value, double.NaN),
									Left = ConvertUtils.ParseDoubleEx(winItemEl.Attribute("Left")?.Value, double.NaN),
									Width = ConvertUtils.ParseDoubleEx(winItemEl.Attribute("Width")?.Value, double.NaN),
									Height = ConvertUtils.ParseDoubleEx(winItemEl.Attribute("Height")?.Value, double.NaN),
								};
							// All holders of one win share this preferences object. An exception
							// aborts the rest of that win, but the loop moves on to the next win.
							foreach(var holderEl in (winItemEl.Elements() ?? Array.Empty<XElement>()))
							{
								await LoadFromWorkspaceHolderElementAsync(holderEl, workspacePreferences);
							}
						}
						catch(Exception ex)
						{
							Console.WriteLine(ex);
						}
					}
				}
			}
			//--------------
			var splitEl = RootElement.Element("split");
			// The split section is ignored while the SplitLayout feature is off, even if the XML
			// contains it.
			if(splitEl != null && Feature.SplitLayout.IsEnabled)
			{
				var sm = ((IShellInternal)Infr.Shell).SplitManager;
				try
				{
					// Side, Width and Height go to the split manager first because the preferences
					// built next read sm.Side and sm.BandWidth; a missing attribute gives Left or
					// 300.
					sm.Side = splitEl.Attribute("Side")?.Value.Parse(Sides.Left) ?? Sides.Left;
					sm.Width = splitEl.Attribute("Width")?.Value.ParseDoubleEx(300) ?? 300;
					sm.Height = splitEl.Attribute("Height")?.Value.ParseDoubleEx(300) ?? 300;
					//-
					var workspacePreferences = new CustomWorkspacePreferences(sm.Side, sm.BandWidth, false);
					foreach(var holderEl in (splitEl.Elements() ?? Array.Empty<XElement>()))
					{
						await LoadFromWorkspaceHolderElementAsync(holderEl, workspacePreferences);
					}
				}
				catch(Exception ex)
				{
					Console.WriteLine(ex);
				}
			}
			//---
			if(tabIndex >= 0)
			{
				// SetTabIndex runs last so the index refers to tabs that were all added earlier in
				// this method.
				JoLog.Write(LogEventLevel.Information, 11, 10, () => { return $@"EL: Infr.Shell.SetTabIndex({tabIndex}) BEGIN"; }, null, false);
				Infr.Shell.SetTabIndex(tabIndex);
				JoLog.Write(LogEventLevel.Information, 11, 10, () => { return $@"EL: Infr.Shell.SetTabIndex({tabIndex}) DONE"; }, null, false);
			}
		}
		//==========
		private async Task LoadFromWorkspaceHolderElementAsync(XElement holderElement, WorkspacePreferences? workspacePreferences)
		{
			// Dispatches on the element's local name: workspace builds and activates a workspace
			// with the given preferences, singleton shows the item named by itemId, and any other
			// name is ignored.
			if(holderElement.Name.LocalName == @"workspace")
			{
				JoLog.Write(LogEventLevel.Information, 11, 10, () => { return $@"EL: await WorkspaceLoader.BuildAndActivateWorkspace BEGIN"; }, null, false);
				await WorkspaceLoader.BuildAndActivateWorkspaceFromXElementAsync(null, holderElement, workspacePreferences);
				JoLog.Write(LogEventLevel.Information, 11, 10, () => { return $@"EL: await WorkspaceLoader.BuildAndActivateWorkspace DONE"; }, null, false);
			}
			else if(holderElement.Name.LocalName == @"singleton")
			{
				// A singleton without an itemId attribute is skipped silently.
				var itemIdStr = holderElement.Attribute("itemId")?.Value;
				if(itemIdStr != null)
				{
					Infr.Shell.WorkspaceSingletonManager.ShowItem(itemIdStr, workspacePreferences);
					JoLog.Write(LogEventLevel.Information, 11, 10, () => { return $@"EL: Infr.Shell.WorkspaceSingletonManager.ShowItem DONE"; }, null, false);
				}
			}
		}
		//==============
		public void Dispose()
		{
			// Dispose and the finalizer both route to Dispose(bool); SuppressFinalize keeps the
			// finalizer from running after an explicit Dispose.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		~EnvironmentLoader()
		{
			this.Dispose(false);
		}
		private void Dispose(bool disposing)
		{
			this.ReleaseUnmanagedResources();
		}
		private void ReleaseUnmanagedResources()
		{
		}
		//==============
		public class Info
		{
			/// <summary>
			/// Counts returned by GetInfo; they describe the XML text, not what actually loaded.
			/// </summary>
			public int BarCount { get; set; }
			public int WidgetCount { get; set; }
			public int TabCount { get; set; }
			public int WinCount { get; set; }
			public bool IsSplit { get; set; }
		}
	}
}
