/*
 * Holds plain data-transfer shapes for placards, equipment bindings, scheme elements and a node
 * tree under the IEC 61850 standard, plus an AutoMapper profile for settings. Apart from the
 * profile, one notifying property and one computed flag, the types carry no behaviour. The node
 * tree links levels through the Children list and through id strings repeated in each subclass.
 */
using AutoMapper;

using System;
using System.Collections.Generic;

using AppBaseNs.DataPresentation;

namespace AppBaseNs.DataServices;

/// <summary>
/// Registering this profile gives one map in each direction, so settings can go to the DTO and
/// back, with members matched by name under AutoMapper's conventions.
/// </summary>
public class AppSettingsMapProfile : Profile
{
    public AppSettingsMapProfile()
    {
        CreateMap<AppSettings, AppSettingsDto>();
        CreateMap<AppSettingsDto, AppSettings>();
    }
}



public class TmPlacardDto
{
    public Guid Id { get; set; }
    public int TypeId { get; set; }
    public DateTime CreatedTime { get; set; }
    public string Operator { get; set; }
    public int? Index { get; set; }
    public string Comment { get; set; }

    public int TobScheme { get; set; }
    public int TobType { get; set; }
    public int TobObject { get; set; }

    public float Scale { get; set; }
    
    public Belbeno.Oik.Tm.Interfaces.TmPlacardPosition Position { get; set; }
    public int OffsetX { get; set; }
    public int OffsetY { get; set; }
    public string EquipmentName { get; set; }
}


public class CimBindingDto
{
    public Guid EquipmentId { get; set; }
    public CimTmRole TmRole { get; set; }
    public int Tma { get; set; }
}


/// <summary>
/// Derives from Caliburn.Micro's PropertyChangedBase so bound views see Status changes; Id and
/// References raise no notification.
/// </summary>
public class CimTopologyDto : Caliburn.Micro.PropertyChangedBase
{
    private Belbeno.Oik.Tm.Interfaces.CimTopologyStatus _status;

    public Guid Id { get; set; }
    public object References { get; set; }

    public Belbeno.Oik.Tm.Interfaces.CimTopologyStatus Status
    {
        get => _status;
        set
        {
            // Returning on an equal value keeps a repeated assignment from raising a redundant
            // PropertyChanged event.
            if (value == _status)
            {
                return;
            }

            _status = value;
            NotifyOfPropertyChange(() => Status);
        }
    }
}




public class SchemeElementDto
{
    public int Scheme { get; set; }
    public int Type { get; set; }
    public int Subtype { get; set; }
    public int Id { get; set; }
}

public class SchemeElementIec61850LnDto
{
    public int Scheme { get; set; }
    public int Type { get; set; }
    public int Object { get; set; }
    public string SubstationId { get; set; }
    public string VoltageId { get; set; }
    public string BayId { get; set; }
    public string LnInstance { get; set; }
}


/// <summary>
/// Children is not initialised here, so it stays null until a caller assigns a list.
/// </summary>
public abstract class Iec61850NodeDto
{
    public string Id { get; set; }

    public List<Iec61850NodeDto> Children { get; set; }
}
public class Iec61850SubstationDto : Iec61850NodeDto { }

/// <summary>
/// Each level repeats its ancestors' ids as strings and may also hold the ancestor objects; nothing
/// here keeps the ids and objects in step.
/// </summary>
public class Iec61850VoltageDto : Iec61850NodeDto
{
    public string SubstationId { get; set; }
    public Iec61850SubstationDto Substation { get; set; }
}


public class Iec61850BayDto : Iec61850NodeDto
{
    public string SubstationId { get; set; }
    public Iec61850SubstationDto Substation { get; set; }
    public string VoltageId { get; set; }
    public Iec61850VoltageDto Voltage { get; set; }
}

/// <summary>
/// Unlike the voltage and bay shapes, this leaf holds only ancestor id strings, with no ancestor
/// objects.
/// </summary>
public class Iec61850LnDto : Iec61850NodeDto
{
    public string SubstationId { get; set; }
    public string VoltageId { get; set; }
    public string BayId { get; set; }
}


public class Iec61850LnTobMappingDto
{
    public int TobType { get; set; }
    public int TobSubtype { get; set; }
    public string LnName { get; set; }

    /// <summary>
    /// True only for an exact, case-sensitive match with that literal; a null LnName gives false.
    /// </summary>
    public bool BelongsToSubstation => LnName =="YPTR";
}

public class Iec61850DataObjectDto
{
    public string Name { get; set; }
    public string Semantics { get; set; }
}

public class Iec61850DataAttributeDto
{
    public string Name { get; set; }
    public string Semantics { get; set; }
}

public class Iec61850LnDataAttributeDto
{
    public string Ln { get; set; }
    public string Do { get; set; }
    public string Da { get; set; }
    public int Tma { get; set; }
    public int TmType { get; set; }
}
