/*
 * Represents a connectivity node in the topology model and builds one from a database DTO. MapTo
 * copies the id and container, stamps the connectivity-node class id, and appends any terminal
 * ids.
 */
using System;
using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Topology.Models;

public class CimConnectivityNode : CimElement
{
    public Guid ContainerId { get; init; }
    
    public List<Guid> TerminalIds { get; } = [];

    /// <summary>
    /// Both conductivity flags are constant true for every connectivity node, whatever its state.
    /// </summary>
    public override bool IsVoltageConductive => true;

    public override bool IsGroundConductive => true;
}

public class CimConnectivityNodeDto
{
    public Guid Id { get; init; }
    public Guid ContainerId { get; init; }
    public Guid[]? Terminals { get; init; }
}

public static class CimConnectivityNodeExtensions
{
    public static CimConnectivityNode MapTo(this CimConnectivityNodeDto dto)
    {
        CimConnectivityNode result = new()
        {
            Id = dto.Id,
            ClassId = CimClassId.CnClass,
            ContainerId = dto.ContainerId
        };
        // A null terminal array leaves TerminalIds empty instead of failing.
        if (dto.Terminals != null)
        {
            result.TerminalIds.AddRange(dto.Terminals);
        }
        return result;
    }
}
