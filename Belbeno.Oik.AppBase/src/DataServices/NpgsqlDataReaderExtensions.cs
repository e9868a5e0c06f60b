using Npgsql;

namespace AppBaseNs.DataServices
{
    public static partial class NpgsqlDataReaderExtensions
    {
        /// <summary>The whole binary (bytea) value of the column; null for SQL NULL.</summary>
        public static byte[] GetAllBytes(this NpgsqlDataReader reader, int ordinal)
            => reader.IsDBNull(ordinal) ? null : reader.GetFieldValue<byte[]>(ordinal);
    }
}
