/*
 * Declares the document endpoints: a catalog, per-document metadata, raw file content (PDF, SVG,
 * scheme JSON, CIM, Excel), scheme details, placards and searches. Per-document requests derive
 * from DocumentIdRequest, whose Guid fills RequestUri while Route keeps the {id:guid} template the
 * server matches. Endpoints built on EndpointWithBytesResponseData return the body as bytes, with
 * ResponseType naming its kind or left at application/octet-stream. Most need no permission;
 * scheme bindings, placards, permitted grounds and find need Tm, and the CIM style and
 * custom-element lists may be cached for 60 seconds.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class DocumentIdRequest : EndpointRequest
{
    /// <summary>
    /// Id has no JsonPropertyName, so it is written as "Id"; the shared options read property names
    /// case-insensitively, so "id" is also accepted on the way in.
    /// </summary>
    public Guid Id { get; set; }
}

public class DocumentCatalogData : EndpointWithoutRequestData<DocumentCatalogResponse>
{
    /// <summary>
    /// With no RequiredPermission override, the catalog asks for UserPermissions.None.
    /// </summary>
    public override string Route => "/api/documents";
}

public class DocumentCatalogResponse : EndpointResponse
{
    [JsonPropertyName("d")] public List<Dto> Documents { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
        [JsonPropertyName("typ")] public int DocType { get; set; }
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Tags defaults to an empty array, not null, when the JSON has no "t".
        /// </summary>
        [JsonPropertyName("t")] public string[] Tags { get; set; } = Array.Empty<string>();
    }
}

public class DocumentData : EndpointData<DocumentRequest, DocumentResponse>
{
    public override string Route => "/api/documents/{id:guid}";
    /// <summary>
    /// A Guid interpolates in its hyphenated 36-character form, which the {id:guid} constraint in
    /// Route accepts.
    /// </summary>
    public override string RequestUri => $"/api/documents/{Request.Id}";
}

public class DocumentRequest : DocumentIdRequest
{
}

public class DocumentResponse : EndpointResponse
{
    [JsonPropertyName("typ")] public int DocType { get; set; }
    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
    [JsonPropertyName("userId")] public int? UserId { get; set; }
    [JsonPropertyName("groupId")] public int? GroupId { get; set; }
}

public class PdfContentData : EndpointWithBytesResponseData<PdfContentRequest>
{
    public override string Route => "/api/pdf/{id:guid}.pdf";
    public override string RequestUri => $"/api/pdf/{Request.Id}.pdf";
    /// <summary>
    /// Overrides the octet-stream default so that the bytes are labelled as a PDF; the SVG endpoint
    /// does the same with image/svg+xml.
    /// </summary>
    public override string ResponseType => "application/pdf";
}

public class PdfContentRequest : DocumentIdRequest
{
}

public class SvgContentData : EndpointWithBytesResponseData<SvgContentRequest>
{
    public override string Route => "/api/svg/{id:guid}.svg";
    public override string RequestUri => $"/api/svg/{Request.Id}.svg";
    public override string ResponseType => "image/svg+xml";
}

public class SvgContentRequest : DocumentIdRequest
{
}

public class SchemeInfoData : EndpointData<SchemeInfoRequest, SchemeInfoResponse>
{
    public override string Route => "/api/scheme/{id:guid}/info";
    public override string RequestUri => $"/api/scheme/{Request.Id}/info";
}

public class SchemeInfoRequest : DocumentIdRequest
{
}

public class SchemeInfoResponse : EndpointResponse
{
    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
    /// <summary>The scheme's number in the model (TOB scheme).</summary>
    [JsonPropertyName("schId")] public int SchemeId { get; set; }
    [JsonPropertyName("groupId")] public int? GroupId { get; set; }
    [JsonPropertyName("isInModel")] public bool IsInModel { get; set; }
    [JsonPropertyName("x")] public float DefaultX { get; set; }
    [JsonPropertyName("y")] public float DefaultY { get; set; }
    /// <summary>
    /// The deserializer leaves the initializer in place for an absent property, so DefaultScale
    /// stays 1 when the JSON has no "sc", while DefaultX and DefaultY fall to 0.
    /// </summary>
    [JsonPropertyName("sc")] public float DefaultScale { get; set; } = 1f;
}

public class SchemeContentData : EndpointWithBytesResponseData<SchemeContentRequest>
{
    public override string Route => "/api/scheme/{id:guid}.json";
    /// <summary>
    /// No ResponseType override: the scheme JSON comes back as octet-stream bytes that the caller
    /// parses itself.
    /// </summary>
    public override string RequestUri => $"/api/scheme/{Request.Id}.json";
}

public class SchemeContentRequest : DocumentIdRequest
{
}

public class SchemeBindingsData : EndpointData<SchemeBindingsRequest, SchemeBindingsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/scheme/{id:guid}/bindings";
    public override string RequestUri => $"/api/scheme/{Request.Id}/bindings";
}

public class SchemeBindingsRequest : DocumentIdRequest
{
}

public class SchemeBindingsResponse : EndpointResponse
{
    [JsonPropertyName("b")] public List<Dto> Bindings { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("bt")] public int BindingType { get; set; }
        [JsonPropertyName("sch")] public int TobScheme { get; set; }
        [JsonPropertyName("typ")] public int TobType { get; set; }
        [JsonPropertyName("obj")] public int TobObject { get; set; }
        /// <summary>
        /// Tma, TmaType and the three parent numbers are nullable and may come back as null.
        /// </summary>
        [JsonPropertyName("tma")] public int? Tma { get; set; }
        [JsonPropertyName("tmt")] public int? TmaType { get; set; }
        /// <summary>
        /// Name and Value have no initializers, so an absent one reads as null rather than empty.
        /// </summary>
        [JsonPropertyName("n")] public string Name { get; set; }
        [JsonPropertyName("v")] public string Value { get; set; }
        [JsonPropertyName("pSch")] public int? ParentScheme { get; set; }
        [JsonPropertyName("pTyp")] public int? ParentType { get; set; }
        [JsonPropertyName("pObj")] public int? ParentObject { get; set; }
    }
}

/// <summary>
/// One placard shape, shared by the placards and permitted-grounds answers.
/// </summary>
public class SchemePlacardDto
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
    [JsonPropertyName("typId")] public int TypeId { get; set; }
    [JsonPropertyName("typN")] public string TypeName { get; set; } = string.Empty;
    [JsonPropertyName("t")] public DateTime CreatedTime { get; set; }
    [JsonPropertyName("u")] public string Operator { get; set; } = string.Empty;
    [JsonPropertyName("idx")] public int? Index { get; set; }
    [JsonPropertyName("comm")] public string Comment { get; set; } = string.Empty;
    [JsonPropertyName("objId")] public int TobObject { get; set; }
    [JsonPropertyName("pos")] public int Position { get; set; }
    [JsonPropertyName("sc")] public float Scale { get; set; }
}

public class SchemePlacardsData : EndpointData<SchemePlacardsRequest, SchemePlacardsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    /// <summary>
    /// The optional int segment lets UsesParentBindings be left out: with null, the interpolation
    /// gives ".../placards/" with nothing after it, and with 1 it gives ".../placards/1".
    /// </summary>
    public override string Route => "/api/scheme/{id:guid}/placards/{usesParentBindings:int?}";
    public override string RequestUri => $"/api/scheme/{Request.Id}/placards/{Request.UsesParentBindings}";
}

public class SchemePlacardsRequest : DocumentIdRequest
{
    /// <summary>
    /// Has no short JSON name; besides the JSON body, RequestUri also puts it in the last path
    /// segment.
    /// </summary>
    public int? UsesParentBindings { get; set; }
}

public class SchemePlacardsResponse : EndpointResponse
{
    [JsonPropertyName("pl")] public List<SchemePlacardDto> Placards { get; set; } = new();
}

public class SchemePermittedGroundsData : EndpointData<SchemePermittedGroundsRequest, SchemePermittedGroundsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    /// <summary>
    /// Built the same way as the placards route, with the same optional last segment.
    /// </summary>
    public override string Route => "/api/scheme/{id:guid}/permitted-grounds/{usesParentBindings:int?}";
    public override string RequestUri => $"/api/scheme/{Request.Id}/permitted-grounds/{Request.UsesParentBindings}";
}

public class SchemePermittedGroundsRequest : DocumentIdRequest
{
    public int? UsesParentBindings { get; set; }
}

public class SchemePermittedGroundsResponse : EndpointResponse
{
    [JsonPropertyName("pg")] public List<SchemePlacardDto> PermittedGrounds { get; set; } = new();
}

public class SchemeFindByTmAddrData : EndpointData<SchemeFindByTmAddrRequest, SchemeFindByTmAddrResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/scheme/find";
}

/// <summary>One of the three is set: the tag's short address.</summary>
public class SchemeFindByTmAddrRequest : EndpointRequest
{
    /// <summary>
    /// None of the three has an initializer, so the two unused addresses stay null and are written
    /// as JSON null.
    /// </summary>
    [JsonPropertyName("s")] public string Status { get; set; }
    [JsonPropertyName("a")] public string Analog { get; set; }
    [JsonPropertyName("c")] public string Accum { get; set; }
}

public class DocumentRefDto
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
}

public class SchemeFindByTmAddrResponse : EndpointResponse
{
    [JsonPropertyName("sch")] public List<DocumentRefDto> Schemes { get; set; } = new();
}

public class CimSchemeContentData : EndpointWithBytesResponseData<CimSchemeContentRequest>
{
    public override string Route => "/api/cim/{id:guid}";
    public override string RequestUri => $"/api/cim/{Request.Id}";
}

public class CimSchemeContentRequest : DocumentIdRequest
{
}

/// <summary>
/// Generic id and value pair: the styles use string ids and the custom elements use Guid ids.
/// </summary>
public class IdValueDto<TId>
{
    [JsonPropertyName("id")] public TId Id { get; set; }
    [JsonPropertyName("v")] public string Value { get; set; } = string.Empty;
}

public class CimSchemeStylesData : EndpointWithoutRequestData<CimSchemeStylesResponse>
{
    public override string Route => "/api/cim/styles";
    /// <summary>
    /// With this set, a cached style list can be up to a minute behind the server's.
    /// </summary>
    public override int CacheDuration => 60;
}

public class CimSchemeStylesResponse : EndpointResponse
{
    [JsonPropertyName("st")] public List<IdValueDto<string>> Styles { get; set; } = new();
}

public class CimSchemeCustomElementsData : EndpointWithoutRequestData<CimSchemeCustomElementsResponse>
{
    public override string Route => "/api/cim/custom-elements";
    public override int CacheDuration => 60;
}

public class CimSchemeCustomElementsResponse : EndpointResponse
{
    [JsonPropertyName("ce")] public List<IdValueDto<Guid>> CustomElements { get; set; } = new();
}

public class ExcelDashboardContentData : EndpointWithBytesResponseData<ExcelDashboardContentRequest>
{
    public override string Route => "/api/excel/{id:guid}";
    public override string RequestUri => $"/api/excel/{Request.Id}";
}

public class ExcelDashboardContentRequest : DocumentIdRequest
{
}

public class ReportInfoData : EndpointData<ReportInfoRequest, ReportInfoResponse>
{
    public override string Route => "/api/report-info/{id:guid}";
    public override string RequestUri => $"/api/report-info/{Request.Id}";
}

public class ReportInfoRequest : DocumentIdRequest
{
}

public class ReportInfoResponse : EndpointResponse
{
    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
    [JsonPropertyName("sp")] public int Specialty { get; set; }
}

public class ReportFindBySpecialtyData : EndpointData<ReportFindBySpecialtyRequest, ReportFindBySpecialtyResponse>
{
    /// <summary>
    /// No id in the route: the specialty goes in the request body as "sp".
    /// </summary>
    public override string Route => "/api/report-info/find";
}

public class ReportFindBySpecialtyRequest : EndpointRequest
{
    [JsonPropertyName("sp")] public int Specialty { get; set; }
}

public class ReportFindBySpecialtyResponse : EndpointResponse
{
    [JsonPropertyName("r")] public List<DocumentRefDto> Reports { get; set; } = new();
}

public class DocumentCalcScriptData : EndpointData<DocumentCalcScriptRequest, DocumentCalcScriptResponse>
{
    public override string Route => "/api/documents/{id:guid}/calc-script";
    public override string RequestUri => $"/api/documents/{Request.Id}/calc-script";
}

public class DocumentCalcScriptRequest : DocumentIdRequest
{
}

public class DocumentCalcScriptResponse : EndpointResponse
{
    [JsonPropertyName("s")] public string Script { get; set; } = string.Empty;
    /// <summary>
    /// When the JSON has no "e", IsEnabled is false, and Script stays empty if "s" is absent.
    /// </summary>
    [JsonPropertyName("e")] public bool IsEnabled { get; set; }
}
