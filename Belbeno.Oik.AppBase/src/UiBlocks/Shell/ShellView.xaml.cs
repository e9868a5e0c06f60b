/*
 * Code-behind for the main shell view: a tab strip of workspace holders, a split layout that
 * places a second panel beside or above the tabs, and mouse and key handling that is passed on to
 * the side panel manager. The view model hands itself over through OnModelLoadedHook1. That hook
 * looks up named parts of the tab control template and the header templates, then creates a
 * delayed work item. Width changes queue CheckTabHeaders through that work item. It picks a header
 * template, sets width limits on each holder and calls RedistributeExtraSpace to share out
 * leftover width. RedrawSplitLayout rebuilds the rows or columns of SplitLayoutElement for the
 * side reported by the split manager. Designer events are subscribed on Loaded and removed on
 * Unloaded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.UiBlocks.Shell
{
	/// <summary>
	/// Основное представление приложения - вкладки документов, сплит-панель и боковая панель.
	/// </summary>
	public partial class ShellView : System.Windows.Controls.UserControl, IShellView
	{
		/// <summary>
		/// Resolved from the IoC container in the constructor; the handlers reach the shell, its
		/// side panel manager and the timers through it.
		/// </summary>
		private readonly IInfrastructureInternal _infr;
		/// <summary>
		/// Null until OnModelLoadedHook1 runs. OnGotKeyboardFocus checks for that, but the tab
		/// header and split layout methods dereference it directly, so they must not run before the
		/// hook.
		/// </summary>
		private IShellInternal _viewModel;
		/// <summary>
		/// Template parts below are found by name in OnModelLoadedHook1; each `as` cast leaves the
		/// field null if the template has no part of that name or type.
		/// </summary>
		private ColumnDefinition _columnDefinitionElement;
		private FrameworkElement _tabsPanelElement;
		private FrameworkElement _dockFillElement;
		private FrameworkElement _addTabButtonElement;
		private DataTemplate _tabHeaderTemplate;
		private DataTemplate _tabHeaderTemplateR1;
		private DataTemplate _tabHeaderTemplateR2;
		private ScrollViewer _scrollViewerElement;
		private FrameworkElement _rightScrollButtonElement;
		private FrameworkElement _leftScrollButtonElement;
		/// <summary>
		/// Defers CheckTabHeaders; created by the hook, then disposed and set to null on unload,
		/// after which OrderCheckTabHeaders does nothing.
		/// </summary>
		private DelayedWorkItemProxy _checkTabHeadersWorkItem;
		/// <summary>
		/// Header template in use: 0 is TabHeaderTemplate, 1 is the Restrict1 template, 2 is the
		/// Restrict2 template. It starts at 0 and lets UpdateTabHeaders tell whether the template
		/// changed.
		/// </summary>
		private int _tabHeaderTemplateId;
		private int _cnt;
		/// <summary>
		/// Created lazily by the Ensure methods and kept for the life of the view, so its two-way
		/// binding to the split manager survives each redraw of the split layout.
		/// </summary>
		private ColumnDefinition _splitColumnDefinition;
		private RowDefinition _splitRowDefinition;

		Grid IShellView.TopGrid => TopGrid;

		Grid IShellView.TabGrid => TabGrid;

		//------------------------------------------------------- construction

		/// <summary>
		/// Construction.
		/// </summary>
		public ShellView()
		{
			// Must run first so that named elements such as AppMonitorButton exist before the
			// constructor uses them.
			this.InitializeComponent();
			_infr = Caliburn.Micro.IoC.Get<IInfrastructureInternal>(null);

			this.Loaded += ShellView_Loaded;
			this.Unloaded += ShellView_Unloaded;

			// Only one monitor button is shown, because the first branch wins. Both branches
			// recolour their button on every clock tick by the same rule.
			if (JoFeature.IsMyDevOnly)
			{
				this.AppMonitorButton.Visibility = Visibility.Visible;
				// Disconnected gives Yellow. Connected gives LightGreen, unless the event broker's
				// last iteration is more than 10 seconds old; for example, 12 seconds gives Red.
				_infr.AppTimers.ClockEvent.AddHandler(() =>
				{
					var color = Brushes.LightGreen;
					if (_infr.IsConnected)
					{
						// The cast to the concrete Infrastructure reaches TmEventBrokerInternal
						// and throws InvalidCastException if the container supplied another
						// implementation.
						var infr = (Infrastructure)_infr;
						var span = DateTime.Now.Subtract(infr.TmEventBrokerInternal.IterationDt);
						if (span.TotalSeconds > 10)
						{
							color = Brushes.Red;
						}
					}
					else
					{
						color = Brushes.Yellow;
					}

					this.AppMonitorButton.Background = color;
				});
			}
			else if (Belbeno.Oik.Utils.DebugUtils.IsReleaseLog)
			{
				this.LogMonitorButton.Visibility = Visibility.Visible;
				_infr.AppTimers.ClockEvent.AddHandler(() =>
				{
					var color = Brushes.LightGreen;
					if (_infr.IsConnected)
					{
						var infr = (Infrastructure)_infr;
						var span = DateTime.Now.Subtract(infr.TmEventBrokerInternal.IterationDt);
						if (span.TotalSeconds > 10)
						{
							color = Brushes.Red;
						}
					}
					else
					{
						color = Brushes.Yellow;
					}

					this.LogMonitorButton.Background = color;
				});
			}

			if (JoFeature.IsMyDevOnly)
			{
				this.XxxButton.Visibility = Visibility.Visible;
			}

		}

		/// <summary>
		/// These are static events, so subscribing here and removing the handlers on Unloaded keeps
		/// the static event from holding this view once it leaves the visual tree.
		/// </summary>
		private void ShellView_Loaded(object sender, RoutedEventArgs e)
		{
			Infrastructure.OnDesignWidgetClick += Infrastructure_OnDesignWidgetClick;
			Infrastructure.OnDesignCanvasClick += Infrastructure_OnDesignCanvasClick;
		}

		private void ShellView_Unloaded(object sender, RoutedEventArgs e)
		{
			Infrastructure.OnDesignWidgetClick -= Infrastructure_OnDesignWidgetClick;
			Infrastructure.OnDesignCanvasClick -= Infrastructure_OnDesignCanvasClick;
			_checkTabHeadersWorkItem?.Dispose();
			// With the field null, OrderCheckTabHeaders does nothing until OnModelLoadedHook1
			// creates a work item again.
			_checkTabHeadersWorkItem = null;
		}

		/// <summary>
		/// Уведомляет модель представления о получении фокуса клавиатуры.
		/// </summary>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			// Focus can arrive before the view model has been handed over.
			if (_viewModel == null)
			{
				return;
			}

			var source = e.Source;
			var originalSource = e.OriginalSource;
			_viewModel.OnGotKeyboardFocus();
		}

		/// <summary>
		/// Needs the tab control template to be applied already, since FindName searches that
		/// template. The work item is created last, so CheckTabHeaders cannot be scheduled before
		/// the parts and templates are stored.
		/// </summary>
		void IShellView.OnModelLoadedHook1(IShellInternal viewModel)
		{
			_viewModel = viewModel;

			object o;
			o = this.TabControl.Template.FindName("BelbenoColumnDefinitionElement", this.TabControl);
			_columnDefinitionElement = o as ColumnDefinition;
			o = this.TabControl.Template.FindName("BelbenoAddTabButtonElement", this.TabControl);
			_addTabButtonElement = o as FrameworkElement;
			o = this.TabControl.Template.FindName("BelbenoTabsPanelElement", this.TabControl);
			_tabsPanelElement = o as FrameworkElement;
			o = this.TabControl.Template.FindName("BelbenoDockFillElement", this.TabControl);
			_dockFillElement = o as FrameworkElement;
			o = this.TabControl.Template.FindName("ScrollViewerElement", this.TabControl);
			_scrollViewerElement = o as ScrollViewer;
			o = this.TabControl.Template.FindName("RightScrollButtonElement", this.TabControl);
			_rightScrollButtonElement = o as FrameworkElement;
			o = this.TabControl.Template.FindName("LeftScrollButtonElement", this.TabControl);
			_leftScrollButtonElement = o as FrameworkElement;
			_tabHeaderTemplate = this.TabControl.TryFindResource("TabHeaderTemplate") as DataTemplate;
			_tabHeaderTemplateR1 = this.TabControl.TryFindResource("TabHeaderTemplateRestrict1") as DataTemplate;
			// If the Restrict2 resource is missing, the Restrict1 template serves for template id
			// 2 as well.
			_tabHeaderTemplateR2 = this.TabControl.TryFindResource("TabHeaderTemplateRestrict2") as DataTemplate ?? _tabHeaderTemplateR1;
			this.PrepareCheckTabHeadersWorkItem();
		}

		private void TabControl_OnLayoutUpdated(object sender, EventArgs e)
		{
		}


		private void TabGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{


		}

		private void TabControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{

		}

		/// <summary>
		/// An element can opt out through the attached disabled flag. Otherwise
		/// ClearSpaceSignalEvent is raised on the clicked element so an ancestor can claim the
		/// click by handling it. Only an unclaimed click sets the signal, which the preview
		/// mouse-up handlers below then consume.
		/// </summary>
		private void TabControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.OriginalSource is UIElement ui)
			{
				if (Infrastructure.GetClearSpaceSignalDisabled(ui))
				{
					return;
				}

				var signal = new RoutedEventArgs(Infrastructure.ClearSpaceSignalEvent);
				ui.RaiseEvent(signal);
				if (signal.Handled)
				{
					return;
				}
			}

			_infr.Shell.SidePanelManager.SetSignalOfClearSpace();
		}

		private void TabControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Completes the down/up pair: the space is cleared only if the matching mouse-down
			// left a signal.
			_infr.Shell.SidePanelManager.ClearSpaceIfSignaled();
		}

		private void CloseTabButton_OnMouseUp(object sender, MouseButtonEventArgs e)
		{

		}

		private void CloseTabButton_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			_infr.Shell.SidePanelManager.ClearSpaceIfSignaled();
		}



		private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{

		}

		private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{

		}



		private void TopGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{

		}



		private void Infrastructure_OnDesignWidgetClick(object sender, WidgetEventArgs e)
		{
			var widget = e.Widget;
			// Clicks on widgets outside design mode are ignored; in design mode the settings are
			// opened for the role derived from the widget's owner type.
			if (!widget.IsDesignMode)
			{
				return;
			}

			var role = widget.OwnerType.ToRole();
			_infr.ShowWidgetSettings(widget, role);
		}

		private void Infrastructure_OnDesignCanvasClick(object sender, RoutedEventArgs e)
		{

		}

		private void ShellView_OnKeyDown(object sender, KeyEventArgs e)
		{
			// Escape hides the side panel, but the key is not marked handled, so it keeps routing.
			if (e.Key == Key.Escape)
			{
				_infr.Shell.SidePanelManager.HidePanel();
			}
		}

		private void ShellView_OnPreviewKeyDown(object sender, KeyEventArgs e)
		{

		}


		private void TabHeaderContextMenu_OnOpening(object sender, RadRoutedEventArgs e)
		{
			// The menu is rebuilt on every opening from the clicked tab's holder. If the click was
			// not on a tab whose DataContext is an IWorkspaceHolder, the method returns without
			// touching ItemsSource.
			if (!(sender is RadContextMenu m))
			{
				return;
			}

			List<ItemBase> items;
			{
				var tabItem = m.GetClickedElement<RadTabItem>() as FrameworkElement;
				var o = tabItem?.DataContext;
				if (!(o is IWorkspaceHolder holder))
				{
					return;
				}

				items = new List<ItemBase>
				{
					new CommandItem
					{
						DisplayName = "Переместить в новое окно",
						BelbenoGlyph = 'X',
						Command = new RelayCommand(p =>
						{
							_infr.Shell.ToggleWorkspaceHolder(holder);
						}),
					},
					new CommandItem
					{
						DisplayName = "Переместить в сплит-панель",
						Glyph = '\uE02A',
						Command = new RelayCommand(p =>
						{
							_infr.Shell.MoveWorkspaceHolder(holder, WorkspaceOwnerType.ShellSplit);
						},
						p =>
						{
							// The can-execute check lets the split-panel item show as disabled
							// when the holder cannot be moved there.
							return _infr.Shell.CanMoveWorkspaceHolder(holder, WorkspaceOwnerType.ShellSplit);
						}),
					},
					new SeparatorItem(),
					new CommandItem
					{
						DisplayName = "Закрыть",
						Command = new RelayCommand(p =>
						{
							holder.TryCloseSingle();
						})
					}
				};


				// With 3 tabs and the clicked holder at index 2, 2 + 1 < 3 is false, so "close
				// tabs on the right" is left out, while "close all but this" is still added.
				if (_infr.Shell.TabItems.Count > 1)
				{
					if (_infr.Shell.TabItems.IndexOf(holder) + 1 < _infr.Shell.TabItems.Count)
					{
						items.Add(new CommandItem
						{
							DisplayName = "Закрыть все вкладки справа",
							Command = new RelayCommand(p =>
							{
								_infr.Shell.ClearTabItemsOnRight(holder);
							}),
						});
					}

					items.Add(new CommandItem
					{
						DisplayName = "Закрыть все вкладки кроме этой",
						Command = new RelayCommand(p =>
						{
							_infr.Shell.ClearTabItemsButItem(holder);
						}),
					});
				}
			}

			items.Add(new CommandItem
			{
				DisplayName = "Закрыть все вкладки",
				Command = new RelayCommand(p =>
				{
					_infr.Shell.ClearTabItems();
				})
			});

			if (items.Count == 0)
			{
				e.Handled = true;
				return;
			}

			m.ItemsSource = items;
		}

		private void AddTabContextMenu_OnOpening(object sender, RadRoutedEventArgs e)
		{
			if (!(sender is RadContextMenu m))
			{
				return;
			}


			var items = new List<ItemBase>();
			// The restore item is added only if a closed tab can be reopened when the menu opens,
			// and its command checks this again when it runs.
			if (_infr.Shell.CanOpenClosedTab())
			{
				items.Add(new CommandItem
				{
					DisplayName = "Восстановить закрытую вкладку",
					Command = new RelayCommand(p =>
					{
						_infr.Shell.OpenClosedTabAsync();
					}, p =>
					{
						return _infr.Shell.CanOpenClosedTab();
					}),
				});
			}

			// The separator is added only when a restore item comes before it.
			if (items.Count != 0)
			{
				items.Add(new SeparatorItem());
			}

			items.Add(new CommandItem
			{
				DisplayName = "Открыть пустую вкладку",
				Command = new RelayCommand(p =>
				{
					_infr.Shell.OpenDocumentInNewTab(VarKeys.EmptyPage, null, null, true, false);
				})
			});


			if (items.Count == 0)
			{
				e.Handled = true;
				return;
			}

			m.ItemsSource = items;
		}


		/// <summary>
		/// Width the tabs may use: the tabs panel width less the add-tab button and a 2-pixel
		/// allowance; for example, 800 − 30 − 2 = 768.
		/// </summary>
		private double GetAvailableTabsSpace()
		{
			var tabsPanelWidth = _tabsPanelElement.ActualWidth;
			var addTabButtonWidth = _addTabButtonElement!.ActualWidth;
			return tabsPanelWidth - addTabButtonWidth - 2d;
		}

		/// <summary>
		/// Width the tabs really take, read from the template column; it shows their natural width
		/// only while that column is Auto.
		/// </summary>
		private double GetActualTabsSpace()
		{
			return _columnDefinitionElement.ActualWidth;
		}

		private void PrepareCheckTabHeadersWorkItem()
		{
			_checkTabHeadersWorkItem = new DelayedWorkItemProxy();
			// The state argument is ignored; each run recomputes everything from the current
			// layout.
			_checkTabHeadersWorkItem.Initialize(state =>
			{
				this.CheckTabHeaders();
			});
		}

		/// <summary>
		/// Requests a deferred CheckTabHeaders through the work item; does nothing before the hook
		/// or after unload.
		/// </summary>
		public void OrderCheckTabHeaders()
		{
			_checkTabHeadersWorkItem?.Update(0);
		}

		private void CheckTabHeaders()
		{
			// Returns the column to Auto and hides the scroll buttons left by an earlier overflow,
			// so the measurements below show the tabs' natural width.
			if (!_columnDefinitionElement.Width.IsAuto)
			{
				_columnDefinitionElement.Width = GridLength.Auto;
				_rightScrollButtonElement.Visibility = Visibility.Collapsed;
				_leftScrollButtonElement.Visibility = Visibility.Collapsed;
				_scrollViewerElement.UpdateLayout();
			}


			var tabItemCount = TabControl.Items.Count;

			if (tabItemCount == 0)
			{
				return;
			}

			var newTemplateId = 0;
			double tabMaxWidth = Double.NaN;

			var isIcon = true;
			var isCloseButton = true;


			// A single tab gets unlimited width, an icon and a close button. The template id stays
			// 0 and tabMaxWidth stays NaN, which UpdateTabHeaders does not use for id 0.
			if (tabItemCount == 1)
			{
				var vh = _viewModel.TabItems[0];
				vh.TabMaxWidth = Double.PositiveInfinity;
				vh.IsIcon = true;
				vh.IsCloseButton = true;
				vh.Refresh();
			}
			else
			{
				var tabsSpace = this.GetAvailableTabsSpace();
				// For example, 768 pixels for 6 tabs gives an ideal width of 128.
				var idealTabsWidth = tabsSpace / tabItemCount;
				var actualTabsWidth = this.GetActualTabsSpace();

				// Проверить необходимость сужения
				TabWidthCustomization.GetRestrictions(idealTabsWidth, out tabMaxWidth, out isIcon, out isCloseButton);
				// Default is the restricted template 2, unless the expansion test below shows that
				// all tabs fit unrestricted.
				newTemplateId = 2;

				// Раскрыть все вкладки
				if (idealTabsWidth > 100.0 && !(tabsSpace <= actualTabsWidth))
				{
					// Reached when the ideal width is over 100 and the tabs take less than the
					// available width, as with 128 per tab and 600 used of 768. Each tab is shown
					// unrestricted with the Restrict1 template, and the layout is measured again;
					// if the tabs then fit, template 1 is chosen.
					foreach (var vh in _viewModel.TabItems)
					{
						var tab = (RadTabItem)TabControl.ItemContainerGenerator.ContainerFromItem(vh);
						vh.TabMaxWidth = Double.PositiveInfinity;
						vh.IsIcon = isIcon;
						vh.IsCloseButton = isCloseButton;
						tab.HeaderTemplate = _tabHeaderTemplateR1;
						vh.Refresh();
					}

					{
						_scrollViewerElement.UpdateLayout();
						actualTabsWidth = this.GetActualTabsSpace();
						if (actualTabsWidth <= tabsSpace)
						{
							newTemplateId = 1;
						}
					}
				}

			}


			// Template 1 still passes the width cap from GetRestrictions, so UpdateTabHeaders
			// replaces the unlimited width set above with that cap.
			this.UpdateTabHeaders(newTemplateId, tabMaxWidth, isIcon, isCloseButton);
		}

		/// <summary>
		/// For id 0 only the header template is switched, and only when the id changed, because the
		/// single-tab branch has already set the holder's properties. For ids 1 and 2 every holder
		/// gets the cap, icon and close-button flags and the template, and then leftover space is
		/// shared out.
		/// </summary>
		private void UpdateTabHeaders(int templateId, double maxWidth, bool isIcon, bool isCloseButton)
		{
			var templateUpdate = templateId != _tabHeaderTemplateId;
			_tabHeaderTemplateId = templateId;

			if (templateId == 0)
			{
				if (!templateUpdate)
				{
					return;
				}

				foreach (var vh in _viewModel.TabItems)
				{
					var tab = (RadTabItem)TabControl.ItemContainerGenerator.ContainerFromItem(vh);
					tab.HeaderTemplate = _tabHeaderTemplate;
				}
				return;
			}


			var tabItems = new List<RadTabItem>();

			var itemTemplate = templateId == 1 ? _tabHeaderTemplateR1 : _tabHeaderTemplateR2;
			foreach (var vh in _viewModel.TabItems)
			{
				var tab = (RadTabItem)TabControl.ItemContainerGenerator.ContainerFromItem(vh);
				tabItems.Add(tab);
				vh.TabMaxWidth = maxWidth;
				vh.IsIcon = isIcon;
				vh.IsCloseButton = isCloseButton;
				tab.HeaderTemplate = itemTemplate;
				vh.Refresh();
			}

			this.RedistributeExtraSpace(tabItems, maxWidth);
		}

		private void RedistributeExtraSpace(List<RadTabItem> tabItems, double tabMaxWidth)
		{
			// Starts the recursive pass count at zero.
			var recursionCount = 0;
			var completed = true;
			this.RedistributeExtraSpace(ref recursionCount, tabItems, tabMaxWidth, ref completed);
		}

		/// <summary>
		/// Each pass lays out again and compares available with actual width. Under 1 pixel of
		/// spare width ends the passes. Overflowing by more than 5 pixels on the first pass turns
		/// the column to Star and shows the scroll buttons. Otherwise the spare width is shared
		/// among the tabs that sit at the cap.
		/// </summary>
		private void RedistributeExtraSpace(ref int recursionCount, List<RadTabItem> targetItems, double tabMaxWidth, ref bool completed)
		{
			recursionCount++;

			{
				_scrollViewerElement.UpdateLayout();
			}

			var tabsSpace = this.GetAvailableTabsSpace();
			var actualTabsWidth = this.GetActualTabsSpace();
			var extraSpace = tabsSpace - actualTabsWidth;

			if (extraSpace < 1)
			{
				if (recursionCount == 1 && extraSpace < -5)
				{
					// Перебор с сужением на 1
					_columnDefinitionElement.Width = new GridLength(1, GridUnitType.Star);
					_rightScrollButtonElement.Visibility = Visibility.Visible;
					_leftScrollButtonElement.Visibility = Visibility.Visible;
				}
				return;
			}


			var items = new List<RadTabItem>();
			foreach (var item in targetItems)
			{
				// A tab within 1 pixel of the cap is treated as held back by it; narrower tabs
				// don't need more room and drop out of later passes.
				if (Math.Abs(item.ActualWidth - tabMaxWidth) < 1)
				{
					items.Add(item);
				}
			}

			if (items.Count == 0)
			{
				return;
			}

			// For example, 60 spare pixels shared by 3 tabs capped at 120 raises the cap to 140
			// for those 3.
			var extraPart = extraSpace / items.Count;
			tabMaxWidth = tabMaxWidth + extraPart;
			foreach (var item in items)
			{
				var vh = (IWorkspaceHolder)item.DataContext;
				vh.TabMaxWidth = tabMaxWidth;
			}

			// The fifth pass stops after raising the cap, without laying out again to check the
			// result.
			if (recursionCount == 5)
			{
				completed = false;
				return;
			}

			this.RedistributeExtraSpace(ref recursionCount, items, tabMaxWidth, ref completed);
		}


		private void ShellView_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Height changes do not affect tab header widths and are ignored.
			if (!e.WidthChanged)
			{
				return;
			}

			this.OrderCheckTabHeaders();
		}

		private void TabControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (!e.WidthChanged)
			{
				return;
			}

			this.OrderCheckTabHeaders();
		}



		private void AppMonitorButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Opens the monitor document through the view model's ShowDocument.
			_viewModel.ShowDocument(new VarKey(FactoryIds.AppMonitor));
		}


		private void LogMonitorButton_OnClick(object sender, RoutedEventArgs e)
		{
			_viewModel.ShowDocument(new VarKey(FactoryIds.LogMonitor));
		}


		private void TabHeader_OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Only a press of the middle button closes the tab; other buttons pass through
			// unhandled.
			if (!(e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Pressed))
			{
				return;
			}

			if (!(sender is FrameworkElement fe))
			{
				return;
			}

			if (!(fe.DataContext is IWorkspaceHolder wh))
			{
				return;
			}

			// Marked handled so the same press does nothing more once the holder is asked to
			// close.
			wh.TryClose();
			e.Handled = true;
		}



		private TextBlock XxxFindTextBlock(object root)
		{
			if (root == null)
			{
				return null;
			}

			if (root is System.Windows.Controls.TextBlock tb)
			{
				return tb;
			}

			if (!(root is DependencyObject depObject))
			{
				return null;
			}

			return depObject.FindChild("XxxTextBlock") as TextBlock;
		}
		
		private async void XxxButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Case 1 throws synchronously inside an async void handler; case 2 throws on a pool
			// thread inside a task whose result is discarded. The reset to −1 runs only when
			// nothing was thrown on this thread.
			switch (_cnt)
			{
				case 1:
					throw new Exception("Xxx");
				case 2:
					_ = Task.Run(() => throw new Exception("Xxx Pool"));
					break;
			}

			_cnt = -1;
		}
		
		/// <summary>
		/// A definition can belong to only one grid at a time; ClearSplitLayout removes it before
		/// each redraw adds it back. The two-way binding writes a width the user drags back to
		/// SplitWidth.
		/// </summary>
		private ColumnDefinition EnsureSplitColumnDefinition()
		{
			if (_splitColumnDefinition != null)
			{
				return _splitColumnDefinition;
			}
			
			_splitColumnDefinition = new ColumnDefinition();
				
			_splitColumnDefinition.SetBinding(ColumnDefinition.WidthProperty, new Binding("SplitWidth")
			{
				Source = _viewModel!.SplitManager,
				Mode = BindingMode.TwoWay,
			});
			return _splitColumnDefinition;
		}
		
		/// <summary>
		/// Same as the column case, but for the top and bottom sides, with its height bound two-way
		/// to SplitHeight.
		/// </summary>
		private RowDefinition EnsureSplitRowDefinition()
		{
			if (_splitRowDefinition != null)
			{
				return _splitRowDefinition;
			}
			
			_splitRowDefinition = new RowDefinition();
				
			_splitRowDefinition.SetBinding(RowDefinition.HeightProperty, new Binding("SplitHeight")
			{
				Source = _viewModel!.SplitManager,
				Mode = BindingMode.TwoWay,
			});
			return _splitRowDefinition;
		}

		public void RedrawSplitLayout()
		{
			// A split manager that is not in use counts as None, so the layout is cleared and
			// stays hidden.
			var newSplitSide = _viewModel!.SplitManager.InUse ? _viewModel.SplitManager.Side : Sides.None;
			try
			{
				// Always clears first, so switching side or turning the split off never leaves old
				// definitions or placements behind.
				ClearSplitLayout();

				if (newSplitSide != Sides.Left && newSplitSide != Sides.Right && newSplitSide != Sides.Top && newSplitSide != Sides.Bottom)
				{
					return;
				}

				RedrawSplitLayoutCore(newSplitSide);
			}
			finally
			{
				// Runs in the finally block, so the split manager is refreshed after an early
				// return or an exception as well.
				_viewModel.SplitManager.Refresh();
			}
		}
		
		private void RedrawSplitLayoutCore(Sides newSide)
		{
			// Left and Right use columns and a 1-pixel vertical splitter in the middle Auto
			// column; Top and Bottom mirror this with rows. The split panel's track is the bound
			// definition, and the tabs get the Star track.
			if (newSide is Sides.Left or Sides.Right)
			{
				Splitter.HorizontalAlignment = HorizontalAlignment.Center;
				Splitter.VerticalAlignment = VerticalAlignment.Stretch;
				Splitter.Width = 1;
				Splitter.Height = Double.NaN;

				// The negative margins let the buttons spread past the 1-pixel splitter track, and
				// the 60-pixel margins on opposite sides move the flip and rotate buttons apart.
				FlipSplitLayoutButton.Margin = new Thickness(-15, 0, -15, 60);
				FlipSplitLayoutButton.Content = '\xE508';
				RotateSplitLayoutButton.Margin = new Thickness(-15, 60, -15, 0);

				DockPanel.SetDock(SplitTools, Dock.Top);
				SplitTools.VerticalAlignment = VerticalAlignment.Top;
				SplitTools.Orientation = Orientation.Horizontal;
				SplitTools.VerticalAlignment = VerticalAlignment.Top;
				SplitTools.HorizontalAlignment = HorizontalAlignment.Right;

				if (newSide == Sides.Left)
				{
					Grid.SetColumn(SplitPanelElement, 0);
					Grid.SetColumn(Splitter, 1);
					Grid.SetColumn(FlipSplitLayoutButton, 1);
					Grid.SetColumn(RotateSplitLayoutButton, 1);
					Grid.SetColumn(TabsPanelElement, 2);
					SplitLayoutElement.ColumnDefinitions.Add(this.EnsureSplitColumnDefinition());
					SplitLayoutElement.ColumnDefinitions.Add(new ColumnDefinition(){Width = GridLength.Auto});
					SplitLayoutElement.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1, GridUnitType.Star)});
				}
				else
				{
					Grid.SetColumn(TabsPanelElement, 0);
					Grid.SetColumn(Splitter, 1);
					Grid.SetColumn(FlipSplitLayoutButton, 1);
					Grid.SetColumn(RotateSplitLayoutButton, 1);
					Grid.SetColumn(SplitPanelElement, 2);
					SplitLayoutElement.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1, GridUnitType.Star)});
					SplitLayoutElement.ColumnDefinitions.Add(new ColumnDefinition(){Width = GridLength.Auto});
					SplitLayoutElement.ColumnDefinitions.Add(this.EnsureSplitColumnDefinition());
				}
			}
			else
			{
				Splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
				Splitter.VerticalAlignment = VerticalAlignment.Center;
				Splitter.Width = Double.NaN;
				Splitter.Height = 1;

				FlipSplitLayoutButton.Margin = new Thickness(0, -15, 60, -15);
				FlipSplitLayoutButton.Content = '\xE509';
				RotateSplitLayoutButton.Margin = new Thickness(60, -15, 0, -15);

				DockPanel.SetDock(SplitTools, Dock.Right);
				SplitTools.Orientation = Orientation.Vertical;
				SplitTools.VerticalAlignment = VerticalAlignment.Top;
				SplitTools.HorizontalAlignment = HorizontalAlignment.Right;

				if (newSide == Sides.Top)
				{
					Grid.SetRow(SplitPanelElement, 0);
					Grid.SetRow(Splitter, 1);
					Grid.SetRow(FlipSplitLayoutButton, 1);
					Grid.SetRow(RotateSplitLayoutButton, 1);
					Grid.SetRow(TabsPanelElement, 2);
					SplitLayoutElement.RowDefinitions.Add(this.EnsureSplitRowDefinition());
					SplitLayoutElement.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
					SplitLayoutElement.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
				}
				else
				{
					Grid.SetRow(TabsPanelElement,0);
					Grid.SetRow(Splitter, 1);
					Grid.SetRow(FlipSplitLayoutButton, 1);
					Grid.SetRow(RotateSplitLayoutButton, 1);
					Grid.SetRow(SplitPanelElement, 2);
					SplitLayoutElement.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
					SplitLayoutElement.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
					SplitLayoutElement.RowDefinitions.Add(this.EnsureSplitRowDefinition());
				}
			}

			Splitter.Visibility = Visibility.Visible;
			SplitPanelElement.Visibility = Visibility.Visible;
			FlipSplitLayoutButton.Visibility = Visibility.Visible;
			RotateSplitLayoutButton.Visibility = Visibility.Visible;
		}

		private void ClearSplitLayout()
		{
			// Hides the split parts and removes every row and column definition, including the
			// bound ones, so the next redraw can add them again. All three panels are put back in
			// row 0 and column 0.
			Splitter.Visibility = Visibility.Collapsed;
			SplitPanelElement.Visibility = Visibility.Collapsed;
			FlipSplitLayoutButton.Visibility = Visibility.Collapsed;
			RotateSplitLayoutButton.Visibility = Visibility.Collapsed;
			SplitLayoutElement.ColumnDefinitions.Clear();
			SplitLayoutElement.RowDefinitions.Clear();
			Grid.SetColumn(SplitPanelElement, 0);
			Grid.SetColumn(Splitter, 0);
			Grid.SetColumn(TabsPanelElement, 0);
			Grid.SetRow(SplitPanelElement, 0);
			Grid.SetRow(Splitter, 0);
			Grid.SetRow(TabsPanelElement, 0);
		}
	}
}
