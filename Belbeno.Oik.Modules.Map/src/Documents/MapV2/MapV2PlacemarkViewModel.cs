/*
 * Presents one map placemark in an overlay dialog that closes on an outside click, with its
 * bindings sorted into seven bindable lists and actions for each entry. Call SetOwner before any
 * action that uses the owner, such as the clipboard copies and the document, equipment and scheme
 * openers. SetInput replaces the placemark and rebuilds every list from placemark.Bindings, so
 * calling it again does not pile up stale rows. Tag actions pass the tag's TmAddr to the shell or
 * the analog service. Document and equipment actions parse a Guid back out of the binding's value.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.V2Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2
{
    [Export(typeof(IMapV2Placemark))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MapV2PlacemarkViewModel : Document, IMapV2Placemark
	{
		private readonly IInfrastructure _infr;
		private readonly IShell _shell;
		private readonly ITmAnalogService _tmAnalogService;
		private IMapV2Document _owner;
		private MapPlacemark placemark;

		public override DialogOptions GetDialogOptions()
		{
			return new DialogOptions(DialogHeaderType.Overlay)
			{
				CloseWhenClickOutside = true
			};
		}

		public MapPlacemark Placemark
		{
			get => placemark;
			private set
			{
				// The Equals check skips the change notification when the same or an equal
				// placemark is assigned again.
				if (Equals(placemark, value))
					return;

				placemark = value;
				OnPropertyChanged(nameof(Placemark));
			}
		}

		public IObservableCollection<BindingNameValue> TechParams { get; } = new BindableCollection<BindingNameValue>();

		public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();

		public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();

		public IObservableCollection<TmAccum> Accums { get; } = new BindableCollection<TmAccum>();

		public IObservableCollection<BindingNameValue> Documents { get; } = new BindableCollection<BindingNameValue>();

		public IObservableCollection<BindingNameValue> Equipment { get; } = new BindableCollection<BindingNameValue>();

		public IObservableCollection<BindingNameValue> Processes { get; } = new BindableCollection<BindingNameValue>();

		[ImportingConstructor]
		public MapV2PlacemarkViewModel(IInfrastructure infr, IShell shell, ITmAnalogService tmAnalogService)
		{
			_infr = infr;
			_shell = shell;
			_tmAnalogService = tmAnalogService;

			// The analog service receives this view model as its owner as soon as it is built,
			// before any input is set.
			_tmAnalogService.SetOwner(this);
		}

		public IMapV2Placemark SetOwner(IMapV2Document owner)
		{
			_owner = owner;
			return this;
		}

		/// <summary>
		/// The placemark must not be null, because its Bindings are read directly. The method
		/// returns this so calls can be chained after SetOwner.
		/// </summary>
		public IMapV2Placemark SetInput(MapPlacemark placemark)
		{
			Placemark = placemark;

			TechParams.Clear();
			Statuses.Clear();
			Analogs.Clear();
			Accums.Clear();

			Documents.Clear();
			Equipment.Clear();
			Processes.Clear();

			TechParams.AddRange(placemark.Bindings
				.Where(b => b.IsTechParam)
				.Select(b => new BindingNameValue(b.Name, b.Value)));

			// Each binding flagged as a TM tag lands in at most one of these three lists, chosen
			// by the tag's runtime type. OfType drops null tags and tags of any other type.
			Statuses.AddRange(placemark.Bindings.Where(b => b.IsTmTag).Select(b => b.TmTag).OfType<TmStatus>());
			Analogs.AddRange(placemark.Bindings.Where(b => b.IsTmTag).Select(b => b.TmTag).OfType<TmAnalog>());
			Accums.AddRange(placemark.Bindings.Where(b => b.IsTmTag).Select(b => b.TmTag).OfType<TmAccum>());

			// The id is stored as a string and turned back into a Guid by OpenDocumentInLocation.
			// The same round trip applies to Equipment and OpenEquipmentInLocation.
			this.Documents.AddRange(
				placemark.Bindings
					.Where(b => b.IsDocument)
					.Select(b => new BindingNameValue(b.Name, b.DocumentId.ToString()))
			);

			Equipment.AddRange(
				placemark.Bindings
					.Where(b => b.IsEquipment)
					.Select(b => new BindingNameValue(b.Name, b.EquipmentId.ToString()))
			);

			// Processes keep the raw value, which StartProcess later splits into a file path and
			// arguments.
			Processes.AddRange(
				placemark.Bindings
					.Where(b => b.IsProcess)
					.Select(b => new BindingNameValue(b.Name, b.Value))
			);

			return this;
		}

		public void CopyNameToClipboard(TmTag tmTag)
		{
			Clipboard.SetText(tmTag.Name);
			_owner.ShowToast($"Наименование \"{tmTag.Name}\" скопировано в буфер обмена");
		}

		public void CopyTmAddrToClipboard(TmTag tmTag)
		{
			// The address goes onto the clipboard as an application data object built by
			// AppDataFormats, not as plain text.
			Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
			_owner.ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
		}

		public async void OpenAlarms(TmAnalog tmAnalog)
		{
			await _tmAnalogService.OpenAlarms(tmAnalog);
		}

		public async void UpdateAnalogTechParameters(TmAnalog tmAnalog)
		{
			await _tmAnalogService.UpdateAnalogTechParameters(tmAnalog);
		}

		public async void AddToQuickList(TmTag tmTag)
		{
			await _shell.AddToQuickTmTagList(tmTag.TmAddr);
		}

		public void OpenEventsArchive(TmTag tmTag)
		{
			_shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);
		}

		public void OpenChart(TmTag tmTag)
		{
			_shell.OpenChartInNewTab(tmTag.TmAddr);
		}

		public async void OpenReport(TmTag tmTag)
		{
			await _shell.OpenReportInNewTab(tmTag.TmAddr);
		}

		public override async void OpenSchemeInLocation(DocumentOpenLocation location, TmTag tmTag)
		{
			await base.OpenSchemeInLocation(location, tmTag.TmAddr, _owner.TryGetWorkspaceHolder(),
				_owner.PrepareModalService());
		}

		public async void OpenDocumentInLocation(DocumentOpenLocation location, BindingNameValue binding)
		{
			// A value that is not a Guid, for example "abc", shows an error toast and nothing is
			// opened.
			if (!System.Guid.TryParse(binding.Value, out var id))
			{
				_owner.ShowToastError("Некорректный идентификатор документа");
				return;
			}

			// A false result from TryOpenDocumentInLocation is reported as the document missing
			// from the database, and the dialog stays open.
			if (!await TryOpenDocumentInLocation(location, id, DocumentType.Undefined, _owner.TryGetWorkspaceHolder(), _owner.PrepareModalService()))
			{
				_owner.ShowToastError("Ошибка: документ не найден в базе");
				return;
			}

			// Only a successful open in the ModalDialog location closes this dialog. The other
			// locations leave it open.
			if (location == DocumentOpenLocation.ModalDialog)
				TryClose(true);
		}

		public async void OpenEquipmentInLocation(DocumentOpenLocation location, BindingNameValue binding)
		{
			if (!System.Guid.TryParse(binding.Value, out var id))
			{
				_owner.ShowToastError("Некорректный идентификатор документа");
				return;
			}

			// The result of the open is not checked here, so for ModalDialog the dialog closes
			// once the awaited call returns.
			await OpenSchemeInLocation(location, id, _owner.TryGetWorkspaceHolder(), _owner.PrepareModalService());

			if (location == DocumentOpenLocation.ModalDialog)
				TryClose(true);
		}

		public void StartProcess(BindingNameValue binding)
		{
			// The value is split into a path and an argument part, and the argument part goes
			// through the infrastructure's ProcessServiceArguments before the process starts.
			var (path, serviceArguments) = ProcessUtil.SplitFilenameArguments(binding.Value);
			ProcessUtil.Start(path, _infr.ProcessServiceArguments(serviceArguments));
		}
	}
}
