/*
 * Defines two enums: time intervals for filtering entries, each labelled with Russian display text
 * in its Description attribute, and the kinds of segment a preview can hold.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj {

  public enum OperjFilterInterval {
    [Description("Текущая смена")]
    CurrentShift,
    [Description("Прошлая смена")]
    PreviousShift,
    [Description("Сегодня")]
    Today,
    [Description("Вчера")]
    Yesterday,
    [Description("Неделя")]
    Week,
    [Description("Месяц")]
    Month
  }

  public enum OperjPreviewSegmentKind {
    Regular,
    Parameter,
    ParameterOptional,
    OptionalBlock,
  }
}
