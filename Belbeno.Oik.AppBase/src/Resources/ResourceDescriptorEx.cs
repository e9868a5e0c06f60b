/*
 * Adds descriptive and resolved data to a descriptor. Presentation, and so ToString, shows
 * DisplayName when set and falls back to ResourceId. The sample constructor copies type, id and
 * key but no added properties, and inherited equality ignores them.
 */
namespace AppBaseNs.Resources;

public class ResourceDescriptorEx : ResourceDescriptor
{
    #region Свойства

    public Type ResourceType { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public Type TargetType { get; set; }
    public object ResolvedResource { get; set; }

    public override string Presentation
    {
        get
        {
            if (String.IsNullOrEmpty(DisplayName))
                return ResourceId;
            return DisplayName;
        }
    }

    #endregion

    #region Конструктор

    public ResourceDescriptorEx(int descriptorType, string resourceId) : base(descriptorType, resourceId)
    {
    }

    public ResourceDescriptorEx(ResourceDescriptor sample) : base(sample.DescriptorType, sample.ResourceId)
    {
        ResourceKey = sample.ResourceKey;
    }

    #endregion
}
