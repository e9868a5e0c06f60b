/*
 * Code-behind for the atom editor's view, implementing IDialogSupport with constant answers.
 * IsNoExitByOk, HasErrors and ShowException all return false, and OnOkBegin is empty, so the view
 * adds no checks of its own to the dialog. The button click and key handlers contain no code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AppBaseNs.Interfaces;
using AppBaseNs.Ui;

namespace Belbeno.Oik.Modules.Map.Editors {
    internal partial class AtomEditorView
        : UserControl, IDialogSupport {
        public AtomEditorView() {
            InitializeComponent();
        }

        public bool IsNoExitByOk {
            get { return false; }
        }

        public void OnOkBegin() {
        }

        public bool HasErrors() {
            return false;
        }

        public bool ShowException(Exception exception) {
            return false;
        }

        private void ButtonCancel_OnClick(
            object sender,
            RoutedEventArgs e
        ) {
        }

        private void ButtonOk_OnClick(
            object sender,
            RoutedEventArgs e
        ) {
        }

        private void ButtonCancel_OnKeyDown(
            object sender,
            KeyEventArgs e
        ) {
        }

        private void ButtonOk_OnKeyDown(
            object sender,
            KeyEventArgs e
        ) {
        }
    }
}
