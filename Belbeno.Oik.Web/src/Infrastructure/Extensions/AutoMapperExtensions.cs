/*
 * Lets code that holds only an IMapper check its mapping setup; AssertConfigurationIsValid throws
 * when any map has unmapped destination members.
 */
using AutoMapper;

namespace Belbeno.Oik.Web.Infrastructure.Extensions
{
    public static class AutoMapperExtensions
    {
        public static void ValidateConfiguration(this IMapper mapper)
        {
            mapper.ConfigurationProvider.AssertConfigurationIsValid();
        }
    }
}
