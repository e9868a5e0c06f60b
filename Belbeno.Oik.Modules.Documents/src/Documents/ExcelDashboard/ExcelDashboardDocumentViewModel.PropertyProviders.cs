/*
 * Holds the view model's bindable state: loading progress, load error text, the workbook shown,
 * Excel settings, print availability and the sheet protection flag. Each setter compares the new
 * value with the stored one and raises a change notification only when they differ.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboard;

partial class ExcelDashboardDocumentViewModel
{
	/// <summary>
	/// The document counts as initialised whenever it is not busy. IsBusy raises the change for
	/// IsInit as well.
	/// </summary>
	public bool IsInit => !IsBusy;

	public bool IsBusy
	{
		get => _IsBusy;
		set
		{
			if (_IsBusy == value) return;
			_IsBusy = value;
			OnPropertyChanged(() => IsInit);
			OnPropertyChanged();
		}
	}
	private bool _IsBusy;

	public string? BusyContent
	{
		get => _BusyContent;
		set
		{
			// Ordinal comparison makes a case-only change such as "a" to "A" raise a notification,
			// while null to null returns early.
			if (string.Equals(_BusyContent, value, StringComparison.Ordinal)) return;
			_BusyContent = value;
			OnPropertyChanged();
		}
	}
	private string? _BusyContent;

	public string? LoadErrorMessage
	{
		get => _LoadErrorMessage;
		set
		{
			if (string.Equals(_LoadErrorMessage, value, StringComparison.Ordinal)) return;
			_LoadErrorMessage = value;
			OnPropertyChanged();
		}
	}
	private string? _LoadErrorMessage;

	public Workbook? ActiveBook
	{
		get => _ActiveBook;
		// The constructor sets an empty workbook, and each successful load replaces it with the
		// scene's book. Protection, export and layout suspension all act on this value.
		set
		{
			if (Equals(_ActiveBook, value)) return;
			_ActiveBook = value;
			OnPropertyChanged();
		}
	}
	private Workbook? _ActiveBook;

	public ExcelSettings? ExcelSettings
	{
		get => _ExcelSettings;
		set
		{
			if (Equals(_ExcelSettings, value)) return;
			_ExcelSettings = value;
			OnPropertyChanged();
		}
	}
	private ExcelSettings? _ExcelSettings;

	/// <summary>
	/// This value is read from the infrastructure on each access and raises no notification, so
	/// bindings see a change only when they re-read it.
	/// </summary>
	public bool IsPrintAvailable => _infr.IsPrintAvailable;

	/// <summary>
	/// Protect and unprotect use this flag to avoid re-applying protection or history changes when
	/// called twice.
	/// </summary>
	public bool AreSheetsProtected
	{
		get => _IsProtected;
		set
		{
			if (_IsProtected == value) return;
			_IsProtected = value;
			OnPropertyChanged();
		}
	}
	private bool _IsProtected;
}
