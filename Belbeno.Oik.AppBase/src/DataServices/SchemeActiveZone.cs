/*
 * Describes a named zone on a scheme with an action type, a payload string and a target scheme id.
 */
namespace AppBaseNs.DataServices {
	public class SchemeActiveZone {
		public int Id { get; set; }
		public int SchemeId { get; set; }
		public string Name { get; set; }
		public SchemeActiveZoneActionType ActionType { get; set; }
		public string Data { get; set; }
		public int ActionSchemeId { get; set; }
	}
}
