/*
 * Maps VarKey image keys to URIs and converts URIs to and from text, with a Try variant for
 * deserialization.
 */
using System;

namespace AppBaseNs.Interfaces
{
    public interface IImageReferences
    {
        void Replace(VarKey imageKey, Uri uri);

        Uri TryGetUri(VarKey imageKey);

        string SerializeUri(VarKey imageKey);

        string SerializeUri(string name, string folder = null, string ext = null);

        bool TryDeserializeUri(string text, out Uri result);

        Uri DeserializeUri(string text);
    }
}
