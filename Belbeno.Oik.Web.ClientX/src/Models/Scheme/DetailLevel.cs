/*
 * Immutable detail level whose constructor turns a missing minimum scale into 0 and a missing
 * hidden flag into false.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Scheme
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
