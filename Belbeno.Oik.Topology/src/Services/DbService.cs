/*
 * Loads topology, telemetry-binding and placard data from PostgreSQL through Dapper and converts
 * rows to model objects. The constructor sets process-wide Npgsql and Dapper options that the
 * later queries rely on, so it must run before rows are mapped. The methods that take a connection
 * use one supplied and owned by the caller and never dispose it. GetPermittedGroundsWithTmStatuses
 * and GetPlacards open and dispose their own connection from CreateConnection. Row DTOs become
 * models through their MapTo extensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Belbeno.Oik.Tm.Db;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Topology.Models;
using Npgsql;

namespace Belbeno.Oik.Topology.Services;

public class DbService
{
    private readonly Config _config;

    public DbService(Config config)
    {
        _config = config;
        // The switch applies to the whole process and must be set before Npgsql first handles a
        // timestamp value.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        // Lets snake_case columns such as class_id or aux_terminal_id fill properties like ClassId
        // and AuxTerminalId; the setting is static and affects every Dapper query in the process.
        DefaultTypeMap.MatchNamesWithUnderscores = true;
    }

    public NpgsqlConnection CreateConnection()
    {
        // With no password configured, the Password key is left out of the string. Both variants
        // target database oikdb with Timeout=10.
        if (string.IsNullOrEmpty(_config.SqlPassword))
        {
            return new NpgsqlConnection(
                $"Host={_config.SqlHost};Port={_config.SqlPort};Database=oikdb;Timeout=10" +
                $";Username={_config.SqlUsername};SslMode=Disable;GssEncryptionMode=Disable");
        }
        
        return new NpgsqlConnection(
            $"Host={_config.SqlHost};Port={_config.SqlPort};Database=oikdb;Timeout=10" +
            $";Username={_config.SqlUsername};Password={_config.SqlPassword};SslMode=Disable" +
            $";GssEncryptionMode=Disable");
    }
    
    public async Task<IEnumerable<CimEquipment>> GetEquipment(NpgsqlConnection db)
    {
        const string sql = @"SELECT id, class_id, terminals, aux_terminal_id FROM oik_cim_equipment";
        var dto = await db.QueryAsync<CimEquipmentDto>(sql);
        // Select is deferred, so every enumeration of the returned sequence runs MapTo again and
        // builds new model objects.
        return dto.Select(d => d.MapTo());
    }

    public async Task<IEnumerable<CimTerminal>> GetTerminals(NpgsqlConnection db)
    {
        const string sql = @"SELECT id, equipment_id, cn_id, aux_equipments FROM oik_cim_terminal";
        var dto = await db.QueryAsync<CimTerminalDto>(sql);
        return dto.Select(d => d.MapTo());
    }

    public async Task<IEnumerable<CimConnectivityNode>> GetConnectivityNodes(NpgsqlConnection db)
    {
        const string sql = @"SELECT id, container_id, terminals FROM oik_cim_cn";
        var dto = await db.QueryAsync<CimConnectivityNodeDto>(sql);
        return dto.Select(d => d.MapTo());
    }

    public async Task<IEnumerable<(Guid, string)>> GetVoltageSources(NpgsqlConnection db)
    {
        // The enum value is interpolated as an integer literal. Rows map by position to the (id,
        // tmlink) tuple.
        string sql = $@"SELECT id, tmlink 
                                                   FROM oik_cim_equipment 
                                                   WHERE scheme_item_type = {(int)TypeRefKnown.CtItemOurPower}";
        return await db.QueryAsync<(Guid, string)>(sql);
    }

    public async Task<IEnumerable<Guid>> GetGroundSources(NpgsqlConnection db)
    {
        // Equipment of either ground scheme-item type counts as a ground source; only the ids are
        // returned.
        string sql = $@"SELECT id
                                        FROM oik_cim_equipment 
                                        WHERE scheme_item_type IN ({(int)TypeRefKnown.CtItemGbb},
                                                                   {(int)TypeRefKnown.CtItemGbbStat})";
        return await db.QueryAsync<Guid>(sql);
    }
    
    public async Task<IEnumerable<CimTmBinding>> GetTmStatusBindings(NpgsqlConnection db)
    {
        string sql = @$"SELECT tob_scheme, tob_type, tob_object, tma, tma_type 
                                                    FROM oik_sch_bindings 
                                                    WHERE binding_type = {(int)TmBindingType.BintTmStatus}";
        var dto = await db.QueryAsync<CimTmBindingDto>(sql);
        return dto.Select(d => d.MapTo());
    }
 
    public async Task<IEnumerable<PermittedGround>> GetPermittedGroundsWithTmStatuses()
    {
        using var db = CreateConnection();
        await db.OpenAsync();
        
        // is_active is true when an active placard exists for the same scheme, type and object
        // triple as the permitted ground. Rows with a null tma_status are skipped.
        const string sql = $@"SELECT equipment_id, tma_status, 
                             EXISTS(SELECT 1 
                                    FROM oik_placards_active AS pl
                                    WHERE pl.tob_scheme = pg.tob_scheme AND pl.tob_type = pg.tob_type AND pl.tob_object = pg.tob_object) 
                             AS is_active
                           FROM oik_placards_permitted_grounds AS pg
                           WHERE tma_status IS NOT NULL";
        var dtos = await db.QueryAsync<PermittedGroundDto>(sql);
        
        return dtos.Select(dto => dto.MapTo());
    }
    
    public async Task<(HashSet<Guid> GroundPlacards, HashSet<Guid> GapPlacards, HashSet<Guid> GeneratorPlacards)> GetPlacards()
    {
        using var db = CreateConnection();
        await db.OpenAsync();
        
        // A placard whose type row is missing has a null action and is excluded by the WHERE
        // filter.
        string sql = $@"SELECT pl.tob_scheme, pl.tob_object, t.action
                           FROM oik_placards_active AS pl
                             LEFT JOIN oik_placards_types AS t ON pl.type_id = t.id
                           WHERE t.action IN ({(int)PlacardAction.Ground}, {(int)PlacardAction.GroundAvailable}, {(int)PlacardAction.GroundGenerator})";
        
        // The sets remove duplicates: two placards of the same action on one piece of equipment
        // yield one entry.
        var groundPlacards = new HashSet<Guid>();
        var gapPlacards = new HashSet<Guid>();
        var generatorPlacards = new HashSet<Guid>();
        
        // Columns map by position to the tuple. An action outside the three cases below is ignored
        // by the switch.
        foreach ((int tobScheme, int tobObject, int action) in await db.QueryAsync<(int TobScheme, int TobObject, int Action)>(sql))
        {
            // tob_type is not selected, so the equipment id depends only on the scheme and object
            // numbers.
            Guid equipmentId = GuidUtil.EncodeCimEquipment(tobScheme, tobObject);
            switch ((PlacardAction)action)
            {
                case PlacardAction.Ground:
                    groundPlacards.Add(equipmentId);
                    break;
                case PlacardAction.GroundAvailable:
                    gapPlacards.Add(equipmentId);
                    break;
                case PlacardAction.GroundGenerator:
                    generatorPlacards.Add(equipmentId);
                    break;
            }
        }
        
        return (groundPlacards, gapPlacards, generatorPlacards);
    }
}
