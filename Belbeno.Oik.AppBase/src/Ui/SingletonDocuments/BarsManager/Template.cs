/*
 * Presents one bar template as a row tied to its owning list's commands, with its data copied from
 * a DTO. Unlocked rows get all four commands, while locked rows get only the build command and the
 * others stay null.
 */
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using Caliburn.Micro;

namespace AppBaseNs.Ui.SingletonDocuments.BarsManager;

/// <summary>The template list a row belongs to (either generation of it): its rows and the row commands.</summary>
public interface ITemplateOwner
{
    BindableCollection<Template> Templates { get; }
    ICommand TemplateRemoveCommand { get; }
    ICommand TemplateUpCommand { get; }
    ICommand TemplateDownCommand { get; }
    ICommand TemplateBuildBarCommand { get; }
}

public class Template : BarsTemplate
{
    private readonly ITemplateOwner _owner;
    
    public ICommand? RemoveCommand { get; }
    public ICommand? UpCommand { get; }
    public ICommand? DownCommand { get; }
    public ICommand? BuildBarCommand { get; }

    public Template(ITemplateOwner owner, BarsTemplateDto dto)
    {
        _owner = owner;
        // Has to run before the IsLocked check, which reads the copied value.
        dto.CopyTo(this);
        BuildBarCommand = _owner.TemplateBuildBarCommand;
        if (!IsLocked)
        {
            RemoveCommand = _owner.TemplateRemoveCommand;
            UpCommand = _owner.TemplateUpCommand;
            DownCommand = _owner.TemplateDownCommand;
        }
    }

    /// <summary>
    /// A row can move up only if it is unlocked, not first, and the row above is unlocked too;
    /// since IsLocked is false by then, the comparison requires an unlocked neighbour.
    /// </summary>
    public bool CanMoveUp()
    {
        if (IsLocked)
        {
            return false;
        }
        var index = _owner.Templates.IndexOf(this);
        if (index < 1)
        {
            return false;
        }
        return _owner.Templates[index-1].IsLocked == IsLocked;
    }

    /// <summary>
    /// Same rule downward: the last row, or a row followed by a locked one, cannot move.
    /// </summary>
    public bool CanMoveDown()
    {
        if (IsLocked)
        {
            return false;
        }
        var index = _owner.Templates.IndexOf(this);
        if (index == _owner.Templates.Count - 1)
        {
            return false;
        }
        return _owner.Templates[index + 1].IsLocked == IsLocked;
    }
}
