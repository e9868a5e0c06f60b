/*
 * Script text tied to a document Guid, with an enabled flag; each setter goes through
 * SetPropertyValue, and a new instance starts enabled with an empty script.
 */
using System;
using Caliburn.Micro;
using AppBaseNs;
using Tin.Core;

namespace AppBaseNs.DataPresentation;

public class CalcScript : PropertyChangedBase
{
    private System.Guid _docId;
    public Guid DocId
    {
        get => _docId;
        set => this.SetPropertyValue(ref _docId, value);
    }
    
    private string _script = string.Empty;
    public string Script
    {
        get => _script;
        set => this.SetPropertyValue(ref _script, value);
    }
    
    private bool _isEnabled = true;
    public bool IsEnabled
    {
        get => _isEnabled;
        set => this.SetPropertyValue(ref _isEnabled, value);
    }
}
