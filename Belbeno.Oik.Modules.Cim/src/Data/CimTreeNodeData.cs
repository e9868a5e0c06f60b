/*
 * Wraps a raw CIM resource (id, class info and name) and turns it into a typed object graph of
 * containers, equipment, connectivity nodes, terminals, transformer ends and base voltages.
 * CimResource.CreateTypedObject picks the concrete class, first from the exact class id and then
 * from the class category. The resulting objects hold cross-references (substation, voltage level,
 * bay, terminals, base voltage) as settable properties or lists, which other code fills after
 * creation. Voltages are copied from DTOs through ApplyData.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using AppBaseNs.DataServices;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Cim.Data
{
    /// <summary>
    /// Identity rests on Id alone, so two resources with the same Guid compare equal and hash alike
    /// even if their class info or name differ.
    /// </summary>
    internal class CimResource
    {
        public CimResource(Guid id, CimClassInfo classInfo, string name)
        {
            Id = id;
            ClassInfo = classInfo;
            // A null name is stored as an empty string, so Name is never null.
            Name = name ?? String.Empty;
        }

        public Guid Id { get; }

        public CimClassInfo ClassInfo { get; }

        public string Name { get; }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj is CimResource resource) && Equals(resource);
        }

        public bool Equals(CimResource other)
        {
            // A null argument gives false: other?.Id is a null Guid?, and comparing it with a
            // non-null Guid yields false.
            return Id == other?.Id;
        }

        /// <summary>
        /// Dispatch is two-stage: an exact CimClassId match wins, otherwise the category decides.
        /// For example, a class whose id is not listed below but whose category is
        /// ConductingEquipment becomes a ConductingEquipment.
        /// </summary>
        public CimObjectBase CreateTypedObject()
        {
            switch ((CimClassId)ClassInfo.Id)
            {
                case CimClassId.Substation: return new Substation(this);
                case CimClassId.VoltageLevel: return new VoltageLevel(this);
                case CimClassId.Bay: return new Bay(this);
                case CimClassId.OtherEquipmentContainer: return new OtherEquipmentContainer(this);

                case CimClassId.ConnectivityNode: return new ConnectivityNode(this);
                case CimClassId.Terminal: return new Terminal(this);

                case CimClassId.BaseVoltage: return new BaseVoltage(this);
                case CimClassId.TransformerEnd: return new TransformerEnd(this);

                default:
                    {
                        switch (ClassInfo.Category)
                        {
                            case CimClassCategoryId.OtherEquipment: return new OtherEquipment(this);
                            case CimClassCategoryId.ConductingEquipment: return new ConductingEquipment(this);
                            case CimClassCategoryId.AuxiliaryEquipment: return new AuxiliaryEquipment(this);
                            // This category maps to OtherEquipment, an equipment type, not to
                            // OtherEquipmentContainer.
                            case CimClassCategoryId.AnalogGroupsContainer: return new OtherEquipment(this);
                            case CimClassCategoryId.EquipmentContainer: return new OtherEquipmentContainer(this);
                            // Anything matching neither a known class id nor a known category
                            // still gets an object, never null.
                            default: return new UnknownObject(this);
                        }
                    }
            }
        }
    }

    internal class UnknownObject: CimObjectBase
    {
        public UnknownObject(CimResource resource)
            : base(resource)
        { }
    }

    

    #region Containers

    internal abstract class EquipmentContainerBase : CimObjectBase
    {
        protected EquipmentContainerBase(CimResource resource)
            : base(resource)
        { }
    }

    internal class Substation : EquipmentContainerBase
    {
        public Substation(CimResource resource)
            : base(resource)
        { }

        /// <summary>
        /// Both lists are created empty with the object and have no setter, so they are never null,
        /// and callers add to them in place.
        /// </summary>
        public List<VoltageLevel> VoltageLevels { get; } = new List<VoltageLevel>();

        public List<Bay> Bays { get; } = new List<Bay>();
    }

    internal class VoltageLevel : EquipmentContainerBase
    {
        public VoltageLevel(CimResource resource)
            : base(resource)
        { }

        public Substation Substation { get; set; }

        public List<Bay> Bays { get; } = new List<Bay>();

        public BaseVoltage BaseVoltage { get; set; }

        public int VoltageInVolts { get; set; }
    }

    internal class Bay : EquipmentContainerBase
    {
        public Bay(CimResource resource)
            : base(resource)
        { }

        /// <summary>
        /// A bay keeps a direct substation link as well as its voltage level, so the substation can
        /// be read without going through the voltage level.
        /// </summary>
        public Substation Substation { get; set; }
        public VoltageLevel VoltageLevel { get; set; }
    }

    internal class OtherEquipmentContainer : EquipmentContainerBase
    {
        public OtherEquipmentContainer(CimResource resource)
            : base(resource)
        { }
    }

    #endregion

    #region Equipment

    internal abstract class EquipmentBase : CimObjectBase
    {
        protected EquipmentBase(CimResource resource)
            : base(resource)
        { }

        public EquipmentContainerBase EquipmentContainer { get; set; }

        public Substation Substation { get; set; }
        public VoltageLevel VoltageLevel { get; set; }
        public Bay Bay { get; set; }
        /// <summary>
        /// Prefers the substation; when it is null, the direct equipment container is used, which
        /// may also be null.
        /// </summary>
        public EquipmentContainerBase TopContainer { get { return Substation ?? EquipmentContainer; } }

        public BaseVoltage BaseVoltage { get; set; }

        public int VoltageInVolts { get; set; }

        public void ApplyData(EquipmentDto dto)
        {
            // A missing voltage in the DTO becomes 0, not null.
            VoltageInVolts = dto.VoltageInVolts.GetValueOrDefault();
        }

 }

    internal class ConductingEquipment : EquipmentBase
    {
        public ConductingEquipment(CimResource resource)
            : base(resource)
        { }

        /// <summary>
        /// Stays null until EnsureTerminals is called, so code that reads Terminals directly must
        /// allow for null.
        /// </summary>
        public List<Terminal> Terminals { get;
            private set; }

        /// <summary>
        /// Gives 0 both when no list has been created and when the list is empty.
        /// </summary>
        public int CountOfTerminals { get { return Terminals?.Count ?? 0; } }

        public bool IsNextLevelLoaded { get; set; }

        public Guid[] NextLevelIds { get; set; }

        /// <summary>
        /// The first call creates and stores an empty list, and later calls return that same list,
        /// so items added through the result persist.
        /// </summary>
        public List<Terminal> EnsureTerminals()
        {
            return Terminals ?? (Terminals = new List<Terminal>());
        }
    }

    internal class AuxiliaryEquipment : EquipmentBase
    {
        public AuxiliaryEquipment(CimResource resource)
            : base(resource)
        { }

        public Terminal Terminal { get; set; }
    }

    internal class OtherEquipment : EquipmentBase
    {
        public OtherEquipment(CimResource resource)
            : base(resource)
        { }
    }

    #endregion

    #region Terminal

    internal class ConnectivityNode : CimObjectBase
    {
        public ConnectivityNode(CimResource resource)
            : base(resource)
        { }

        /// <summary>
        /// Created lazily like the equipment terminals: null until EnsureTerminals runs.
        /// </summary>
        public List<Terminal> Terminals { get;
            private set; }

        public int CountOfTerminals { get { return Terminals?.Count ?? 0; } }

        public List<Terminal> EnsureTerminals()
        {
            return Terminals ?? (Terminals = new List<Terminal>());
        }
    }

    #endregion

    #region TransformerEnd

    internal class TransformerEnd : CimObjectBase
    {
        public TransformerEnd(CimResource resource)
            : base(resource)
        { }

        /// <summary>
        /// The transformer is held as general ConductingEquipment, since no more specific
        /// transformer type is defined.
        /// </summary>
        public ConductingEquipment Transformer { get; set; }

        public Terminal Terminal { get; set; }

        public BaseVoltage BaseVoltage { get; set; }
    }

    #endregion

    #region BaseVoltage

    internal class BaseVoltage : CimObjectBase
    {
        public BaseVoltage(CimResource resource)
            : base(resource)
        { }

        public int VoltageInVolts { get; set; }

        public void ApplyData(BaseVoltageDto dto)
        {
            // A missing DTO voltage is stored as 0.
            VoltageInVolts = dto.VoltageInVolts.GetValueOrDefault();
        }
    }

    #endregion
}
