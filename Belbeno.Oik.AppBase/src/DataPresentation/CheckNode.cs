using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Tin.Core;


namespace AppBaseNs.DataPresentation;

/// <summary>
/// Tri-state check tree: checking a node pushes the state down to its children and recomputes every
/// ancestor, null meaning mixed.
/// </summary>
public class CheckNode : ModelBase
{
    private bool _reentrancyCheck;
    private CheckNode? _parentNode;
    private BindableCollection<CheckNode>? _subNodes;

    #region Свойства, учавствующие в связывании

    /// <summary>
    /// Created on first access, so reading SubNodes on a leaf allocates an empty collection;
    /// HasSubNodes reads the field to avoid that.
    /// </summary>
    public BindableCollection<CheckNode> SubNodes => _subNodes ?? (_subNodes = new BindableCollection<CheckNode>());

    public bool HasSubNodes => _subNodes != null && _subNodes.Count > 0;

    public CheckNode? ParentNode => _parentNode;

    public string Name { get; set; }

    public int Id { get; set; }

    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            if (_isChecked == value) return;
            // While this node is updating its children, a child recomputing its parent tries to
            // set this node again; the flag drops that nested set so the new value is not
            // overwritten by a half-updated state.
            if (_reentrancyCheck) return;
            
            _reentrancyCheck = true;
            _isChecked = value;
            UpdateCheckState();
            NotifyOfPropertyChange(nameof(IsChecked));
            _reentrancyCheck = false;
        }
    }

    #endregion
    
    private bool? _isChecked = false;

    #region Constructor

    public CheckNode(CheckNode? parent = null)
    {
        _parentNode = parent;
    }

    #endregion

    /// <summary>
    /// Hash depends only on Id while Equals is not overridden, so two nodes with the same Id still
    /// compare unequal.
    /// </summary>
    public override int GetHashCode() => Id;

    #region Автоматическое изменение IsChecked в узле и его родителе

    /// <summary>
    /// Если узел, для которого был изменен IsChecked, не является листовым, 
    /// то вызываем метод сдвига состояния вниз.
    /// Также вызываем метод поиска состояния вверх, который запустит метод выполенения сдвига состояния вверх
    /// </summary>
    private void UpdateCheckState()
    {
        UpdateChildrenCheckState();

        if (_parentNode != null)
        {
            var parentCheckState = _parentNode.DetermineCheckState();
            // Setting the parent through the property makes the change climb all the way to the
            // root.
            _parentNode.IsChecked = parentCheckState;
        }
    }

    /// <summary>
    /// Заполнение состояний отмеченных дочерних узлов в соответствии с состоянием текущего узла
    /// </summary>
    private void UpdateChildrenCheckState()
    {
        // A null state means mixed, which gives children nothing to copy, so they keep their own
        // states.
        if (!IsChecked.HasValue || _subNodes == null) return;

        foreach (var childNode in SubNodes)
        {
            childNode.IsChecked = IsChecked;
        }
    }

    /// <summary>
    /// Определение общего состояния IsChecked всех дочерних узлов
    /// </summary>
    private bool? DetermineCheckState()
    {
        // A node without a child collection reports mixed; an empty collection reports true, since
        // both counts equal zero and the first test wins.
        if (_subNodes == null) return null;
        if (SubNodes.Count(x => x.IsChecked == true) == SubNodes.Count) return true;
        if (SubNodes.Count(x => x.IsChecked == false) == SubNodes.Count) return false;
        return null;
    }

    #endregion

    #region Методы создания вложенных узлов

    public bool TryGetSubNode(int id, out CheckNode? node)
    {
        node = null;

        if (_subNodes == null)
        {
            return false;
        }

        // Searches direct children only and returns the first with a matching Id; duplicates are
        // not rejected.
        node = _subNodes.FirstOrDefault(it => it.Id == id);
        return node != null;
    }

    /// <summary>
    /// Добавлениев коллекцию SubNodes текущего узла с указанием родительского узла (this)
    /// </summary>
    public CheckNode? AddSubNode(int id, string name)
    {
        CheckNode childNode = new CheckNode(this) { Id = id, Name = name };
        SubNodes.Add(childNode);
        return childNode;
    }

    public CheckNode? AddSubNode(CheckNode node)
    {
        if (node == null)
        {
            return null;
        }

        // Re-parenting does not remove the node from its former parent's collection.
        node._parentNode = this;
        SubNodes.Add(node);
        return node;
    }

    public void AddSubNodes(IEnumerable<CheckNode>? nodes)
    {
        if (nodes == null)
        {
            return;
        }

        var nodeList = nodes.ToList();
        foreach (var node in nodeList)
        {
            node._parentNode = this;
        }

        // The sequence is enumerated once, so the same nodes receive the parent assignment and
        // are added.
        SubNodes.AddRange(nodeList);
    }

    #endregion

    /// <summary>
    /// Возвращает true, если все переданные узлы имеют одинаковое определённое состояние IsChecked.
    /// Если ни одна строка не выбрана, возвращает true.
    /// Если узлы имеют разное или неопределённое состояние IsChecked, возвращает false. 
    /// </summary>
    public static bool IsAllTheSameOfCheck(IList<CheckNode>? items)
    {
        if (items == null || items.Count == 0)
        {
            return true;
        }

        // A single node counts as the same only if its state is definite; a mixed node gives
        // false.
        if (items.Count == 1)
        {
            return items[0].IsChecked != null;
        }
        
        if (items[0].IsChecked == null)
            return false;
        var value = items[0].IsChecked!.Value;
        for (int i = 1; i < items.Count; i++)
        {
            if (items[i].IsChecked != value)
            {
                return false;
            }
        }

        return true;
    }
}
