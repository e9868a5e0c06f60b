using System;

namespace Belbeno.Oik.Modules.Documents.Data;

/// <summary>
/// Базовый класс тэга
/// </summary>
internal abstract class Tag(Guid id, string name) : ObjectBase(id, name)
{
    /// <summary>
    /// Only IsTop is mutable. IsAuto is fixed per subclass, and IsCustom is always its inverse.
    /// </summary>
    private bool _isTop;

    /// <summary>
    /// Автоматический?
    /// </summary>
    public virtual bool IsAuto => false;

    /// <summary>
    /// Пользовательский?
    /// </summary>
    public bool IsCustom => !IsAuto;

    /// <summary>
    /// Закреплен
    /// </summary>
    public bool IsTop
    {
        get => _isTop;
        set
        {
            if (_isTop == value) return;
            _isTop = value;
            OnPropertyChanged(nameof(IsTop));
        }
    }
}
