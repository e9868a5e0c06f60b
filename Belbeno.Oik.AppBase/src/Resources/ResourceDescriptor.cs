/*
 * Identifies a resource by a type code and an id, with an optional ResourceKey, and round-trips
 * the pair through a "type|id" text form that omits the AppResource code. Create takes the id and
 * key from a property expression. CreateFromBrushes records only the id under KnownColorBrush.
 * Equality compares the type code and the id, ignoring case. EnrichOneAnother copies a missing key
 * between equal descriptors.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using Tin.Core.Services;

namespace AppBaseNs.Resources;

public class ResourceDescriptor
{
    /// <summary>
    /// The id comes from GetPropertyName and the key from compiling and invoking the expression,
    /// which is recompiled on every call.
    /// </summary>
    public static ResourceDescriptor Create<TProperty>(Expression<Func<TProperty>> expression)
        where TProperty : ResourceKey
    {
        string resourceId = expression.GetPropertyName();

        TProperty resourceKey = expression.Compile().Invoke();
        return new ResourceDescriptor(ResourceDescriptorTypes.AppResource, resourceId) { ResourceKey = resourceKey };
    }

    /// <summary>
    /// Only the id is kept; the brush is never evaluated and ResourceKey stays null.
    /// </summary>
    public static ResourceDescriptor CreateFromBrushes<TProperty>(Expression<Func<TProperty>> expression)
        where TProperty : Brush
    {
        string resourceId = expression.GetPropertyName();
        return new ResourceDescriptor(ResourceDescriptorTypes.KnownColorBrush, resourceId);
    }


    /// <summary>
    /// Returns null for null or empty text. The id is the last segment and the type the first:
    /// "5|Foo" gives type 5 and id "Foo", " Foo " gives an AppResource "Foo", and "5|x|Foo" ignores
    /// "x". A non-numeric first segment makes Int32.Parse throw FormatException.
    /// </summary>
    public static ResourceDescriptor Parse(string text)
    {
        if (String.IsNullOrEmpty(text))
            return default;
        string[] parts = text.Split('|');
        if (parts.Length <= 0)
            return default;
        string resourceId = parts[^1];
        if (String.IsNullOrEmpty(resourceId))
            return default;
        resourceId = resourceId.Trim();
        int type = ResourceDescriptorTypes.AppResource;
        if (parts.Length > 1)
            type = Int32.Parse(parts[0]);
        return new ResourceDescriptor(type, resourceId);
    }

    /// <summary>
    /// Inverse of Parse: AppResource writes the bare id, other types write "type|id", such as
    /// "5|Foo". ResourceKey is not written, so a round trip loses it.
    /// </summary>
    public string SerializeToString()
    {
        if (DescriptorType == ResourceDescriptorTypes.AppResource)
            return ResourceId;
        return $"{DescriptorType}|{ResourceId}";
    }


    #region Свойства

    public int DescriptorType { get; }
    public string ResourceId { get; }
    public ResourceKey ResourceKey { get; set; }
    public virtual string Presentation => ResourceId;

    #endregion

    #region Конструктор

    public ResourceDescriptor(string resourceId)
    {
        ArgumentException.ThrowIfNullOrEmpty(resourceId);
        DescriptorType = ResourceDescriptorTypes.AppResource;
        ResourceId = resourceId;
    }

    public ResourceDescriptor(int descriptorType, string resourceId)
    {
        ArgumentException.ThrowIfNullOrEmpty(resourceId);
        DescriptorType = descriptorType;
        ResourceId = resourceId;
    }

    public override string ToString()
    {
        return Presentation;
    }

    #endregion


    /// <summary>
    /// Hashes only the id, ignoring case, which stays consistent with Equals. Descriptors sharing
    /// an id but not a type collide yet compare unequal.
    /// </summary>
    public override int GetHashCode()
    {
        return StringComparer.OrdinalIgnoreCase.GetHashCode(ResourceId);
    }

    public override bool Equals(object obj)
    {
        if (obj is ResourceDescriptor descriptor)
            return Equals(descriptor);
        return false;
    }

    public bool Equals(ResourceDescriptor other)
    {
        if (other == null)
            return false;
        return DescriptorType == other.DescriptorType &&
               String.Equals(ResourceId, other.ResourceId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Acts only on equal descriptors. If this one has no key, it takes the other's, possibly null.
    /// Otherwise it gives its key to the other when that one lacks it. Two set keys stay untouched.
    /// </summary>
    public void EnrichOneAnother(ResourceDescriptor other)
    {
        if (!Equals(other))
            return;
        if (ResourceKey == null)
        {
            ResourceKey = other.ResourceKey;
            return;
        }

        if (other.ResourceKey == null)
            other.ResourceKey = ResourceKey;
    }
}
