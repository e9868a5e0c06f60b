/*
 * Reads and writes sound files and telemetry tag lists in a PostgreSQL database through Dapper, as
 * one part of the DbService class. Each method opens its own connection from _infr and disposes it
 * when the method ends. Sound reads, and every write that reaches the database, first call
 * ValidateAndThrow with the matching action. Sound files are rows of oik_itembynumid marked with
 * ItemContentIsSound, and writing one also stamps the SoundsTimestamp row in oik_vars. Tag lists
 * are rows of oik_tmtag_list, whose tags column holds JSON built and parsed by TmTagListDto, and
 * the single-list reader goes through the batch reader.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.TmServices;
using Dapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using NpgsqlTypes;

namespace AppBaseNs.DataServices;

public partial class DbService
{
    /// <summary>
    /// Returns null when no row has this id, when the row with this id has another content type, or
    /// when its bin1 is null.
    /// </summary>
    public async Task<byte[]?> GetSoundFile(int fileId)
    {
        ValidateAndThrow(DbValidationAction.Select);

        using var sql = _infr.CreateOikSqlConnection();

        await sql.OpenAsync();
        
        var bytes = await sql.DbConnection.QueryFirstOrDefaultAsync<byte[]?>(
            @"SELECT bin1
                                   FROM oik_itembynumid
                                   WHERE id = @FileId AND contenttype = @ContentType",
            new { FileId = fileId, ContentType = ItemContentIsSound });
        
        return bytes;
    }

    /// <summary>The size in bytes of every stored sound file, by its id.</summary>
    public async Task<Dictionary<int, long>> GetAllSoundFilesLengths()
    {
        ValidateAndThrow(DbValidationAction.Select);

        using var sql = _infr.CreateOikSqlConnection();

        await sql.OpenAsync();

        // coalesce makes a sound row without bytes report 0 rather than null, and the bigint cast
        // gives the column the type of the tuple's long field.
        var rows = await sql.DbConnection.QueryAsync<(int Id, long Length)>(
            @"SELECT id, coalesce(octet_length(bin1), 0)::bigint
                                   FROM oik_itembynumid
                                   WHERE contenttype = @ContentType",
            new { ContentType = ItemContentIsSound });

        // Ids cannot repeat here, since id is the conflict target of the upsert below, so
        // ToDictionary gets one row per id.
        return rows.ToDictionary(row => row.Id, row => row.Length);
    }

    public async Task UpdateSoundFile(int fileId, string name, byte[] bytes)
    {
        // Null or empty bytes return before validation, so nothing is written, the timestamp stays
        // as it was, and no validation error can be thrown.
        if (bytes == null || bytes.Length == 0)
        {
            return;
        }

        ValidateAndThrow(DbValidationAction.InsertOrUpdate);
       
        using var sql = _infr.CreateOikSqlConnection();
        
        await sql.OpenAsync();

        // For an id that already exists only bin1 is replaced, and the stored txt1 and contenttype
        // keep their earlier values.
        await sql.DbConnection.ExecuteAsync(@"INSERT INTO oik_itembynumid
                                          (id, contenttype, txt1, bin1)
                                        VALUES
                                          (@FileId, @ContentType, @Name, @Bytes)
                                        ON CONFLICT (id) DO UPDATE
                                        SET bin1 = EXCLUDED.bin1",
            new {
                FileId = fileId,
                ContentType = ItemContentIsSound,
                Name = name,
                Bytes = bytes
            });
        
        // Runs only after the file statement has finished, so the stamp moves to the local time of
        // a write that has already happened.
        await sql.DbConnection.ExecuteAsync(@"INSERT INTO oik_vars
                                              (id, timestamp1)
                                            VALUES
                                              (@VarId, @Timestamp)
                                            ON CONFLICT (id) DO UPDATE
                                            SET timestamp1 = EXCLUDED.timestamp1",
            new { VarId = SoundsTimestamp, Timestamp = DateTime.Now });
    }
    
    public async Task<List<TmTagListDto>> GetOwnAndForeignTmTagLists()
    {
        // The own lists come first in the result, and each group keeps its own order by name; the
        // two queries use separate connections.
        var ownDtos = await GetOwnTmTagLists();
        var foreignDtos = await GetForeignTmTagLists();

        return ownDtos.Concat(foreignDtos).ToList();
    }
    
    public async Task<List<TmTagListDto>> GetOwnTmTagLists()
    {
        var userSid = _infr.UserService.GetUserId();
        
        using var sql = _infr.CreateOikSqlConnection();
        
        await sql.OpenAsync();

        // Returns the current user's lists whether or not they are public.
        var query = @"SELECT id, name, ownerid, ispublic
                           FROM oik_tmtag_list 
                           WHERE ownerid = @OwnerId 
                           ORDER BY name";

        var dtos = await sql.DbConnection.QueryAsync<TmTagListDto>(query,
            new { OwnerId = userSid });

        return dtos.ToList();
    }

    public async Task<List<TmTagListDto>> GetForeignTmTagLists()
    {
        var userSid = _infr.UserService.GetUserId();
        
        using var sql = _infr.CreateOikSqlConnection();
        
        await sql.OpenAsync();

        // Leaves out the user's own lists, so the concatenation has no list twice, and other
        // users' private lists are never returned.
        var query = @"SELECT id, name, ownerid, ispublic
                           FROM oik_tmtag_list 
                           WHERE ownerid <> @OwnerId AND ispublic = true
                           ORDER BY name";

        var dtos = await sql.DbConnection.QueryAsync<TmTagListDto>(query,
            new { OwnerId = userSid });

        return dtos.ToList();
    }
    
    public async Task<string?> GetTmTagListName(Guid id)
    {
        using var sql = _infr.CreateOikSqlConnection();
        
        await sql.OpenAsync();
        
        var query = @"SELECT name
                          FROM oik_tmtag_list
                          WHERE id = @Id";

        // Yields null for an unknown id.
        return await sql.DbConnection.QueryFirstOrDefaultAsync<string>(query, new { Id = id });
    }
    
    public async Task<(List<TmAddr> statuses, List<TmAddr> analogs, List<TmAddr> accums)>
        GetTmTagListTags(Guid id)
    {
        // The batch reader enters every requested id, including one with no row, with three empty
        // lists.
        var byId = await GetTmTagListsTagsByIds(new[] { id });
        if (byId.TryGetValue(id, out var row))
        {
            return row;
        }

        return (new List<TmAddr>(), new List<TmAddr>(), new List<TmAddr>());
    }

    /// <summary>
    /// Tag JSON for many tag lists in one round trip.
    /// </summary>
    public async Task<Dictionary<Guid, (List<TmAddr> statuses, List<TmAddr> analogs, List<TmAddr> accums)>>
        GetTmTagListsTagsByIds(IReadOnlyCollection<Guid> ids)
    {
        var result =
            new Dictionary<Guid, (List<TmAddr> statuses, List<TmAddr> analogs, List<TmAddr> accums)>();

        // Null or empty input returns an empty dictionary without opening a connection.
        if (ids == null || ids.Count == 0)
        {
            return result;
        }

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        var query = @"SELECT id, tags
                          FROM oik_tmtag_list
                          WHERE id = ANY(@Ids)";
        // All ids go in one array parameter, so one query covers the whole batch. Only id and tags
        // are selected, so the other fields of each dto keep their defaults.
        var rows = await sql.DbConnection.QueryAsync<TmTagListDto>(
            query,
            new { Ids = ids.ToArray() });

        foreach (var dto in rows)
        {
            // The row's JSON tag text is split into status, analog and accumulator addresses.
            TmTagListDto.ParseTagsText(dto.Tags, out var statuses, out var analogs, out var accums);
            result[dto.Id] = (statuses, analogs, accums);
        }

        // Example: ids {A, B, B} with only A stored gives A its parsed lists; the first B gets
        // empty lists, and the second B is skipped because the key now exists.
        foreach (var requestedId in ids.Where(id => !result.ContainsKey(id)))
        {
            result[requestedId] =
                (new List<TmAddr>(), new List<TmAddr>(), new List<TmAddr>());
        }

        return result;
    }
    
    public async Task<TmTagListDto> AddTmTagList(string name, bool isPublic = false, IEnumerable<TmTag> tags = null)
    {
        // Checked before any dto or id is made.
        if (string.IsNullOrEmpty(name))
        {
            throw new BelbenoException($"Не задано наименование");
        }

        var dto = new TmTagListDto
        {
            Id = Guid.NewGuid(),
            Name = name,
            IsPublic = isPublic,
            OwnerId = _infr.UserService.GetUserId()
        };

        // When tags is null, dto.Tags stays unset and the row is inserted with that value in its
        // tags column.
        if (tags != null)
        {
            List<TmAddr> statuses = new();
            List<TmAddr> analogs = new();
            List<TmAddr> accums = new();

            foreach (var tag in tags)
            {
                // Tags of any type other than these three are dropped.
                switch (tag.Type)
                {
                    case TmType.Status:
                        statuses.Add(tag.TmAddr);
                        break;
                    case TmType.Analog:
                        analogs.Add(tag.TmAddr);
                        break;
                    case TmType.Accum:
                        accums.Add(tag.TmAddr);
                        break;
                }
            }

            dto.Tags = TmTagListDto.BuildTagsText(statuses, analogs, accums);
        }

        // Validation happens inside this overload, after the new Guid and owner are set, so a
        // failed check throws without returning the dto.
        await AddTmTagList(dto);
        
        return dto;
    }

    public async Task AddTmTagList(TmTagListDto item)
    {
        ValidateAndThrow(DbValidationAction.Insert);

        using var sql = _infr.CreateOikSqlConnection();
        
        await sql.OpenAsync();

        var query = @"INSERT INTO oik_tmtag_list
                          (id, name, ownerid, ispublic, tags)
                          VALUES
                          (@id, @name, @ownerid, @ispublic, @tags::json)";

        // The dto itself is the parameter object, so its properties fill the placeholders, and the
        // server casts the tags text to json.
        await sql.DbConnection.ExecuteAsync(query, item);
    }
    
    public async Task UpdateTmTagListInfo(Guid id, string name, bool isPublic)
    {
        ValidateAndThrow(DbValidationAction.Update);

        using var sql = _infr.CreateOikSqlConnection();
        
        await sql.OpenAsync();

        // An unknown id updates no row and raises no error.
        await sql.DbConnection.ExecuteAsync(
            "UPDATE oik_tmtag_list SET name = @Name, ispublic = @IsPublic WHERE id = @Id",
            new { Id = id, Name = name, IsPublic = isPublic });
    }
    
    public async Task UpdateTmTagListTags(
        Guid id, IEnumerable<TmAddr> statuses, IEnumerable<TmAddr> analogs, IEnumerable<TmAddr> accums)
    {
        ValidateAndThrow(DbValidationAction.Update);

        using var sql = _infr.CreateOikSqlConnection();
        
        await sql.OpenAsync();

        // Replaces the whole tag set with JSON built from all three sequences; an unknown id
        // changes nothing.
        await sql.DbConnection.ExecuteAsync(
            "UPDATE oik_tmtag_list SET tags = @Tags::json WHERE id = @Id",
            new { Id = id, Tags = TmTagListDto.BuildTagsText(statuses, analogs, accums) });
    }

    public async Task DeleteTmTagList(Guid id)
    {
        ValidateAndThrow(DbValidationAction.Delete);

        using var sql = _infr.CreateOikSqlConnection();
        
        await sql.OpenAsync();

        // Deleting an unknown id affects no row and raises no error.
        await sql.DbConnection.ExecuteAsync(
            "DELETE FROM oik_tmtag_list WHERE id = @Id",
            new { Id = id });
    }
    
    /// <summary>
    /// Unlike the other readers above, this does not call ValidateAndThrow. Each oik_chn row
    /// becomes a CheckNode built with rootNode, its Id taken from ch and its Name from name.
    /// </summary>
    public async Task<List<CheckNode>> GetChNamesListChecker(CheckNode rootNode)
    {
        using var sql = _infr.CreateOikSqlConnection();
        
        await sql.OpenAsync();
        
        IEnumerable<dynamic> data;
        
        try
        {
            data = await sql.DbConnection.QueryAsync(
                "SELECT ch, name FROM oik_chn").ConfigureAwait(false);
        } 
        catch (Exception e)
        {
            // The error is written to the console and then rethrown unchanged, so callers still
            // see the original exception.
            Console.WriteLine(e);
            throw;
        }

        // The rows are dynamic, so the types of ch and name are only checked at run time when they
        // are assigned.
        return data
            .Select(item => new CheckNode(rootNode) { Id = item.ch, Name = item.name }).ToList();
    }
}
