/*
 * Converts between CalcScript and CalcScriptDto in both directions as extension methods, copying
 * DocId, Script and IsEnabled field for field.
 */
using AppBaseNs.DataServices;
using AppBaseNs;

namespace AppBaseNs.DataPresentation;

public static class CalcScriptMapperExtensions
{
    public static CalcScript MapToEntity(this CalcScriptDto dto) => new CalcScript()
    {
        DocId = dto.DocId,
        Script = dto.Script,
        IsEnabled = dto.IsEnabled,
    };

    public static CalcScriptDto MapToDto(this CalcScript entity) => new CalcScriptDto()
    {
        DocId = entity.DocId,
        Script = entity.Script,
        IsEnabled = entity.IsEnabled,
    };
}
