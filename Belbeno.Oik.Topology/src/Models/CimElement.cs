/*
 * Base type for every topology element. It holds the identity and class, links to neighbouring
 * elements, placard flags, the current and previous topology status, and fixed-size slots for
 * voltage and ground sources with their distances.
 */
using System;
using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Topology.Models;

public abstract class CimElement
{
    /// <summary>
    /// Read by instance initializers when an element is constructed, so changing it affects only
    /// elements created afterwards.
    /// </summary>
    public static int MaxSources = 3;
        
    public Guid Id { get; init; }
    
    public CimClassId ClassId { get; init; }
    
    public abstract bool IsVoltageConductive { get; }
    
    public abstract bool IsGroundConductive { get; }

    public List<CimElement> Links { get; } = [];

    /// <summary>
    /// Each source array and its distance array has MaxSources slots, initially all null and all
    /// zero.
    /// </summary>
    public CimElement[] VoltageSources { get; } = new CimElement[MaxSources];
    public ushort[] VoltageDistances { get; } = new ushort[MaxSources];

    public CimElement[] GroundSources { get; } = new CimElement[MaxSources];
    public ushort[] GroundDistances { get; } = new ushort[MaxSources];
    
    public bool HasGroundPlacard { get; set; }
    
    public bool HasGapPlacard { get; set; }
    
    public bool HasGeneratorPlacard { get; set; }
    
    public CimTopologyStatus TopologyStatus { get; set; }
    
    public CimTopologyStatus PreviousTopologyStatus { get; set; }
    
    /// <summary>
    /// False unless a subclass overrides it.
    /// </summary>
    public virtual bool IsOutOfCircuit => false;
}
