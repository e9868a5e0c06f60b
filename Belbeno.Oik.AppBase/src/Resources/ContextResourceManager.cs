/*
 * Keeps one lazily created set of numbered context resource dictionaries for the whole process,
 * loading each XAML dictionary on first request and caching it by index. Valid indexes run from 0
 * to MaxIndex. GetValidIndex clamps any index into that range, and GetNames gives a display name
 * for each index, optionally preceded by -1.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace AppBaseNs.Resources;

/// <summary>
/// Контекстные ресурсы
/// </summary>
public sealed class ContextResourceManager : IContextResourceManager
{
    /// <summary>
    /// The instance is created on first access, and the private constructor makes this the only way
    /// to obtain one.
    /// </summary>
    public static ContextResourceManager Instance => _instance ?? (_instance = new ContextResourceManager());

    public static void Clear()
    {
        // Dropping cached dictionaries makes later lookups reload them from XAML, and nothing
        // happens if no instance exists yet.
        _instance?._map.Clear();
    }
    
    /// <summary>
    /// With MaxIndex 8 this is 9, covering indexes 0 through 8.
    /// </summary>
    public int Count => MaxIndex + 1;

    public ResourceDictionary TryGetDictionary(int index)
    {
        if (index < 0 || index >= Count)
        {
            return null;
        }
        
        if (_map.TryGetValue(index, out var result))
        {
            return result;
        }

        // Index 3 builds the relative path ".../ContextResources/R3.xaml", and the cast expects
        // the XAML root to be a ResourceDictionary.
        result = (ResourceDictionary)Application.LoadComponent(new(string.Concat("/Belbeno.Oik.AppBase;component/Resources/ContextResources/R", index, ".xaml"), UriKind.Relative));
        
        _map[index] = result;

        return result;
    }

    public int GetValidIndex(int index)
    {
        if (index < 0)
        {
            return 0;
        }

        // Example: -2 gives 0, 12 gives 8, and 5 stays 5.
        return index >= Count ? Count - 1 : index;
    }

    public IEnumerable<KeyValuePair<int, string>> GetNames(bool includeEmpty)
    {
        if (includeEmpty)
        {
            // -1 lies outside the valid range, so TryGetDictionary returns null for it.
            yield return new(-1, "Как на странице");
        }
        
        yield return new (0, "Без фона, черный текст");
        yield return new (1, "Без фона, белый текст");
        yield return new (2, "Белый фон, черный текст");
        yield return new (3, "Чёрный фон, белый текст");
        yield return new (4, "Синий фон, белый текст");
        yield return new (5, "Без фона, зеленый текст");
        yield return new (6, "Чёрный фон, зеленый текст");
        yield return new (7, "Без фона, жёлтый текст");
        yield return new (8, "Чёрный фон, жёлтый текст");
    }

    private ContextResourceManager() { }
    private readonly Dictionary<int, ResourceDictionary> _map = new (4);
    
    private static ContextResourceManager? _instance;

    private const int MaxIndex = 8;
}
