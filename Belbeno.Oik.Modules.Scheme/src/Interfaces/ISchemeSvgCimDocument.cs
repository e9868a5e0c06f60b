/*
 * Members shared by scheme and CIM scheme documents: identity, a modified flag, telemetry refresh,
 * the side screen, the script log and script calls, process and map links, and modal windows.
 * Script functions, processes and map placemarks are passed as plain strings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces;

public interface ISchemeSvgCimDocument : ISchemeSvgDocument
{
    Guid DocumentId { get; }
    public string DocumentName { get; }
    int? DocGroupId { get; }
    Task UpdateTelemetryInfo();
    void HideSideScreen();
    bool TryFocusOnTmAddr(TmAddr addr);
    bool IsModified { get; set; }
    /// <summary>
    /// Observable collection, so views bound to it are told of new items; ClearScriptLog empties
    /// it.
    /// </summary>
    Caliburn.Micro.IObservableCollection<CalcScriptLogItem> ScriptLog { get; }
    bool IsScriptLogActive { get; set; }
    void ClearScriptLog();
    void InvokeScriptFunction(string functionInfo);
    bool IsScriptFunctionEnabled(string functionInfo);
    void StartProcess(string processInfo);
    void OpenMapPlacemark(string mapPlacemarkId);
    void ToggleSideScreenTm(List<TmStatus> statuses, List<TmAnalog> analogs, List<TmAccum> accums, string name);
    Task ReOpenModalWindow(IDocument document);
    IModalService PrepareModalService();
}
