using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Documents.Models
{

    /// <summary>
    /// A tag is identified by its type and its case-insensitive name, and Popularity does not take
    /// part in equality.
    /// </summary>
    public class XxxDocumentTag
    {

        #region Свойства.

        public string Name { get; }

        public XxxDocumentTagType Type { get; }

        public int Popularity { get; private set; }

        public bool IsVisible { get; set; }

        public bool IsCustom => Type == XxxDocumentTagType.Custom;

        public bool IsAuto => Type == XxxDocumentTagType.Auto;

        #endregion


        #region Конструктор.

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="name">Название тэга.</param>
        /// <param name="type">Тип тэга.</param>
        private XxxDocumentTag(string name, XxxDocumentTagType type)
        {
            Name = name;
            Type = type;
            // A new tag starts at popularity 1, the floor DecreasePopularity keeps.
            Popularity = 1;
            IsVisible = true;
        }

        #endregion


        #region Методы.

        /// <summary>
        /// Создаёт пользовательский тэг.
        /// </summary>
        public static XxxDocumentTag CreateCustom(string name)
        {
            return new XxxDocumentTag(name, XxxDocumentTagType.Custom);
        }

        /// <summary>
        /// Создаёт автоматический тэг.
        /// </summary>
        public static XxxDocumentTag CreateAuto(string name)
        {
            return new XxxDocumentTag(name, XxxDocumentTagType.Auto);
        }

        public void IncreasePopularity()
        {
            Popularity += 1;
        }

        /// <summary>
        /// Popularity never drops below 1: a tag at 1 stays at 1.
        /// </summary>
        public void DecreasePopularity()
        {
            Popularity -= 1;
            if (Popularity < 1) Popularity = 1;
        }

        #endregion


        #region Проверка на равенства (Equals и GetHashCode).

        /// <summary>
        /// Any object that is not an XxxDocumentTag, including null, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as XxxDocumentTag);
        }

        /// <summary>
        /// Return true if the fields of the two could class are equal.
        /// </summary>
        public bool Equals(XxxDocumentTag comparison)
        {
            // If parameter is null, return false.
            if (ReferenceEquals(comparison, null))
                return false;

            // Optimization for a common success case.
            if (ReferenceEquals(this, comparison))
                return true;

            // If tag types are not the same, return false.
            if (Type != comparison.Type)
                return false;

            // Return true if the fields match.
            return Name.EqualsIgnoreCase(comparison.Name);
        }

        /// <summary>
        /// The hash uses Name without regard to case, as Equals does, so "Tag" and "tag" hash alike;
        /// Name and Type are get-only, so the hash is stable.
        /// </summary>
        public override int GetHashCode() 
            => (Type, Name?.ToUpperInvariant()).GetHashCode();

        #endregion

    }
}
