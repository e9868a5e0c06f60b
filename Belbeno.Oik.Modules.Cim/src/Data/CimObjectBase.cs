/*
 * Models objects in the CIM browser as wrappers around a CimResource, with hashing and equality
 * handed to that resource. The Terminal subclass links a terminal to its conducting equipment,
 * connectivity node, optional transformer end and lazily created auxiliary-equipment list, and
 * builds its display name from them. ToInfoObject turns any object back into a data-service
 * CimResource that carries the name returned by GetName, including any subclass override. The enum
 * lists the roles a telemetry status can play for conducting equipment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


using Belbeno.Oik.Modules.Cim.Documents.CimBrowser;

namespace Belbeno.Oik.Modules.Cim.Data;

internal abstract class CimObjectBase {
    public CimResource Resource {
      get;
    }
    public bool IsDataLoaded {
      get; set;
    }
    public System.Windows.Media.Color Color {
      get; set;
    }
    protected CimObjectBase( CimResource resource ) {
      Resource = resource;
    }
    public string Name => GetName();
    protected virtual string GetName() {
      return Resource.Name;
    }
    public override int GetHashCode() {
      return Resource.GetHashCode();
    }
    /// <summary>
    /// Two objects are equal when their resources are, whatever their subclass, which keeps this
    /// consistent with GetHashCode.
    /// </summary>
    public override bool Equals( object obj ) {
      return obj is CimObjectBase other && Equals( other );
    }
    public bool Equals( CimObjectBase other ) {
      return Resource.Equals( other?.Resource );
    }
    public AppBaseNs.DataServices.CimResource ToInfoObject() {
      return CreateInfoObject();
    }
    protected virtual AppBaseNs.DataServices.CimResource CreateInfoObject() {
      // Name goes through GetName, so a Terminal exports its transformer-end or sequence-number
      // name here.
      return new AppBaseNs.DataServices.CimResource( Resource.Id, Resource.ClassInfo.Id, Name );
    }
}
internal class Terminal
  : CimObjectBase {
    public Terminal( CimResource resource ) : base( resource ) {
    }
    /// <summary>
    /// Prefers the transformer end's name over the terminal's own. If the result is null or empty,
    /// the sequence number is used instead, for example "-1" when the DTO gave none.
    /// </summary>
    protected override string GetName() {
      var name = Resource.Name;
      var tend = this.TransformerEnd;
      if( tend != null ) {
        name = tend?.Resource.Name;
      }
      if( string.IsNullOrEmpty( name ) ) {
        name = SequenceNumber.ToString();
      }
      return name;
    }
    public ConductingEquipment ConductingEquipment {
      get; set;
    }
    public ConnectivityNode ConnectivityNode {
      get; set;
    }
    public TransformerEnd TransformerEnd {
      get; set;
    }
    public int SequenceNumber {
      get; set;
    }
    public List<AuxiliaryEquipment> AuxiliaryEquipments {
      get; private set;
    }
    public int CountOfAuxiliaryEquipments =>
      AuxiliaryEquipments?.Count ?? 0;
    /// <summary>
    /// Creates the list on the first call. Read-only callers can use CountOfAuxiliaryEquipments,
    /// which reports 0 without allocating.
    /// </summary>
    public List<AuxiliaryEquipment> EnsureAuxiliaryEquipments() {
      return AuxiliaryEquipments ?? ( AuxiliaryEquipments = new List<AuxiliaryEquipment>() );
    }
    public void ApplyData( TerminalDto dto ) {
      // A missing sequence number is stored as -1.
      SequenceNumber = dto.SequenceNumber.GetValueOrDefault( -1 );
    }
}
public enum ConductingEquipmentTmStatusRole {
  /// <summary>
  /// Unknown is hidden from browsing, and the other roles carry display orders 1 to 4.
  /// </summary>
  [Browsable( false )]
  Unknown,
  [Description( "Состояние коммутации" ), Display( ShortName = "Состояние КА", Order = 1 )]
  SwitchState,
  [Description( "Заземление" ), Display( Order = 2 )]
  Ground,
  [Description( "Ремонт" ), Display( Order = 3 )]
  DrawoutMaintenance,
  [Description( "Проверка" ), Display( Order = 4 )]
  DrawoutCheckup,
}
