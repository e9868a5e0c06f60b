/*
 * Sends a search query to a local HTTP endpoint and shows the matches grouped by kind. IndexModel
 * and the Model subclasses describe the JSON reply, with short JSON keys mapped through
 * JsonProperty. ExecuteQueryCommand, enabled while Query is not blank, calls ExecuteQuery, which
 * clears the displayed lists, downloads and deserializes the reply, and fills Schemes, Svgs,
 * Reports, ExcelDashboards and Placards. The other lists of IndexModel are deserialized but copied
 * to no collection. IsBusy stays true from the start of a search until results are added or an
 * error toast is shown.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Caliburn.Micro;
using Tin.Core;
using Tin.Core.Commands;
using Newtonsoft.Json;
using System.Net.Http;

namespace AppBaseNs.Ui.Documents.Search;

/// <summary>
/// Root of the JSON reply; a key absent from the reply leaves its list null, which ExecuteQuery
/// treats as empty.
/// </summary>
public class IndexModel
{
    public List<SchemeModel> Schemes { get; set; }
    public List<SvgModel> Svgs { get; set; }
    public List<ReportModel> Reports { get; set; }
    public List<ExcelDashboardModel> ExcelDashboards { get; set; }
    public List<TmChannelModel> TmChannels { get; set; }
    public List<TmRtuModel> TmRtus { get; set; }
    public List<TmStatusModel> TmStatuses { get; set; }
    public List<TmAnalogModel> TmAnalogs { get; set; }
    public List<TmStatusClassModel> TmStatusClasses { get; set; }
    public List<TmAnalogClassModel> TmAnalogClasses { get; set; }
    public List<TmTechObjectModel> TmTechObjects { get; set; }
    public List<PlacardModel> Placards { get; set; }
    public List<MapItemModel> MapItems { get; set; }
}

/// <summary>
/// Base of every result item; the display name comes from JSON key "n".
/// </summary>
public abstract class Model
{
    [JsonProperty("n")]
    public string Name { get; set; }
}

public class SchemeModel : Model { public int Id { get; set; } }
public class SvgModel : Model { }
public class ReportModel : Model { }
public class ExcelDashboardModel : Model { }
public class TmChannelModel : Model { public int Ch { get; set; } }
public class TmRtuModel : Model { public int Ch { get; set; } public int Rtu { get; set; } }
/// <summary>
/// Status and analog items both read their address from key "a".
/// </summary>
public class TmStatusModel : Model { [JsonProperty("a")] public int Tma { get; set; } }
public class TmAnalogModel : Model { [JsonProperty("a")] public int Tma { get; set; } }
public class TmStatusClassModel : Model { public int Id { get; set; } }
public class TmAnalogClassModel : Model { public int Id { get; set; } }
public class TmTechObjectModel : Model
{
    /// <summary>
    /// Unsigned fields: a value outside the type's range makes deserialization fail, and
    /// ExecuteQuery reports that as a JsonException.
    /// </summary>
    [JsonProperty("t")] public ushort Type { get; set; }
    [JsonProperty("s")] public uint Scheme { get; set; }
    [JsonProperty("o")] public uint Object { get; set; }
}
public class PlacardModel : Model
{
    public Guid Id { get; set; }
    [JsonProperty("o")] public string Operator { get; set; }
    [JsonProperty("c")] public string Comment { get; set; }
}
public class MapItemModel : Model
{
    public Guid Id { get; set; }
    [JsonProperty("ex")] public string ExtraContent { get; set; }
}

/// <summary>
/// Declares the search tab with its factory, name and icon key for the document system.
/// </summary>
[SingletonDocument(FactoryId = FactoryIds.Search, DocumentType = typeof(ISearchDocument), FactoryName = "Поиск", IconKey = "|TabSearch")]
[Export(typeof(ISearchDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class SearchDocumentViewModel : Document, ISearchDocument
{
    private readonly IShell _shell;
    private readonly IInfrastructure _infr;
    private string _query;
    public string Query
    {
        get => _query;
        set => this.SetPropertyValue(ref _query, value);
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => this.SetPropertyValue(ref _isBusy, value);
    }

    #region Schemes
    /// <summary>
    /// Caliburn.Micro BindableCollection, so AddRange adds a whole batch and raises one reset
    /// notification.
    /// </summary>
    public IObservableCollection<SchemeModel> Schemes { get; } = new BindableCollection<SchemeModel>();
    #endregion

    #region Svgx
    public IObservableCollection<SvgModel> Svgs { get; } = new BindableCollection<SvgModel>();
    #endregion

    #region Reports
    public IObservableCollection<ReportModel> Reports { get; } = new BindableCollection<ReportModel>();
    #endregion

    #region Placards
    public IObservableCollection<PlacardModel> Placards { get; } = new BindableCollection<PlacardModel>();
    #endregion

    #region ExcelDashboards
    public IObservableCollection<ExcelDashboardModel> ExcelDashboards { get; } = new BindableCollection<ExcelDashboardModel>();
    #endregion

    public ICommand ExecuteQueryCommand { get; }
    /// <summary>
    /// Query is percent-escaped, so spaces or &amp; cannot break the parameter; e.g. "a b&amp;c"
    /// becomes "a%20b%26c", and a null Query sends an empty value.
    /// </summary>
    private string Url => $"http://localhost:5000/?query={Uri.EscapeDataString(Query ?? string.Empty)}";
    /// <summary>
    /// One client is kept and reused for every search of this document.
    /// </summary>
    private readonly HttpClient _httpClient = new HttpClient();

    [ImportingConstructor]
    public SearchDocumentViewModel(IShell shell, IInfrastructure infr)
    {
        _shell = shell;
        _infr = infr;

        DisplayName = "Поиск";
        // The command is disabled while Query is blank; ExecuteQuery repeats the same check
        // itself.
        ExecuteQueryCommand = new RelayCommand(_ => ExecuteQuery(), _ => !string.IsNullOrWhiteSpace(Query));
    }

    /// <summary>
    /// The await resumes on the caller's context, so collections and IsBusy are updated there once
    /// the reply arrives.
    /// </summary>
    private async void ExecuteQuery()
    {
        if (string.IsNullOrWhiteSpace(Query))
            return;

        IsBusy = true;
        // Old results go before the request, so a failed search leaves all five lists empty.
        Clear();

        IndexModel indexModel;
        try
        {
            // GetStringAsync throws HttpRequestException on a connection failure or a non-success
            // status.
            var response = await _httpClient.GetStringAsync(Url);

            // Returns null for a reply of "null" or an empty body, in which case nothing is added
            // below.
            indexModel = JsonConvert.DeserializeObject<IndexModel>(response);
        }
        catch (HttpRequestException ex)
        {
            // Each error path resets IsBusy itself because it returns before the final reset.
            IsBusy = false;
            ShowToastError("Ошибка при загрузке данных поиска, убедитесь, что HTTP задача запущена: " + ex.Message);
            return;
        }
        catch (JsonException ex)
        {
            IsBusy = false;
            ShowToastError("Ошибка при обработке данных поиска: " + ex.Message);
            return;
        }

        // The cast gives both operands of ?? a common type, and the empty array stands in for a
        // null reply or a missing list.
        Schemes.AddRange(indexModel?.Schemes ?? (IEnumerable<SchemeModel>)Array.Empty<SchemeModel>());
        Svgs.AddRange(indexModel?.Svgs ?? (IEnumerable<SvgModel>)Array.Empty<SvgModel>());
        Reports.AddRange(indexModel?.Reports ?? (IEnumerable<ReportModel>)Array.Empty<ReportModel>());
        ExcelDashboards.AddRange(indexModel?.ExcelDashboards ?? (IEnumerable<ExcelDashboardModel>)Array.Empty<ExcelDashboardModel>());
        Placards.AddRange(indexModel?.Placards ?? (IEnumerable<PlacardModel>)Array.Empty<PlacardModel>());

        IsBusy = false;
    }

    /// <summary>
    /// Empties only the five displayed collections; ExecuteQuery calls it before every request.
    /// </summary>
    private void Clear()
    {
        Schemes.Clear();
        Svgs.Clear();
        Reports.Clear();
        ExcelDashboards.Clear();
        Placards.Clear();
    }
}
