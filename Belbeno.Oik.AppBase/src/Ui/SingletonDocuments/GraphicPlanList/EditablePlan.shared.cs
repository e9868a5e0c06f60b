/*
 * Edits one graphic plan record and converts between the database dto and the units shown in the
 * editor. The constructor fills a value-type EditableData from the dto, turning the step in
 * seconds into minutes and the margin fractions into percents, or fills it with defaults. It then
 * pushes the TMA numbers into the two EditableTma inputs and resolves their tag names.
 * OnShowBefore snapshots _data by value. OnOk reads the inputs back and either updates or inserts
 * the record. OnShowAfter reloads the tag names after OK, or on cancel restores the snapshot and
 * the inputs. ToDto reverses the unit conversions.
 */
using System;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Editors;
using AppBaseNs.UiServices;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Ui.SingletonDocuments.GraphicPlanList;

internal class EditablePlan : EditableModel
{
    /// <summary>
    /// Used only to look up tag names in QueryTagName.
    /// </summary>
    private readonly IOikDataApi _dataApi;
    /// <summary>
    /// A struct, so assigning it to _backupData copies every field. The properties pass its fields
    /// by ref to SetPropertyValue.
    /// </summary>
    private EditableData _data;
    private EditableData _backupData;

    public override string EntityName => "Плановый график";

    protected override Type LocateEditorInterfaceType() => typeof(IPlanEditorDocument);

    public Guid Id { get; set; }

    public string Name
    {
        get => _data.Name;
        set => SetPropertyValue(ref _data.Name, value);
    }

    public float Nom
    {
        get => _data.Nom;
        set => SetPropertyValue(ref _data.Nom, value);
    }

    public int PlanStepInMinutes
    {
        get => _data.PlanStepInMinutes;
        set => SetPropertyValue(ref _data.PlanStepInMinutes, value);
    }

    public int FaultMarginUpperInPercent
    {
        get => _data.FaultMarginUpperInPercent;
        set => SetPropertyValue(ref _data.FaultMarginUpperInPercent, value);
    }

    public int FaultMarginLowerInPercent
    {
        get => _data.FaultMarginLowerInPercent;
        set => SetPropertyValue(ref _data.FaultMarginLowerInPercent, value);
    }

    public string PlanTagName
    {
        get => _data.PlanTagName;
        private set => SetPropertyValue(ref _data.PlanTagName, value);
    }

    public string FactTagName
    {
        get => _data.FactTagName;
        private set => SetPropertyValue(ref _data.FactTagName, value);
    }

    /// <summary>
    /// While the editor is open, the addresses live in these inputs. _data.PlanTma and
    /// _data.FactTma are synced with them only by DataToInput and InputToData.
    /// </summary>
    public EditableTma FactTma { get; } = new (TmaType.Analog);

    public EditableTma PlanTma { get; } = new (TmaType.Analog);


    public EditablePlan(GraphicPlanDto? dto)
    {
        _dataApi = Infrastructure.Instance.OikDataApi;
        if (dto != null)
        {
            Id = dto.Id;
            _data.Name = dto.ObjectName;
            _data.PlanTma = (uint)dto.PlanTma;
            _data.FactTma = (uint)dto.FactTma;
            // The dto step is in seconds, as ToDto multiplies by 60. Integer division drops any
            // remainder, so 90 seconds becomes 1 minute.
            _data.PlanStepInMinutes = dto.PlanStep / 60;
            // The dto margin is a fraction, so 0.05 becomes 5 percent.
            _data.FaultMarginUpperInPercent = ConvertUtils.ToInt(dto.FaultMarginUpper * 100, 5);
            _data.FaultMarginLowerInPercent = ConvertUtils.ToInt(dto.FaultMarginLower * 100, 5);
            _data.Nom = dto.Nominal;
        }
        else
        {
            // Defaults for a new plan: a one-minute step, 5 percent margins both ways and a
            // nominal of 0.
            _data.PlanStepInMinutes = 1;
            _data.FaultMarginUpperInPercent = 5;
            _data.FaultMarginLowerInPercent = 5;
            _data.Nom = 0;
        }

        // The inputs must hold the addresses before LoadExtraData reads them to find tag names.
        DataToInput();
        LoadExtraData();
    }

    private void DataToInput()
    {
        PlanTma.UnsafeSetSqlValue(TmaType.Analog, _data.PlanTma);
        FactTma.UnsafeSetSqlValue(TmaType.Analog, _data.FactTma);
    }

    private void InputToData()
    {
        _data.PlanTma = (uint)PlanTma.GetData().ToSqlTma();
        _data.FactTma = (uint)FactTma.GetData().ToSqlTma();
    }

    public override void OnShowBefore(IEditorDocument editor)
    {
        // Copies the struct, so later edits to _data leave the snapshot intact.
        _backupData = _data;
    }

    public override bool OnOk(IEditorDocument editor)
    {
        // Must run before ToDto, or the dto would carry the addresses from before the edit.
        InputToData();

        var inf = Infrastructure.Instance;
        var dto = ToDto();

        switch (editor.EditorMode)
        {
            case EditorMode.Edit:
                inf.DbService.DbUpdateGraphicPlan(dto);
                break;
            case EditorMode.Add:
                inf.DbService.DbInsertGraphicPlan(dto);
                // Copies dto.Id back after the insert, so the model carries whatever id the insert
                // leaves in the dto. Other editor modes make no database call but still return
                // true.
                Id = dto.Id;
                break;
        }

        return true;
    }

    public override void OnShowAfter(IEditorDocument editor, bool dialogResult)
    {
        if (dialogResult)
        {
            InputToData();
            LoadExtraData();
            return;
        }

        // On cancel, restores the snapshot and rewrites the inputs, so the shown addresses revert
        // too.
        _data = _backupData;
        DataToInput();
    }

    private void LoadExtraData()
    {
        PlanTagName = QueryTagName(PlanTma.GetData().ToTmAddr());
        FactTagName = QueryTagName(FactTma.GetData().ToTmAddr());
    }

    /// <summary>
    /// Returns null for a missing address, for point 0, or when no tag can be created. Otherwise it
    /// waits synchronously for the tag's properties to load and returns the tag's name.
    /// </summary>
    private string? QueryTagName(TmAddr? tmAddr)
    {
        if (tmAddr == null || tmAddr.Point == 0)
        {
            return null;
        }

        var tag = TmTag.Create(tmAddr);
        if (tag == null)
        {
            return null;
        }

        _dataApi.UpdateTagPropertiesAndClassData(tag).Wait();
        return tag.Name;
    }

    /// <summary>
    /// Reverses the constructor's conversions: 5 minutes becomes 300, and 5 percent becomes 0.05f.
    /// The uint addresses are cast to int.
    /// </summary>
    public GraphicPlanDto ToDto()
    {
        return new GraphicPlanDto
        {
            Id = Id,
            ObjectName = _data.Name,
            PlanTma = (int)_data.PlanTma,
            FactTma = (int)_data.FactTma,
            PlanStep = _data.PlanStepInMinutes * 60,
            FaultMarginLower = _data.FaultMarginLowerInPercent / 100f,
            FaultMarginUpper = _data.FaultMarginUpperInPercent / 100f,
            Nominal = _data.Nom
        };
    }

    private struct EditableData
    {
        internal string Name;
        internal uint PlanTma;
        internal uint FactTma;
        internal int PlanStepInMinutes;
        internal int FaultMarginUpperInPercent;
        internal int FaultMarginLowerInPercent;
        internal float Nom;
        internal string PlanTagName;
        internal string FactTagName;
    }
}
