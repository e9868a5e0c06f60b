/*
 * Maps application settings DTOs onto Excel settings using AutoMapper's default name-matching
 * conventions.
 */
using AppBaseNs.DataServices;
using AutoMapper;


namespace Belbeno.Oik.Modules.Documents.Models
{

    public class ExcelMapProfile : Profile
    {

        public ExcelMapProfile()
        {
            CreateMap<AppSettingsDto, ExcelSettings>();
        }

    }
}
