/*
 * Registers AutoMapper maps in both directions between the data-service CalcScriptDto and the
 * presentation CalcScript, with members matched by name.
 */
using AutoMapper;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// Профиль отображения сценариев вычислений
    /// </summary>
    public class CalcScriptMapProfile : Profile
    {
        public CalcScriptMapProfile()
        {
            CreateMap<AppBaseNs.DataServices.CalcScriptDto, CalcScript>();
            CreateMap<CalcScript, AppBaseNs.DataServices.CalcScriptDto>();
        }
    }
}
