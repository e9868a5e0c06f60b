/*
 * Non-shared MEF part attached to a grid through IGetAssociations; assigning the grid resolves its
 * settings file once, and three commands save, apply or remove grid settings against that file.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Tin.Core.Commands;

namespace AppBaseNs.UiServices
{
	[Export("GridExtraModel")]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class GridExtraModel : IGetAssociations
	{
		private RadGridView? _gridElement;
		private IsolatedStorageFileInfo? _fileInfo;

		void IGetAssociations.SetAssociation(object associatedObject)
		{
			if (associatedObject is RadGridView radGridView) GridElement = radGridView;
		}

		public RadGridView? GridElement
		{
			get => _gridElement;
			set
			{
				// A null or identical grid is ignored, so the previous grid and file info stay.
				if (Equals(value, _gridElement)) return;
				if (value != null)
				{
					_gridElement = value;
					// Cleared before the lookup so a grid without a file id keeps no file info
					// from an earlier grid.
					_fileInfo = null;

					var fileId = WpfHelper.GetFileId(_gridElement);
					if (!String.IsNullOrEmpty(fileId))
					{
						_fileInfo = IsolatedStorageXxx.Instance.EnsureFileInfo(fileId);
					}
				}
			}
		}

		public ICommand SaveCurrentSettingsCommand { get; }

		public ICommand ApplySavedSettingsCommand { get; }

		public ICommand RemoveSavedSettingsCommand { get; }

		[ImportingConstructor]
		public GridExtraModel()
		{
			SaveCurrentSettingsCommand = new RelayCommand(p =>
				{
					if (_fileInfo == null) return;
					if (IsolatedStorageXxx.Instance.SaveToStorage(_gridElement, _fileInfo))
						MessageBox.Show("Настройки сохранены");
					// The requery lets apply and remove re-check whether the file now exists.
					CommandManager.InvalidateRequerySuggested();
				}
			);

			ApplySavedSettingsCommand = new RelayCommand(p =>
				{
					if (_fileInfo == null) return;
					IsolatedStorageXxx.Instance.LoadFromStorage(_gridElement, _fileInfo);
				},
				p => _fileInfo != null && _fileInfo.IsFileExists
			);

			RemoveSavedSettingsCommand = new RelayCommand(p =>
				{
					if (_fileInfo == null) return;
					if (IsolatedStorageXxx.Instance.DeleteFromStorage(_fileInfo))
						MessageBox.Show("Настройки удалены");
					CommandManager.InvalidateRequerySuggested();
				},
				p => _fileInfo != null && _fileInfo.IsFileExists
			);
		}
	}
}
