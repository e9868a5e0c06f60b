/*
 * A bindable journal record that raises change notifications for its stored values and for every
 * derived property that depends on them, so bindings to flags such as CanEdit or to display names
 * refresh when the underlying value changes. Status drives the workflow flags: only drafts can be
 * edited, deleted or committed, and only committed records can be superseded. Parameter values are
 * held both as a JSON string and as a lazily parsed dictionary; while the dictionary is cached it
 * is the source, and the JSON is produced from it on read. Clone goes through the DTO mapping and
 * then restores the display names, which the mapping does not carry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AppBaseNs.DataServices;
using Caliburn.Micro;
using Newtonsoft.Json;

namespace Belbeno.Oik.Modules.Documents.Models
{
    public class OperjRecord : PropertyChangedBase
    {
        private Guid _id;
        private Guid? _templateId;
        private DateTime _createdTime;
        private DateTime? _eventTime;
        private DateTime? _completedTime;
        private string _operator = string.Empty;
        private Guid? _equipmentId;
        private Guid? _substationId;
        private string _finalText = string.Empty;
        private OperjRecordStatus _status;
        private Guid? _supersededById;
        /// <summary>
        /// Cached parse of _parametersValuesJson; null means it has not been parsed yet, or was
        /// dropped when a new JSON string was set.
        /// </summary>
        private Dictionary<string, object>? _parametersValues;
        /// <summary>
        /// Raw JSON of the parameter values; it is the source only while _parametersValues is null.
        /// </summary>
        private string _parametersValuesJson = "{}";
        private string _equipmentName = string.Empty;
        private string _substationName = string.Empty;
        
        public Guid Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;
                _id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Id)));
            }
        }
        
        public Guid? TemplateId
        {
            get => _templateId;
            set
            {
                if (_templateId == value)
                    return;
                _templateId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TemplateId)));
            }
        }
        
        public DateTime CreatedTime
        {
            get => _createdTime;
            set
            {
                if (_createdTime == value)
                    return;
                _createdTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CreatedTime)));
            }
        }
        
        public DateTime? EventTime
        {
            get => _eventTime;
            set
            {
                if (_eventTime == value)
                    return;
                _eventTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EventTime)));
            }
        }
        
        public DateTime? CompletedTime
        {
            get => _completedTime;
            set
            {
                if (_completedTime == value)
                    return;
                _completedTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompletedTime)));
            }
        }
        
        public string Operator
        {
            get => _operator;
            set
            {
                if (_operator == value)
                    return;
                _operator = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Operator)));
            }
        }
        
        public Guid? EquipmentId
        {
            get => _equipmentId;
            set
            {
                if (_equipmentId == value)
                    return;
                _equipmentId = value;
                // CanGoToScheme depends on having an equipment or a substation id, so it is
                // re-announced whenever either id changes.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanGoToScheme)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EquipmentId)));
            }
        }
        
        public Guid? SubstationId
        {
            get => _substationId;
            set
            {
                if (_substationId == value)
                    return;
                _substationId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanGoToScheme)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubstationId)));
            }
        }
        
        public string FinalText
        {
            get => _finalText;
            set
            {
                if (_finalText == value)
                    return;
                _finalText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FinalText)));
            }
        }
        
        public OperjRecordStatus Status
        {
            get => _status;
            set
            {
                if (_status == value)
                    return;
                // Every label and flag derived from Status is announced along with Status. This
                // makes bindings on IsDraft, CanEdit, CanSupersede, CanGoToScheme and the rest
                // re-read after a change such as Draft to Committed.
                _status = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(StatusDisplayName)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDraft)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanEdit)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanDelete)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanCommit)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsCommitted)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanSupersede)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSuperseded)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanGoToScheme)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Status)));
            }
        }
        
        public Guid? SupersededById
        {
            get => _supersededById;
            set
            {
                if (_supersededById == value)
                    return;
                _supersededById = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SupersededById)));
            }
        }
        
        public string StatusDisplayName
        {
            get
            {
                // Maps each known status to its Russian display label; any other value shows as an
                // empty string.
                switch (Status)
                {
                    case OperjRecordStatus.Draft:
                        return "Черновик";
                    case OperjRecordStatus.Committed:
                        return "Чистовик";
                    case OperjRecordStatus.Superseded:
                        return "Заменена";
                    default:
                        return string.Empty;
                }
            }
        }
        
        public string ParametersValuesJson
        {
            get
            {
                // A cached dictionary may have been changed in place through SetParameterValue, so
                // the JSON is regenerated from it on every read instead of returning the stored
                // string.
                if (_parametersValues != null)
                {
                    return JsonConvert.SerializeObject(_parametersValues);
                }
                return _parametersValuesJson;
            }
            set
            {
                // The early return applies only when no dictionary is cached. With a cache present
                // the stored string may be stale, so even an equal value goes through and drops
                // the cache.
                if (_parametersValues == null && _parametersValuesJson == value)
                    return;
                // Null becomes an empty object so the lazy parse in ParametersValues always has
                // text to read.
                _parametersValuesJson = value ?? "{}";
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ParametersValues)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ParametersValuesJson)));
                // Clearing the cache makes the next ParametersValues read parse the new text
                // instead of returning the old dictionary.
                _parametersValues = null;
                NotifyOfPropertyChange(nameof(ParametersValuesJson));
                NotifyOfPropertyChange(nameof(ParametersValues));
            }
        }
        
        public Dictionary<string, object> ParametersValues
        {
            get
            {
                // Parses on first read. JSON that is "null", malformed or not an object yields an
                // empty dictionary, so the getter never returns null or throws for bad stored
                // text. Values come back as the types Json.NET picks for object, for example long
                // for whole numbers.
                if (_parametersValues == null)
                {
                    try
                    {
                        _parametersValues = JsonConvert.DeserializeObject<Dictionary<string, object>>(_parametersValuesJson) ?? new Dictionary<string, object>();
                    }
                    catch
                    {
                        _parametersValues = new Dictionary<string, object>();
                    }
                }
                return _parametersValues;
            }
            set
            {
                // Equals compares references here, so assigning the same instance after changing
                // it in place raises nothing; SetParameterValue is the path that announces
                // in-place changes.
                if (Equals(_parametersValues, value))
                    return;
                _parametersValues = value ?? new Dictionary<string, object>();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ParametersValuesJson)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ParametersValues)));
                // Keeps the stored string in step, although the JSON getter serializes the
                // dictionary anyway while it is cached.
                _parametersValuesJson = JsonConvert.SerializeObject(_parametersValues);
                NotifyOfPropertyChange(nameof(ParametersValues));
                NotifyOfPropertyChange(nameof(ParametersValuesJson));
            }
        }
        
        public string EquipmentName
        {
            get => _equipmentName;
            set
            {
                if (_equipmentName == value)
                    return;
                _equipmentName = value;
                // The equipment name feeds ObjectDisplayName, ReportObjectName and
                // SubstationDisplayLine, so all three are announced with it.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ObjectDisplayName)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReportObjectName)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubstationDisplayLine)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EquipmentName)));
            }
        }
        
        public string SubstationName
        {
            get => _substationName;
            set
            {
                if (_substationName == value)
                    return;
                _substationName = value;
                // The substation name feeds the same three derived names as the equipment name.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ObjectDisplayName)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReportObjectName)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubstationDisplayLine)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubstationName)));
            }
        }

        /// <summary>
        /// Get-only and created with the record; neither the DTO mapping nor Clone copies its
        /// items.
        /// </summary>
        public IObservableCollection<OperjRecordComment> Comments { get; } = new BindableCollection<OperjRecordComment>();

        public bool IsDraft => Status == OperjRecordStatus.Draft;
        
        public bool IsCommitted => Status == OperjRecordStatus.Committed;
        
        public bool IsSuperseded => Status == OperjRecordStatus.Superseded;
        
        /// <summary>
        /// Example: a superseded record with an equipment id gives false; a draft with only a
        /// substation id gives true.
        /// </summary>
        public bool CanGoToScheme => ((EquipmentId.HasValue || SubstationId.HasValue) && !IsSuperseded);
        
        public bool CanEdit => IsDraft;
        
        public bool CanDelete => IsDraft;
        
        public bool CanCommit => IsDraft;
        
        public bool CanSupersede => IsCommitted;
        
        /// <summary>
        /// Compares CreatedTime only, and both bounds are inclusive, so a record created exactly at
        /// from or to counts as in the period.
        /// </summary>
        public bool IsInPeriod(DateTime from, DateTime to)
        {
            return CreatedTime >= from && CreatedTime <= to;
        }
        
        public string ObjectDisplayName
        {
            get
            {
                // The equipment name wins; without it the substation name is shown, which may
                // itself be empty.
                if (string.IsNullOrEmpty(EquipmentName))
                    return SubstationName;
                return EquipmentName;
            }
        }
        
        public string SubstationDisplayLine
        {
            get
            {
                // A second line is given only when equipment is the main name; otherwise the
                // substation is already shown as the main name, so this is empty.
                if (string.IsNullOrEmpty(EquipmentName))
                    return string.Empty;
                return SubstationName;
            }
        }
        
        public string ReportObjectName
        {
            get
            {
                // Example: substation "PS-1" and equipment "T1" give "PS-1\T1". If either name is
                // empty, the result falls back to ObjectDisplayName, which is whichever name is
                // set.
                if (string.IsNullOrEmpty(EquipmentName) || string.IsNullOrEmpty(SubstationName))
                    return ObjectDisplayName;
                return SubstationName + "\\" + EquipmentName;
            }
        }
        
        public void SetParameterValue(string code, object value)
        {
            // Reading ParametersValues parses the JSON first if needed, so the value joins the
            // current set rather than an empty one. An existing code is overwritten.
            ParametersValues[code] = value;
            // The dictionary changed in place without a setter call, so both forms are announced
            // here.
            NotifyOfPropertyChange(nameof(ParametersValues));
            NotifyOfPropertyChange(nameof(ParametersValuesJson));
        }
        
        public OperjRecord Clone()
        {
            // The round trip through the DTO copies the stored fields into a new instance.
            // Parameter values pass through as JSON, so the clone parses its own dictionary
            // instead of sharing this one. Names are outside the mapping and are copied by hand,
            // and Comments start empty.
            var clone = this.MapToDto().MapToEntity();
            clone.EquipmentName = this.EquipmentName;
            clone.SubstationName = this.SubstationName;
            return clone;
        }
    }
}
