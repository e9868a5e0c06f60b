using System;
using System.Collections.Generic;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Documents;

// The saved contexts (SerializableContextType) of this module's documents: what each document
// writes in CreateSerializationDocumentContext and reads back in CustomizeImpl.

/// <summary>Catalogue (700): the tags of the filter, by name.</summary>
public class DocumentCatalogContext
{
    public List<string> FilterAutoTags { get; set; }
    public List<string> FilterCustomTags { get; set; }
}

/// <summary>Manager (699): the document type and the custom tags of the filter.</summary>
public class DocumentsManagerContext
{
    public DocumentType FilterDocumentType { get; set; }
    public List<Guid> FilterCustomTags { get; set; }
}

/// <summary>Excel dashboard (410): opened for editing or for viewing.</summary>
public class ExcelDashboardContext
{
    public bool IsEditMode { get; set; }
}

/// <summary>Word dashboard (706): opened for editing or for viewing.</summary>
public class WordDashboardContext
{
    public bool IsEditMode { get; set; }
}

/// <summary>Frequency control (708): the interval, the series' addresses and the parameters.</summary>
public class FrequencyControlContext
{
    public string DisplayName { get; set; }
    public ChartTimeSpan? ChartTimeSpan { get; set; }
    public List<TmAddr> TmAddrList { get; set; }
    public List<string> SpecialNames { get; set; }
    public List<KeyValueParameter> ParamList { get; set; }
}
