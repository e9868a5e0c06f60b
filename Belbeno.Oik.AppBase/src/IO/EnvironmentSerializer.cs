/*
 * Writes the current shell layout to XML in the element structure EnvironmentLoader reads back:
 * mainWin, bars, tabs, wins and split, optionally wrapped in a named root. An instance keeps the
 * target XmlWriter in a field only for one serialize call and clears it in finally, so one
 * instance must not run two serializations at once. Counters for bars, widgets, tabs, windows and
 * the split are reset at the start of each run and can be read afterwards. IgnoreSystemDocuments,
 * IsSaveTabs and IsSaveWins must be set before serializing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using System.Xml;

namespace AppBaseNs.IO
{
	public sealed class EnvironmentSerializer : IDisposable
	{
		//==============
		public static void SerializeWorkspaceHolderToString(IWorkspaceHolder workspaceHolder, StringBuilder sb, XmlWriterSettings? writerSettings = null)
		{
			// Writes one holder element with no wrapping root, the form OpenTabAsync parses back;
			// the default settings indent with a single space.
			if(writerSettings == null) writerSettings = new XmlWriterSettings {Indent = true, IndentChars = @" "};
			var serializer = XmlWriter.Create(sb, writerSettings);
			try
			{
				EnvironmentSerializer.WriteWorkspaceHolderElement(serializer, workspaceHolder);
			}
			finally
			{
				// Closing the writer flushes buffered output into sb, so sb is complete only after
				// this returns.
				serializer.Close();
			}
		}
		//==============
		public bool IgnoreSystemDocuments { get; set; }
		//==============
		public bool GotWidgets => WidgetCount > 0;
		public int BarCount { get; private set; }
		public int WidgetCount { get; private set; }
		public int TabCount { get; private set; }
		public int WinCount { get; private set; }
		public bool IsSplit { get; private set; }
		public bool IsSaveTabs { get; set; } = true;
		public bool IsSaveWins { get; set; } = true;
		//==============
		private readonly IInfrastructureInternal _infr;
		/// <summary>
		/// Non-null only while SerializeToString or SerializeToXmlWriter is running.
		/// </summary>
		private XmlWriter? _writer;
		//==============
		public EnvironmentSerializer()
		{
			_infr = IoC.Get<IInfrastructureInternal>();
		}
		//==============
		public void SerializeToString(StringBuilder sb, string rootElementName, XmlWriterSettings? writerSettings = null)
		{
			if(writerSettings == null) writerSettings = new XmlWriterSettings {Indent = true, IndentChars = @" "};
			_writer = XmlWriter.Create(sb, writerSettings);
			try
			{
				SerializeToXmlWriterCore(rootElementName);
			}
			finally
			{
				// The writer created here is closed, while the one passed to SerializeToXmlWriter
				// is left open for the caller.
				_writer.Close();
				_writer = null;
			}
		}
		public void SerializeToXmlWriter(XmlWriter writer, string? rootElementName = null)
		{
			_writer = writer;
			try
			{
				SerializeToXmlWriterCore(rootElementName);
			}
			finally
			{
				_writer = null;
			}
		}
		//=
		private void SerializeToXmlWriterCore(string? rootElementName = null)
		{
			// A null or empty root name writes the sections as sibling elements with no wrapper.
			var doWrapWithRoot = !string.IsNullOrEmpty(rootElementName);
			if(doWrapWithRoot)
			{
				_writer!.WriteStartElement(rootElementName!);
			}
			this.WriteAll();
			if(doWrapWithRoot)
			{
				_writer!.WriteEndElement();
			}
		}

		//=
		private void WriteAll()
		{
			// Counters are reset so a reused instance reports only the latest run. TabCount must
			// start at 0 because it also serves as the position of the next written tab.
			BarCount = 0;
			WidgetCount = 0;
			TabCount = 0;
			WinCount = 0;
			IsSplit = false;
			WriteRootAttributes();
			WriteTopElements();
			WriteOtherElements();
		}
		//==========
		private void WriteRootAttributes()
		{
		}
		//========
		private void WriteTopElements()
		{
		}
		//========
		private void WriteOtherElements()
		{
			var mainWindow = _infr.MainWindow;
			//----
			_writer!.WriteStartElement("mainWin");
			_writer.WriteAttributeString("WindowState", mainWindow.WindowState.ToString());
			// Numbers use the invariant culture, so the decimal separator does not depend on the
			// current culture.
			_writer.WriteAttributeString("Top", mainWindow.Top.ToString(CultureInfo.InvariantCulture));
			_writer.WriteAttributeString("Left", mainWindow.Left.ToString(CultureInfo.InvariantCulture));
			_writer.WriteAttributeString("Width", mainWindow.Width.ToString(CultureInfo.InvariantCulture));
			_writer.WriteAttributeString("Height", mainWindow.Height.ToString(CultureInfo.InvariantCulture));
			_writer.WriteEndElement();
			//==========
			var bars = _infr.Shell.GetNonEmptyBars().ToArray();
			if(bars.Length > 0)
			{
				var barsSerializer = new BarsSerializer();
				barsSerializer.SerializeToXmlWriter(bars, _writer);
				BarCount += barsSerializer.BarCount;
				WidgetCount += barsSerializer.WidgetCount;
			}
			//==========
			if(IsSaveTabs)
			{
				var tabs = _infr.Shell.TabItems.ToArray();
				if(tabs.Length > 0)
				{
					// The first of two passes counts conforming tabs and records the current tab's
					// position among them, so skipped system documents do not shift it. For
					// example, tabs A (system), B and C (current) with IgnoreSystemDocuments give
					// TabCount 2 and tabIndex 1.
					var isTabIndexSet = false;
					int? tabIndex = null;
					//-
					foreach(var tab in tabs)
					{
						if(IsConform(tab))
						{
							if(ReferenceEquals(tab, _infr.Shell.CurrentTabWorkspaceHolder)) tabIndex = TabCount;
							TabCount++;
						}
					}
					// No tabs element is written when no tab conforms. If the current tab was
					// filtered out or none is current, tabIndex falls back to 0.
					if(TabCount > 0)
					{
						if(tabIndex == null) tabIndex = 0;
						_writer.WriteStartElement("tabs");
						_writer.WriteAttributeString("tabIndex", $@"{tabIndex}");
						foreach(var tab in tabs)
						{
							if(IsConform(tab))
							{
								EnvironmentSerializer.WriteWorkspaceHolderElement(_writer, tab);
							}
						}
						_writer.WriteEndElement();
					}
				}
			}
			//==========
			if(IsSaveWins)
			{
				var wins = _infr.Shell.WinItems.ToArray();
				if(wins.Length > 0)
				{
					// The wins element is written whenever WinItems is non-empty, so it can end up
					// empty when every window is filtered out or lacks a workspace window.
					_writer.WriteStartElement("wins");
					foreach(var win in wins)
					{
						if(IsConform(win))
						{
							// A holder without a workspace window is skipped and not counted in
							// WinCount.
							var he = win.TryGetWorkspaceWindow();
							if(he != null)
							{
								var w = he.Window;
								_writer.WriteStartElement("win");
								_writer.WriteAttributeString("WindowState", w.WindowState.ToString());
								_writer.WriteAttributeString("Top", w.Top.ToString(CultureInfo.InvariantCulture));
								_writer.WriteAttributeString("Left", w.Left.ToString(CultureInfo.InvariantCulture));
								_writer.WriteAttributeString("Width", w.Width.ToString(CultureInfo.InvariantCulture));
								_writer.WriteAttributeString("Height", w.Height.ToString(CultureInfo.InvariantCulture));
								EnvironmentSerializer.WriteWorkspaceHolderElement(_writer, win);
								_writer.WriteEndElement();
								WinCount++;
							}
						}
					}
					_writer.WriteEndElement();
				}
			}
			//==========
			if(Feature.SplitLayout.IsEnabled)
			{
				// The split element is always written while the feature is on, but IsSplit becomes
				// true only when a holder is present, matching GetInfo's child-element check.
				var sm = ((IShellInternal)_infr.Shell).SplitManager;
				_writer.WriteStartElement("split");
				_writer.WriteAttributeString("Side", sm.Side.ToString());
				_writer.WriteAttributeString("Width", sm.Width.ToString(CultureInfo.InvariantCulture));
				_writer.WriteAttributeString("Height", sm.Height.ToString(CultureInfo.InvariantCulture));
				if(sm.WorkspaceHolder != null)
				{
					EnvironmentSerializer.WriteWorkspaceHolderElement(_writer, sm.WorkspaceHolder);
					IsSplit = true;
				}
				_writer.WriteEndElement();
			}
		}
		//========
		private bool IsConform(IWorkspaceHolder workspaceHolder)
		{
			// System documents are filtered out only when IgnoreSystemDocuments is set; every
			// other holder conforms.
			if(IgnoreSystemDocuments && workspaceHolder.IsSystemDocument()) return false;
			return true;
		}
		//========
		private static void WriteWorkspaceHolderElement(XmlWriter writer, IWorkspaceHolder workspaceHolder)
		{
			// Singletons are stored by item id only. Other holders use the workspace's own
			// serializer with the element name workspace, which the loader dispatches on.
			if(workspaceHolder.IsSingleton)
			{
				writer.WriteStartElement("singleton");
				// A null SingletonItemId is written as an empty attribute rather than omitted.
				writer.WriteAttributeString("itemId", workspaceHolder.SingletonItemId ?? "");
				writer.WriteEndElement();
			}
			else workspaceHolder.Workspace.SerializeToXmlWriter(writer, "workspace");
		}
		//==========
		public void Dispose()
		{
			// Dispose and the finalizer both route to Dispose(bool); SuppressFinalize prevents a
			// second call from the finalizer.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		~EnvironmentSerializer()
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
	}
}
