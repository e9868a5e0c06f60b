/*
 * Forms a catalog tree of schemes. Folders and files share id, name and parent id; folders add a
 * user id and child items, and files add a JSON body.
 */
using System.Collections.Generic;

namespace AppBaseNs.DataServices {
	public class SchemeCatalogItemDto {
		public int Id { get; set; }
		public string Name { get; set; }
		public int ParentId { get; set; }
	}

	public class SchemeFolderDto : SchemeCatalogItemDto {
		public int UserId { get; set; }
		public IList<SchemeCatalogItemDto> Children { get; set; }
	}
	public class SchemeFileDto : SchemeCatalogItemDto {
		public string Json { get; set; }
	}
}
