namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardEdit
{
	public sealed partial class SchemePlacardEditViewModel
	{
		/// <summary>
		/// Guard of EditPlacard: the placard can be changed once a scale and a position are chosen
		/// (the same condition EditPlacard checks).
		/// </summary>
		public bool CanEditPlacard => PlacardScaleSelected != null && PlacardPositionSelected != null;
	}
}
