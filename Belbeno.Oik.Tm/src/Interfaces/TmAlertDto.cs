using System;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// A row of oik_alerts as the SQL reads it (the property names are the column names).
  /// active/unack are null when the query does not select them.
  /// </summary>
  public class TmAlertDto
  {
    public byte[] alert_id { get; set; }
    public int importance { get; set; }
    public DateTime? on_time { get; set; }
    public DateTime? off_time { get; set; }
    public string type_name { get; set; }
    public string name { get; set; }
    /// <summary>The server data type code (TmNativeDefs.TmDataTypes).</summary>
    public int tm_type { get; set; }
    public int tma { get; set; }
    public int? class_id { get; set; }
    public string value_text { get; set; }
    public DateTime? cur_time { get; set; }
    public double? cur_value { get; set; }
    public bool? active { get; set; }
    public bool? unack { get; set; }
  }
}
