/*
 * Screen model that edits an address held in an EditableTma, exposing it both as a structure and
 * as text, with commands to edit it in a modal dialog or paste it. Setting either form writes
 * through to the Tma and calls Refresh, so the bindings for both forms update. Tma must be set,
 * through the constructor or Configure, before any property or command is used, because they all
 * dereference it. Focus requests made before the view exists are stored and applied in
 * OnViewLoaded.
 */
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Tin.Core.Commands;


// ReSharper disable once CheckNamespace
namespace AppBaseNs.UiServices
{
	public class TmaScreen : InnerScreen
	{
		public EditableTma Tma { get; private set; }

		public bool IsNullInputAllowed => Tma.IsNullInputAllowed;

		public ICommand EditCommand { get; }

		public ICommand PasteCommand { get; }

		public bool PasteCommandVisible { get; set; }

		public bool ChooseCommandVisible { get; set; }


		protected TmaScreenView View => base.View as TmaScreenView;


		public TmaScreen(EditableTma tma = null)
		{
			Tma    = tma;

			PasteCommandVisible  = true;
			ChooseCommandVisible = true;

			OverrideViewType(typeof(TmaScreenView));

			EditCommand = new RelayCommand(p =>
			{
				// The modal editor's callback assigns the chosen structure and returns true to
				// accept it.
				Infr.EditTmaModal(Tma.RestrictToTmaType, Tma.GetData(), null, tmaStruct =>
				{
					AsStruct = tmaStruct;
					return true;
				});
			});

			PasteCommand = new RelayCommand(p =>
			{
				AsText = Clipboard.GetText();
			}, p =>
			{
				// Paste is enabled only when the clipboard text validates for the restricted
				// address type.
				return Clipboard.ContainsText() && TmaStruct.ValidateText(Tma.RestrictToTmaType, Clipboard.GetText());
			});
		}


		public void Configure(EditableTma tma)
		{
			Tma = tma;
		}


		protected override void OnViewLoaded(object view)
		{
			View?.OnModelLoaded(this);

			// Undefined1 marks "no pending focus request".
			if (_orderedInputState != TextBoxState.Undefined1)
			{
				View?.SetFocus(_orderedInputState);
				_orderedInputState = TextBoxState.Undefined1;
			}
		}


		public TmaStruct AsStruct
		{
			get
			{
				return Tma.GetData();

			}
			set
			{
				Tma.SetData(value, false);

                Refresh();
			}
		}

		public string AsText
		{
			get
			{
				return Tma.TmaString;
			}
			set
			{
				Tma.TmaString = value;

				Refresh();
			}
		}


		private TextBoxState _orderedInputState;

		public void SetFocus(TextBoxState newState)
		{
			// A caller's Undefined1 is mapped to Undefined2 so that the request is not mistaken
			// for "nothing pending".
			if (newState == TextBoxState.Undefined1)
			{
				newState = TextBoxState.Undefined2;
			}

			if (View == null)
			{
				_orderedInputState = newState;
			}
			else
			{
				View?.SetFocus(newState);
			}
		}
	}
}
