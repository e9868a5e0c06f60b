/*
 * Registers an AutoMapper map from CimBindingDto to CimBinding, matching members by name.
 */
using AppBaseNs.DataServices;
using AutoMapper;

namespace Belbeno.Oik.Modules.Scheme.CimModel
{
    public class CimMapProfile : Profile
    {
        public CimMapProfile()
        {
            CreateMap<CimBindingDto, CimBinding>();
        }
    }
}
