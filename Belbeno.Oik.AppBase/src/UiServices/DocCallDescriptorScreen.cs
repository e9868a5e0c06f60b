/*
 * A screen that shows a DocCallDescriptor as a single line of text and lets the user clear it,
 * paste it from the clipboard or, through its view, type it in. Configure must supply the
 * descriptor before any command runs, because Apply and UpdatePresentation write to and read from
 * it. Each change goes through Apply, which refreshes Presentation.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;
using Tin.Core.Commands;


namespace AppBaseNs.UiServices
{
	public class DocCallDescriptorScreen : InnerScreen
	{
		private DocCallDescriptor _descriptor;
		private string _presentation;
		private DocCallDescriptorView _view;


		public DocCallDescriptor Descriptor => _descriptor;

		public string Presentation { get => _presentation; set => base.SetPropertyValue(ref _presentation, value); }

		public bool AllowManualInput { get; private set; }

		public ICommand PasteCommand { get; }

		public ICommand ClearCommand { get; }


		public DocCallDescriptorScreen(bool allowManualInput = false)
		{
			AllowManualInput = allowManualInput;
			OverrideViewType(typeof(DocCallDescriptorView));

			// Clearing both keys makes Presentation null.
			ClearCommand = new RelayCommand(p =>
			{
				Apply(null, null);
			});

			PasteCommand = new RelayCommand(p =>
			{
				var data = Clipboard.GetDataObject();
				if (data == null)
					return;
				// The FactoryId format is required and must deserialize, otherwise the paste does
				// nothing; DocId is optional and stays null when it is absent.
				if (!data.GetDataPresent(AppDataFormats.FactoryId))
					return;
                if (!VarKey.TryDeserialize(data.GetData(AppDataFormats.FactoryId) as string, out var factoryId, false))
					return;

				VarKey docId = null;
				if (data.GetDataPresent(AppDataFormats.DocId))
                    VarKey.TryDeserialize(data.GetData(AppDataFormats.DocId) as string, out docId, false);
				Apply(factoryId, docId);
			}, p =>
			{
				// The command is enabled only while the clipboard holds the DocCallDescriptor
				// format.
				return Clipboard.ContainsData(AppDataFormats.DocCallDescriptor);
			});
		}

		public void Configure(DocCallDescriptor descriptor)
		{
			_descriptor = descriptor;
			UpdatePresentation();
		}

		protected override void OnViewAttached(object view, object context)
		{
			// Only one view may be attached. A different view after the first throws, and a view
			// that is not a DocCallDescriptorView throws ArgumentNullException.
			if (_view != null)
			{
				if (view != _view)
				{
					throw new SystemException("ERROR");
				}
			}
			_view = view as DocCallDescriptorView;
			ArgumentNullException.ThrowIfNull(_view, nameof(DocCallDescriptorView));
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			_view.OnModelLoaded(this);
		}

		public override object GetView(object context = null)
		{
			return _view ?? base.GetView(context);
		}

		public void Apply(VarKey factoryId, VarKey docId)
		{
			_descriptor.FactoryId = factoryId;
			_descriptor.DocId = docId;
			UpdatePresentation();
		}

		public void UpdatePresentation()
		{
			var factoryId = _descriptor.FactoryId;
			var docId = _descriptor.DocId;

			if (VarKey.IsNull(factoryId))
			{
				Presentation = null;
				return;
			}

			// Falls back to the serialized key when the factory is not found. A DocId is appended
			// as ", DocId = ..." when one is set.
			var factoryName = Infr.RegularDocFactoryService.FindFactory(factoryId)?.FactoryName
			                  ?? factoryId.SerializeToString();

			if (!VarKey.IsNull(docId))
				factoryName += $", DocId = {docId.SerializeToString()}";

			Presentation = factoryName;
		}
	}
}
