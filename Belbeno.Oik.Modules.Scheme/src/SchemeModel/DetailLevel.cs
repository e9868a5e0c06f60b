/*
 * Holds one detail level's id, name, minimum scale and hidden flag; a missing scale becomes 0 and
 * a missing flag becomes false.
 */
namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public class DetailLevel
	{
		public int Id { get; }

		public string Name { get; }

		public float MinScale { get; }

		public bool IsHidden { get; }

		public DetailLevel(int id, string name, float? minScale, bool? isHidden)
		{
			Id = id;
			Name = name;

			MinScale = minScale ?? 0;
			IsHidden = isHidden ?? false;
		}
	}
}
