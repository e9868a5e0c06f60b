namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree1
{
  internal class T1Model : Tin.Core.ModelBase
  {
    private readonly CimBrowserViewModel _owner;
    private readonly AppBaseNs.Interfaces.IInfrastructure _infr;

    private Node? _selectedNode;
    ///<summary>Текущий выбранный узел.</summary>
    public Node? SelectedNode
    {
      get => _selectedNode;
      set
      {
        // Assigning the same node again raises no change notification.
        if (value == _selectedNode)
          return;

        _selectedNode = value;
        NotifyOfPropertyChange(nameof(SelectedNode));
      }
    }

    ///<summary>Обработчик события смены выбора.</summary>
    internal async Task OnSelectionChanged()
    {
      // When nothing is selected, null is passed on to the second tree.
      await _owner.Tree2_Show(_selectedNode?.Data);
    }

    ///<summary>
    ///Верхние узлы (подстанции и группы прочих объектов),
    ///которыми заполняется дерево.
    ///</summary>
    public Caliburn.Micro.IObservableCollection<Node> TopNodes { get; }
      = new Caliburn.Micro.BindableCollection<Node>();

    private readonly Dictionary<Guid, Node> _idNodeDict = new();

    ///<param name="owner">Владелец - представление всей вкладки.</param>
    ///<param name="infr">Инфраструктура приложения.</param>
    public T1Model(CimBrowserViewModel owner, AppBaseNs.Interfaces.IInfrastructure infr)
    {
      _owner = owner;
      _infr = infr;
    }

    public Task Initialize()
    {
      return Task.CompletedTask;
    }

    private void RegisterNode(Node node)
    {
      // If an id occurs twice, the first node registered keeps the entry, so TrySelectNode reaches
      // that node and never the later one.
      if (_idNodeDict.ContainsKey(node.Data.Resource.Id))
        return;

      _idNodeDict.Add(node.Data.Resource.Id, node);
    }

    public void Clear()
    {
      TopNodes.Clear();
      _idNodeDict.Clear();
    }

    public Task Load()
    {
      // Both the visible nodes and the id index are reset, so repeated loads neither duplicate
      // nodes nor keep ids of removed objects.
      Clear();

      var substations = new List<Cim.Data.Substation>();
      var containers = new List<Cim.Data.EquipmentContainerBase>();

      foreach (var container in _owner.CimDataContext.EquipmentContainers)
      {
        // Voltage levels and bays are skipped here because they are added under their substation
        // below. Null entries are dropped.
        if (container is Cim.Data.Substation substation)
          substations.Add(substation);
        else if (container is Cim.Data.VoltageLevel)
          continue;
        else if (container is Cim.Data.Bay)
          continue;
        else if (container is not null)
          containers.Add(container);
      }

      // Ordinal, case-sensitive order by name. Colours are given by sorted position, so sorting
      // must come before ApplyColors, or the colours would follow source order instead of the
      // visible order.
      substations.Sort((it1, it2) => string.Compare(it1.Resource.Name, it2.Resource.Name, StringComparison.Ordinal));
      containers.Sort((it1, it2) => string.Compare(it1.Resource.Name, it2.Resource.Name, StringComparison.Ordinal));

      ApplyColors(substations, containers);

      var topNodes = new List<Node>();

      foreach (var substation in substations)
      {
        var substationNode = new SubstationNode(this, substation);
        RegisterNode(substationNode);
        topNodes.Add(substationNode);

        // Voltage levels are added as children before the bays that hang directly on the
        // substation, so the latter always appear after them.
        foreach (var vL in substation.VoltageLevels)
        {
          var voltageLevelNode = new VoltageLevelNode(this, substationNode, vL);
          RegisterNode(voltageLevelNode);
          substationNode.AddVoltageLevelNode(voltageLevelNode);

          foreach (var bay in vL.Bays)
          {
            var bayNode = new BayNode(this, voltageLevelNode, bay);
            RegisterNode(bayNode);
            voltageLevelNode.AddBayNode(bayNode);
          }
        }

        foreach (var bay in substation.Bays)
        {
          var bayNode = new BayNode(this, substationNode, bay);
          RegisterNode(bayNode);
          substationNode.AddBayNode(bayNode);
        }
      }

      foreach (var container in containers)
      {
        var otherContainerNode = new OtherContainerNode(this, container);
        RegisterNode(otherContainerNode);
        topNodes.Add(otherContainerNode);
      }

      // The whole list is added in one call, after all children are attached, rather than node by
      // node.
      TopNodes.AddRange(topNodes);
      return Task.CompletedTask;
    }

    /// <summary>
    /// Writes colours into the CIM objects themselves, not into the nodes, so they stay on the data
    /// after the tree is cleared.
    /// </summary>
    private static void ApplyColors(
      IList<Cim.Data.Substation> substations,
      IList<Cim.Data.EquipmentContainerBase> containers)
    {
      for (int iSubstation = 0; iSubstation < substations.Count; iSubstation++)
      {
        var substation = substations[iSubstation];
        substation.Color = GetSubstationPaletteColor(iSubstation);
        for (int iVoltageLevel = 0; iVoltageLevel < substation.VoltageLevels.Count; iVoltageLevel++)
        {
          var voltageLevel = substation.VoltageLevels[iVoltageLevel];
          // A voltage level is coloured only while its alpha is 0. GetSubstationPaletteColor always
          // returns an opaque colour, so a colour already present is kept on every later Load.
          if (voltageLevel.Color.A == 0)
            voltageLevel.Color = GetSubstationPaletteColor(iVoltageLevel);
          for (int iBay = 0; iBay < voltageLevel.Bays.Count; iBay++)
          {
            voltageLevel.Bays[iBay].Color = GetSubstationPaletteColor(iBay);
          }
        }
        for (int iBay = 0; iBay < substation.Bays.Count; iBay++)
          substation.Bays[iBay].Color = GetSubstationPaletteColor(substation.VoltageLevels.Count + iBay);
      }

      for (int i = 0; i < containers.Count; i++)
      {
        containers[i].Color = GetOtherContainerPaletteColor(i);
      }
    }

    /// <summary>
    /// The index is split into base-4 digits. The lowest digit picks red, the next picks blue, and
    /// the third picks green. For example, 5 gives digits 1,1,0, which makes (80,200,160). Only 64
    /// combinations exist: index 64 yields the same colour as 0. The result is always opaque.
    /// </summary>
    private static System.Windows.Media.Color GetSubstationPaletteColor(int index)
    {
      byte r = 0, g = 0, b = 0;

      int iB = index;
      int iG = iB / 4;
      int iR = iG / 4;

      int vB = iB % 4;
      int vG = iG % 4;
      int vR = iR % 4;

      switch (vR)
      {
        case 0:
          g = 200;
          break;
        case 1:
          g = 100;
          break;
        case 2:
          g = 50;
          break;
        default:
          g = 250;
          break;
      }

      switch (vG)
      {
        case 0:
          b = 255;
          break;
        case 1:
          b = 160;
          break;
        case 2:
          b = 80;
          break;
        default:
          b = 0;
          break;
      }

      switch (vB)
      {
        case 0:
          r = 0;
          break;
        case 1:
          r = 80;
          break;
        case 2:
          r = 160;
          break;
        default:
          r = 255;
          break;
      }

      return System.Windows.Media.Color.FromRgb(r, g, b);
    }

    /// <summary>
    /// Same base-4 scheme as GetSubstationPaletteColor but with the channels rotated. The lowest digit picks green,
    /// the next red, the third blue. This lets containers other than substations get a different
    /// palette. For example, 0 gives (255,0,200), whereas GetSubstationPaletteColor(0) gives (0,200,255).
    /// </summary>
    private static System.Windows.Media.Color GetOtherContainerPaletteColor(int index)
    {
      byte r = 0, g = 0, b = 0;

      int iB = index;
      int iG = iB / 4;
      int iR = iG / 4;

      int vB = iB % 4;
      int vG = iG % 4;
      int vR = iR % 4;

      switch (vR)
      {
        case 0:
          b = 200;
          break;
        case 1:
          b = 100;
          break;
        case 2:
          b = 50;
          break;
        default:
          b = 250;
          break;
      }

      switch (vG)
      {
        case 0:
          r = 255;
          break;
        case 1:
          r = 160;
          break;
        case 2:
          r = 80;
          break;
        default:
          r = 0;
          break;
      }

      switch (vB)
      {
        case 0:
          g = 0;
          break;
        case 1:
          g = 80;
          break;
        case 2:
          g = 160;
          break;
        default:
          g = 255;
          break;
      }

      return System.Windows.Media.Color.FromRgb(r, g, b);
    }

    ///<summary>Выделяет указанный узел и при необходимости раскрывает родительский узлы, чтобы он был виден.</summary>
    public bool TrySelectNode(Guid resourceId)
    {
      // An unknown id leaves the current selection unchanged and returns false.
      if (!_idNodeDict.TryGetValue(resourceId, out var node))
        return false;

      // Selection is set first, then the path of the node is passed to the browser so its parents
      // get expanded.
      SelectedNode = node;

      BringIntoView(node);

      return true;
    }

    private void BringIntoView(Node node)
    {
      var fullName = node.GetNodePath();
      _owner.Tree1_BringPathIntoView(fullName);
    }
  }

  ///<summary>Базовый класс модели узла дерева.</summary>
  internal abstract class Node : NodeBase<T1Model, Node>
  {
    ///<summary>Объект оборудования, описываемый текущим узлом.</summary>
    public Cim.Data.EquipmentContainerBase Data { get; }

    ///<param name="tree">Вкладка, в которой дерево находится.</param>
    ///<param name="parentNode">Родительский узел дерева.</param>
    ///<param name="data">Объект CIM, которому соответствует данный узел.</param>
    protected Node(T1Model tree, Node? parentNode, Cim.Data.EquipmentContainerBase data)
      : base(tree, parentNode)
    {
      Data = data;
    }

    protected override string GetName() => Data.Name;
  }

  ///<summary>Базовый класс модели узла дерева с указанным типом объекта CIM.</summary>
  internal abstract class Node<TData> : Node where TData : Cim.Data.EquipmentContainerBase
  {
    ///<summary>Объект оборудования, описываемый текущим узлом.</summary>
    public new TData Data => (TData)base.Data;

    ///<param name="tree">Вкладка, в которой дерево находится.</param>
    ///<param name="parentNode">Родительский узел дерева.</param>
    ///<param name="data">Объект CIM, которому соответствует данный узел.</param>
    protected Node(T1Model tree, Node? parentNode, TData data) : base(tree, parentNode, data)
    {
    }
  }

  ///<summary>Узел дерева, в котором хранится ПС.</summary>
  internal class SubstationNode : Node<Cim.Data.Substation>
  {
    public override Cim.Data.EquipmentContainerBase TopContainer => Data;

    ///<param name="tree">Вкладка, в которой дерево находится.</param>
    ///<param name="data">Объект CIM, которому соответствует данный узел.</param>
    public SubstationNode(T1Model tree, Cim.Data.Substation data)
      : base(tree, null, data)
    {
    }

    public void AddVoltageLevelNode(VoltageLevelNode node)
    {
      Nodes.Add(node);
    }

    public void AddBayNode(BayNode node)
    {
      Nodes.Add(node);
    }
  }

  ///<summary>Узел дерева, в котором хранится уровень напряжения.</summary>
  internal class VoltageLevelNode : Node<Cim.Data.VoltageLevel>
  {
    /// <summary>
    /// This cast holds because the only constructor takes a SubstationNode as parent.
    /// </summary>
    public new SubstationNode ParentNode => (SubstationNode)base.ParentNode;

    public override Cim.Data.EquipmentContainerBase TopContainer => Data.Substation;

    public override Cim.Data.VoltageLevel? VoltageLevel => Data;

    ///<param name="tree">Вкладка, в которой дерево находится.</param>
    ///<param name="parentNode">Родительский узел дерева.</param>
    ///<param name="data">Объект CIM, которому соответствует данный узел.</param>
    public VoltageLevelNode(T1Model tree, SubstationNode parentNode, Cim.Data.VoltageLevel data)
      : base(tree, parentNode, data)
    {
    }

    public void AddBayNode(BayNode node)
    {
      Nodes.Add(node);
    }
  }

  ///<summary>Узел дерева, в котором хранится присоединение.</summary>
  internal class BayNode : Node<Cim.Data.Bay>
  {
    public override Cim.Data.EquipmentContainerBase TopContainer => Data.Substation;

    public override Cim.Data.VoltageLevel? VoltageLevel => Data.VoltageLevel;

    public override Cim.Data.Bay? Bay => Data;

    ///<param name="tree">Вкладка, в которой дерево находится.</param>
    ///<param name="parentNode">Родительский узел дерева.</param>
    ///<param name="data">Объект CIM, которому соответствует данный узел.</param>
    public BayNode(T1Model tree, Node parentNode, Cim.Data.Bay data)
      : base(tree, parentNode, data)
    {
    }
  }

  ///<summary>Узел дерева, в котором хранится объект-прочий объект.</summary>
  internal class OtherContainerNode : Node<Cim.Data.EquipmentContainerBase>
  {
    public override Cim.Data.EquipmentContainerBase TopContainer => Data;

    ///<param name="tree">Вкладка, в которой дерево находится.</param>
    ///<param name="data">Объект CIM, которому соответствует данный узел.</param>
    public OtherContainerNode(T1Model tree, Cim.Data.EquipmentContainerBase data)
      : base(tree, null, data)
    {
    }
  }
}
