/*
 * Wraps the server queries for schemes, documents, reports and model data. Each method fills a
 * request inside a typed data container, awaits SendQuery on that container, then reads the
 * container's Response and maps its entries to client models. The two model methods differ: they
 * batch all given objects into one comma-joined id list and write the results back into those same
 * objects by position, so they return nothing.
 */
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Documents;
using Belbeno.Oik.Web.ClientX.Models.Reports;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;
using Belbeno.Oik.Web.Shared.EndpointModels.Model;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;

namespace Belbeno.Oik.Web.ClientX.Services;

using Models.Scheme;

public partial class OikHttpApi : IOikHttpApi
{
    #region Schemes

    public async Task<List<TobBinding>> GetSchemeBindings(Guid id) 
    {
        var data = new SchemeBindingsData { Request = new SchemeBindingsRequest { Id = id } };
        await SendQuery(data);
        
        return data.Response.Bindings.Select(TobBinding.CreateFromDto).ToList();
    }

    public async Task<List<TmPlacard>> GetSchemePlacards(Guid id, bool usesParentBindings)
    {
        // A true flag is sent as 1 and a false flag as null, so false leaves the parameter unset
        // rather than sending 0.
        var data = new SchemePlacardsData { Request = new SchemePlacardsRequest { Id = id, UsesParentBindings = usesParentBindings ? 1 : null } };
        await SendQuery(data);
        
        return data.Response.Placards.Select(TmPlacard.CreateFromDto).ToList();
    }

    public async Task<List<TmPlacard>> GetSchemePermittedGrounds(Guid id, bool usesParentBindings)
    {
        // Uses the same 1-or-null flag encoding as the placard query, but maps results with the
        // permitted-ground factory.
        var data = new SchemePermittedGroundsData { Request = new SchemePermittedGroundsRequest { Id = id, UsesParentBindings = usesParentBindings ? 1 : null } };
        await SendQuery(data);
        
        return data.Response.PermittedGrounds.Select(TmPlacard.CreateFromPermittedGroundDto).ToList();
    }

    public async Task<List<DocumentEntity>> FindSchemesByTmAddr(TmAddr tmAddr)
    {
        var data = new SchemeFindByTmAddrData { Request = new SchemeFindByTmAddrRequest { } };
        // Exactly one request field is set, chosen by the address type, and it carries the short
        // string form of the address. Any type other than Status, Analog or Accum returns an empty
        // list without sending a query.
        switch (tmAddr.Type)
        {
            case TmType.Status:
                data.Request.Status = tmAddr.ToShortString(); 
                break;
            case TmType.Analog:
                data.Request.Analog = tmAddr.ToShortString();
                break;
            case TmType.Accum:
                data.Request.Accum = tmAddr.ToShortString();
                break;
            default:
                return new List<DocumentEntity>();
        }
            
        await SendQuery(data);
        return data.Response.Schemes.Select(DocumentEntity.CreateFromSchemeFindDto).ToList();
    }
    #endregion

    #region Docs

    public async Task<byte[]> GetCimSchemeContent(Guid id)
    {
        var data = new CimSchemeContentData { Request = new CimSchemeContentRequest { Id = id } };

        await SendQuery(data);
        return data.Response;
    }

    public async Task<Dictionary<string, string>> GetCimSchemeStyles()
    {
        var data = new CimSchemeStylesData();
        await SendQuery(data);
        // ToDictionary throws if the response holds two styles with the same Id.
        return data.Response.Styles.ToDictionary(st => st.Id, st => st.Value);
    }

    public async Task<Dictionary<Guid, string>> GetCimSchemeCustomElements()
    {
        var data = new CimSchemeCustomElementsData();
        
        await SendQuery(data);
        // As with styles, a repeated element Id makes ToDictionary throw.
        return data.Response.CustomElements.ToDictionary(st => st.Id, st => st.Value);
    }

    public async Task<byte[]> GetExcelDashboardContent(Guid id)
    {
        var data = new ExcelDashboardContentData { Request = new ExcelDashboardContentRequest { Id = id } };

        await SendQuery(data);
        return data.Response;
    }

    public async Task<(string, ReportSpecialty)> GetReportInfo(Guid id)
    {
        var data = new ReportInfoData { Request = new ReportInfoRequest { Id = id } };

        await SendQuery(data);
        // The specialty arrives as a number and is cast straight to the enum.
        return (data.Response.Name, (ReportSpecialty)data.Response.Specialty);
    }

    public async Task<List<DocumentEntity>> FindReportsBySpecialty(ReportSpecialty specialty)
    {
        var data = new ReportFindBySpecialtyData { Request = new ReportFindBySpecialtyRequest { Specialty = (int)specialty } };
        await SendQuery(data);
        return data.Response.Reports.Select(DocumentEntity.CreateFromReportFindDto).ToList();
    }

    public async Task<(string, bool)> GetDocumentCalcScript(Guid id)
    {
        var data = new DocumentCalcScriptData { Request = new DocumentCalcScriptRequest { Id = id } };
        await SendQuery(data);
        return (data.Response.Script, data.Response.IsEnabled);
    }
    #endregion

    #region Model

    public async Task UpdateModelInfo(List<Tob> tobs)
    {
        // An empty list returns at once, so no query is sent with an empty id string.
        if (tobs.Count == 0) return;
        // With two objects, Ids becomes their two CimGuid strings joined by a comma, with no
        // spaces.
        var data = new ModelInfoData
            { Request = new ModelInfoRequest { Ids = string.Join(",", tobs.Select(tob => tob.CimGuid.ToString())) } };
        await SendQuery(data);
        // Names are assigned by index. This relies on Info having the same order as the request
        // and at least as many entries as tobs; a shorter Info throws an index exception.
        for (int i = 0; i < tobs.Count; i++)
        {
            tobs[i].UpdateName(data.Response.Info[i].Name);
        }
    }
    
    public async Task UpdateModelTopology(List<Tob> tobs)
    {
        if (tobs.Count == 0) return;
        // Each object is encoded as Scheme:Type:Object, and the encoded objects are joined by
        // commas in list order.
        var data = new ModelTopologyData
            { Request = new ModelTopologyRequest { Ids = string.Join(",", tobs.Select(tob => $"{tob.Scheme}:{tob.Type}:{tob.Object}")) } };
        await SendQuery(data);
        for (int i = 0; i < tobs.Count; i++)
        {
            // The status is narrowed to byte before the enum cast. By default this keeps only the
            // low eight bits of the value.
            tobs[i].UpdateTopologyStatus((CimTopologyStatus)(byte)data.Response.TopologyStatuses[i]);
        }
    }
    #endregion
}
