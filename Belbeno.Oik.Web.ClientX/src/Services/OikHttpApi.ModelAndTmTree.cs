/*
 * Client-side wrappers for server endpoints covering the CIM model topology, telemetry tag lists
 * and the channel/RTU telemetry tree. Most methods follow one path: build a typed data object
 * holding a request, await the shared SendQuery, then read data.Response and map its DTOs into
 * client models, usually through CreateFromDto factories. UploadTempFile is the exception: it
 * posts multipart form content with a client from CreateClient. It turns HTTP failures into
 * event-bus events or a log entry, then rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Model;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels.TmTree;
using Serilog;

namespace Belbeno.Oik.Web.ClientX.Services;

public partial class OikHttpApi : IOikHttpApi
{
    #region Methods
    /// <inheritdoc />
    public async Task<List<CimTopologyStatus>> GetModelTopologyTerminalsStatus(Tob tob)
    {
        var data = new ModelTopologyTerminalsStatusData
        {
            Request = new ModelTopologyTerminalsStatusRequest
            {
                Id = tob.CimGuid
            },
        };
        await SendQuery(data);
        // Each status DTO is converted to CimTopologyStatus through a cast.
        return data.Response.Statuses.Select(status => (CimTopologyStatus)status).ToList();
    }

    /// <inheritdoc />
    public async Task UpdateModelEquipmentInfo(List<CimEquipmentInfo> equipment)
    {
        // An empty list returns at once, so no request is sent with an empty Ids string.
        if (equipment.Count == 0) return;

        var data = new ModelEquipmentInfoData
        {
            Request = new ModelEquipmentInfoRequest
            {
                Ids = string.Join(",", equipment.Select(eq => eq.Id.ToString()))
            },
        };
        await SendQuery(data);

        // Response entries are matched to equipment by position, so this relies on Info coming
        // back in request order with at least as many entries as equipment.
        for (var i = 0; i < equipment.Count; i++)
        {
            equipment[i].Name = data.Response.Info[i].Name;
            equipment[i].TobType = data.Response.Info[i].TobType;
            // Null address and name from the server are stored as empty strings, so the models
            // never hold null here.
            equipment[i].TmStatusAddr = data.Response.Info[i].TmStatusAddr ?? string.Empty;
            equipment[i].TmStatusName = data.Response.Info[i].TmStatusName ?? string.Empty;
        }
    }

    /// <inheritdoc />
    /// <summary>
    /// The traced object is identified to the server by its CIM GUID.
    /// </summary>
    public async Task<List<CimEquipmentTrace>> GetModelTopologyTrace(Tob tob, TmTopologyTraceType type)
    {
        var data = new ModelTopologyTraceData
        {
            Request = new ModelTopologyTraceRequest
            {
                Id = tob.CimGuid,
                TraceType = (int)type
            }
        };
        await SendQuery(data);
        // Each trace becomes a CimEquipmentTrace whose equipment carries only the Id; the other
        // fields stay unset until something like UpdateModelEquipmentInfo fills them.
        return data.Response.Traces
            .Select(trace => new CimEquipmentTrace
            {
                Equipment = trace.EquipmentIds
                    .Select(id => new CimEquipmentInfo
                    {
                        Id = id,
                    })
                    .ToList()
            })
            .ToList();
    }

    public async Task UploadTempFile(string filename, string content)
    {
        var data = new UploadTempFileData();
        var client = await CreateClient(data.ContentType, false);
        try
        {
            using var formContent = new MultipartFormDataContent();
            // The uploaded text is one form part whose field name and file name are both filename.
            formContent.Add(new StringContent(content), filename, filename);
            using var response = await client.PostAsync(data.RequestUri, formContent);
            // A non-success status becomes an HttpRequestException carrying that status code,
            // which the catch below handles.
            response.EnsureSuccessStatusCode();
        }
        catch (HttpRequestException e)
        {
            // A 401 raises an authorization event. A 502, or a null status when no HTTP response
            // was received, raises a server-problem event. Any other status is only logged.
            switch (e.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    _eventBus.Publish(new AuthorizationProblemEvent());
                    break;
                case HttpStatusCode.BadGateway:
                case null:
                    _eventBus.Publish(new ServerProblemEvent());
                    break;
                default:
                    Log.Error(e, "HttpRequestException, uri {Uri}", data.RequestUri);
                    break;
            }
            // The exception is rethrown with its stack intact, so callers still see the failure
            // after the event or log entry.
            throw;
        }
    }
    #endregion
    
    #region Methods: TmTags
    /// <inheritdoc />
    public async Task<List<TmTagList>> GetTmTagLists()
    {
        var data = new TmTagListsData();
        await SendQuery(data);
        // Each list DTO is mapped with the TmTagList.CreateFromDto method group.
        return data.Response.Lists.Select(TmTagList.CreateFromDto).ToList();
    }

    /// <inheritdoc />
    public async Task<(string Name, List<TmStatus> Statuses, List<TmAnalog> Analogs, List<TmAccum> Accums)> GetTmTagList(Guid id)
    {
        var data = new TmTagListData
        {
            Request = new TmTagListRequest
            {
                Id = id
            },
        };
        await SendQuery(data);
        // The name and the three tag kinds come back together from one response, each mapped by
        // its own factory.
        return (
            data.Response.Name,
            data.Response.Statuses.Select(TmStatus.CreateFromDto).ToList(),
            data.Response.Analogs.Select(TmAnalog.CreateFromDto).ToList(),
            data.Response.Accums.Select(TmAccum.CreateFromDto).ToList()
        );
    }
    #endregion

    #region Methods: TmTree
    /// <inheritdoc />
    public async Task<List<TmChannel>> GetTmChannels()
    {
        var data = new TmChannelsData();
        await SendQuery(data);
        return data.Response.Channels.Select(TmChannel.CreateFromDto).ToList();
    }

    /// <inheritdoc />
    public async Task<(string name, List<TmRtu> rtus)> GetTmRtus(int channelId)
    {
        var data = new TmRtusData
        {
            Request = new TmRtusRequest
            {
                ChannelId = channelId
            },
        };
        await SendQuery(data);
        // The RTU DTOs do not carry the channel here, so the requested channelId is passed into
        // each TmRtu.
        return (data.Response.ChannelName, data.Response.Rtus.Select(dto => TmRtu.CreateFromChannelDto(dto, channelId)).ToList());
    }

    /// <inheritdoc />
    public async Task<(List<TmChannel> Channels, List<TmRtu> RTUs)> GetTmChannelsAndRtus()
    {
        var data = new TmChannelsAndRtusData();
        await SendQuery(data);
        // Channels and RTUs arrive in one request. Unlike GetTmRtus, no channel id is passed to
        // the RTU factory.
        return (
            data.Response.Channels.Select(TmChannel.CreateFromDto).ToList(),
            data.Response.Rtus.Select(TmRtu.CreateFromDto).ToList()
        );
    }

    /// <inheritdoc />
    public async Task<(string ChannelName, string RtuName)> GetTmCategories(int channelId, int rtuId)
    {
        var data = new TmCategoriesData
        {
            Request = new TmCategoriesRequest
            {
                ChannelId = channelId,
                RtuId = rtuId,
            },
        };
        await SendQuery(data);
        // Only the channel and RTU names are returned; the request serves to resolve those names.
        return (data.Response.ChannelName, data.Response.RtuName);
    }

    /// <inheritdoc />
    public async Task<(string channelName, string rtuName, List<TmAnalog> analogs)> GetTmAnalogs(int channelId, int rtuId)
    {
        var data = new TmAnalogsData
        {
            Request = new TmAnalogsRequest
            {
                ChannelId = channelId,
                RtuId = rtuId,
            },
        };
        await SendQuery(data);
        // The requested channel and RTU ids are stamped onto every analog, since the factory
        // receives them separately from the DTO.
        return (data.Response.ChannelName, data.Response.RtuName, data.Response.Analogs.Select(dto => TmAnalog.CreateFromDto(dto, channelId, rtuId)).ToList());
    }

    /// <inheritdoc />
    public async Task<(string channelName, string rtuName, List<TmStatus> statuses)> GetTmStatuses(int channelId, int rtuId)
    {
        var data = new TmStatusesData
        {
            Request = new TmStatusesRequest
            {
                ChannelId = channelId,
                RtuId = rtuId,
            },
        };
        await SendQuery(data);
        // Statuses are mapped the same way as analogs, with the requested channel and RTU ids
        // attached to each.
        return (data.Response.ChannelName, data.Response.RtuName, data.Response.Statuses.Select(dto => TmStatus.CreateFromDto(dto, channelId, rtuId)).ToList());
    }
    #endregion
}
