/*
 * Carries one file record's fields: id, content type, name, owner, sort order, lock flag and XML
 * and JSON payloads.
 */
namespace AppBaseNs.DataServices {
	public class DbFileDto {
		public System.Guid Id { get; set; }
		public short ContentType { get; set; }
		public string Name { get; set; }
		public int OwnerId { get; set; }
		public int OrderIx { get; set; }
		public bool IsLocked { get; set; }
		public string XmlContent { get; set; }
		public string Json1 { get; set; }
	}
}
