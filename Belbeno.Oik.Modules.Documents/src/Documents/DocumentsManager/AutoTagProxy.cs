/*
 * Wraps an automatic tag for the documents manager, exposing it through a typed Data property.
 */
namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager
{
	using Belbeno.Oik.Modules.Documents.Data;

	internal class AutoTagProxy : TagProxy
	{
		public new AutoTag Data => (AutoTag)base.Data;


		public AutoTagProxy(DocumentsManagerViewModel owner, AutoTag tag)
			: base(owner, tag)
		{
		}
	}
}
