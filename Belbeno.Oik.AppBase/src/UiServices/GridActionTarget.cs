/*
 * Shared MEF part whose public methods save, apply or remove a grid's stored settings through
 * IsolatedStorageXxx.Instance, using a file id that WpfHelper reads from the grid. Save and remove
 * show a message box only when the storage call reports success.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Npgsql;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace AppBaseNs.UiServices
{
	[Export("GridActionTarget")]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class GridActionTarget 
	{
		[ImportingConstructor]
		public GridActionTarget()
		{
		}

		public void SaveCurrentSettings(RadGridView gridView)
		{
			if(!TryGetSettingsFileInfo(gridView, out var fileInfo)) return;
			if (IsolatedStorageXxx.Instance.SaveToStorage(gridView, fileInfo))
				MessageBox.Show("Настройки сохранены");
		}

		public void ApplySavedSettings(RadGridView gridView)
		{
			if(!TryGetSettingsFileInfo(gridView, out var fileInfo)) return;
			IsolatedStorageXxx.Instance.LoadFromStorage(gridView, fileInfo);
		}

		public void RemoveSavedSettings(RadGridView gridView)
		{
			if(!TryGetSettingsFileInfo(gridView, out var fileInfo)) return;
			if (IsolatedStorageXxx.Instance.DeleteFromStorage(fileInfo))
				MessageBox.Show("Настройки удалены");
		}

		/// <summary>
		/// Returns false with null info when the grid has no file id or no file info is obtained
		/// for it; callers then return silently.
		/// </summary>
		private bool TryGetSettingsFileInfo(RadGridView gridView, out IsolatedStorageFileInfo? fileInfo)
		{
			fileInfo = null;
			var fileId = WpfHelper.GetFileId(gridView);
			if (!String.IsNullOrEmpty(fileId))
			{
				fileInfo = IsolatedStorageXxx.Instance.EnsureFileInfo(fileId);
			}

			return fileInfo != null;
		}

		public void DoTest2(Caliburn.Micro.ActionExecutionContext xx)
		{
			
		}
		public void DoTest3(object? gridElement, object? dataContext, object? ea, object? view)
		{
		}
	}
}
