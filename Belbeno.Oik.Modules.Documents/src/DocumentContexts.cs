using System;
using System.Collections.Generic;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Documents;

// The saved contexts (SerializableContextType) of this module's documents: what each document
// writes in CreateSerializationDocumentContext and reads back in CustomizeImpl (the catalogue's and the frequency
// control's are in the app base, as the tiles and the chart open them too).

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

