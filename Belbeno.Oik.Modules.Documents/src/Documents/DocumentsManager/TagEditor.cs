/*
 * MEF-exported editor for EditableTag; the NonShared policy gives each import its own editor
 * instance.
 */
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using AppBaseNs.Ui.Editors;
using System.Runtime.CompilerServices;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager
{
	[Export(typeof(ITagEditor))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class TagEditor : EditorBase<EditableTag>, ITagEditor
	{
		protected override void OnBaseCreated()
		{
			base.OnBaseCreated();
			// Runs after the base hook, so TagEditorView is the view applied last.
			OverrideViewType(typeof(TagEditorView));
		}
	}
}
