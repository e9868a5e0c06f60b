namespace AppBaseNs.DataServices
{
    // Rows the DbService reads and writes (db/schema.sql; Dapper matches snake_case columns to these names).

    /// <summary>oik_operj_templates: a template of an operational journal record.</summary>
    public class OperjTemplateDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string TemplateText { get; set; }
        public bool IsActive { get; set; }
        public string Color { get; set; }
        public OperjBindingKind BindingKind { get; set; }
    }

    /// <summary>oik_operj_parameters: a parameter templates refer to; DefaultValue is JSON.</summary>
    public class OperjParameterDto
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public OperjParameterDataType DataType { get; set; }
        public string DefaultValue { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>oik_operj_parameter_enums: one choice of an enumerable parameter.</summary>
    public class OperjParameterEnumDto
    {
        public Guid Id { get; set; }
        public Guid ParameterId { get; set; }
        public string Code { get; set; }
        public string Label { get; set; }
        public int OrderIx { get; set; }
    }

    /// <summary>oik_operj_tags: a tag of journal records.</summary>
    public class OperjTagDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int OrderIx { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>oik_uiprofile: a saved interface profile (the layout as XML) of a user.</summary>
    public class UiProfileDto
    {
        public int Id { get; set; }
        public int? UserId { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public string Xml1 { get; set; }
    }

    /// <summary>oik_switch_form_log: one run of a switching form.</summary>
    public class SwitchFormLogDto
    {
        public Guid Id { get; set; }
        public Guid DocId { get; set; }
        public string DocName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string Operator { get; set; }
        public string Inspector { get; set; }
    }

    /// <summary>A map layer as the user's layer file (mapLayers.json) keeps it.</summary>
    public class MapLayerDto
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public int ZIndex { get; set; }
        public bool IsVisible { get; set; }
        public int MinZoom { get; set; }
        public bool IsLabelVisible { get; set; }
        public int LabelBaseZoom { get; set; }
        public int LabelMinZoom { get; set; }
        public string Color { get; set; }
        public string HoverColor { get; set; }
    }
}
