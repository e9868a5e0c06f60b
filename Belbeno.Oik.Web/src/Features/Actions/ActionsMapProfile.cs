/*
 * Registers an AutoMapper map from control-script conditions to the script-check response's
 * condition DTO.
 */
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Web.Features.Actions;

public class ActionsMapProfile : Profile
{
    public ActionsMapProfile()
    {
        CreateMap<TmControlScriptCondition, QueryTelecontrolScript.Response.ConditionDto>();
    }
}
