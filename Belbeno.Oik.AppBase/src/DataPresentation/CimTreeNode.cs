/*
 * Defines the node kinds of a CIM tree: substation, voltage level, bay and equipment. They share
 * an Id, a Name, a settable Parent and a lazily created Children list. Substation, voltage level
 * and bay nodes each offer a dummy with Guid.Empty as Id and a fixed placeholder name. Equipment
 * nodes add a class id, an optional substation id and a description.
 */
using System;
using System.Collections.Generic;
using AppBaseNs.DataServices;
using Belbeno.Oik.Tm.Interfaces;


namespace AppBaseNs.DataPresentation;

public abstract class CimTreeNode
{
    private List<CimTreeNode>? _children;

    #region Свойства, участвующие в связывании

    public Guid Id { get; init; }

    public string? Name { get; init; }

    public CimTreeNode? Parent { get; set; }

    /// <summary>
    /// The list is created on first read, so even reading Children on a leaf allocates an empty
    /// list; adding to it does not set the child's Parent.
    /// </summary>
    public List<CimTreeNode> Children => _children ??= new List<CimTreeNode>();

    #endregion
}

public class CimSubstationNode : CimTreeNode
{
    #region ОБЩИЕ КОНСТАНТЫ

    public const string DummyName = "Без подстанции";

    #endregion

    #region Свойства, участвующие в связывании

    public int? SchemeId { get; init; }

    #endregion
    
    /// <summary>
    /// Every dummy has Guid.Empty as Id, so dummies of different kinds cannot be told apart by Id
    /// alone.
    /// </summary>
    public static CimSubstationNode CreateDummy()
        => new() { Id = Guid.Empty, Name = DummyName };
}

public class CimVoltageLevelNode : CimTreeNode
{
    #region ОБЩИЕ КОНСТАНТЫ

    public const string DummyName = "Без класса напряжения";

    #endregion

    #region Свойства, участвующие в связывании

    public int VoltageInVolts { get; init; }

    #endregion

    public static CimVoltageLevelNode CreateDummy()
        => new() { Id = Guid.Empty, Name = DummyName };
}

public class CimBayNode : CimTreeNode
{
    #region ОБЩИЕ КОНСТАНТЫ

    public const string DummyName = "Без присоединения";

    #endregion

    public static CimBayNode CreateDummy()
        => new() { Id = Guid.Empty, Name = DummyName };
}

public class CimEquipmentNode : CimTreeNode
{
    #region Свойства, участвующие в связывании

    public CimClassId ClassId { get; init; }

    public Guid? SubstationId { get; init; }

    public string? Description { get; init; }

    #endregion
}
