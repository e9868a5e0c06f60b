/*
 * Maps image keys to URIs and converts text separated by '|' into URIs. A string with one segment
 * is read as a serialized VarKey and resolved through the dictionary that Replace fills. A string
 * with two or more segments is trimmed into name, folder and an optional extension and passed to
 * ImageUri.GetBuiltinUri.
 */
using System;
using System.Collections.Generic;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Resources;

/// <summary>
/// Справочник путей к изображениям
/// </summary>
public class ImageReferences : IImageReferences
{
    public void Replace(VarKey imageKey, Uri uri)
    {
        // Removing first lets Replace overwrite an existing entry, where Add alone would throw on
        // a duplicate key.
        _uriDict.Remove(imageKey);
        _uriDict.Add(imageKey, uri);
    }

    public Uri? TryGetUri(VarKey imageKey)
    {
        return _uriDict.TryGetValue(imageKey, out var result) ? result : null;
    }
    
    public string SerializeUri(VarKey imageKey) => imageKey.SerializeToString();
    
    /// <summary>
    /// A null folder becomes an empty segment, and the extension segment is added only when ext is
    /// given.
    /// </summary>
    public string SerializeUri(string name, string? folder = null, string? ext = null)
        => ext is not null ? string.Join('|', folder, name, ext) : string.Join('|', folder, name);

    /// <summary>
    /// This returns false both when DeserializeUri throws and when it yields null, so callers need
    /// not catch.
    /// </summary>
    public bool TryDeserializeUri(string? text, out Uri? result)
    {
        result = default;

        try
        {
            result = DeserializeUri(text);

            return result is not null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public Uri? DeserializeUri(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }

        var array = text.Split('|');

        if (array.Length is 0)
        {
            return null;
        }
        
        if (array.Length is 1)
        {
            var varKey = VarKey.Deserialize(array[0], true);
    
            // Only keys registered through Replace resolve, and a null or unregistered key gives
            // null.
            return VarKey.IsNull(varKey) ? null : TryGetUri(varKey);
        }

        string? name = array[0];
        string? folder = array[1];

        if (folder is not null)
        {
            folder = folder.Trim();

            if (folder.Length == 0)
            {
                folder = null;
            }
        }

        // A blank second segment, as in "Save| ", returns null without calling ImageUri.
        if (folder is null)
        {
            return null;
        }

        if (name is not null)
        {
            name = name.Trim();

            if (name.Length == 0)
            {
                name = null;
            }
        }

        string? ext = null;

        // Only the third segment is read as the extension, and any further segments are ignored.
        if (array.Length > 2)
        {
            ext = array[2];
        }

        if (ext is not null)
        {
            ext = ext.Trim();

            if (ext.Length == 0)
            {
                ext = null;
            }
        }

        return ImageUri.GetBuiltinUri(folder, name, ext);
    }
    
    private readonly Dictionary<VarKey, Uri> _uriDict = new ();
}
