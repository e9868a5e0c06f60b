namespace AppBaseNs.InfrastructureNs
{
    /// <summary>
    /// Bytes kept in memory combined with a key (each byte with the key's byte at its position,
    /// cyclically): Encode and Decode are the same step, Clone keeps the stored form.
    /// </summary>
    public sealed class ChunkedBytes
    {
        private readonly byte[] _data;

        public ChunkedBytes(byte[] data)
        {
            _data = data;
        }

        public ChunkedBytes Clone() => new((byte[])_data.Clone());

        public ChunkedBytes Encode(byte[] key)
        {
            for (var i = 0; i < _data.Length; i++)
                _data[i] ^= key[i % key.Length];
            return this;
        }

        public ChunkedBytes Decode(byte[] key) => Encode(key);

        public byte[] GetData() => _data;
    }
}
