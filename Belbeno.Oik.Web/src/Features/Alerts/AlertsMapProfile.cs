/*
 * Registers the AutoMapper mapping from TmAlert to the alert list DTO.
 */
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Web.Features.Alerts
{
	public class AlertsMapProfile : Profile
	{
		public AlertsMapProfile()
		{
			CreateMap<TmAlert, QueryAlerts.Response.Dto>();
		}
	}
}
