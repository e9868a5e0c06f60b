namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>The members of Tob the scheme module (021) calls.</summary>
    public partial class Tob
    {
        /// <summary>The object's address as a tuple (scheme, type, object).</summary>
        public (int, int, int) GetTupleInt() => (Scheme, Type, Object);
    }
}
