/*
 * Hosts the Telerik Reporting REST service under api/report for authorised users and leaves it out
 * of the OpenAPI document. Reports are stored through FileStorage and report sources are resolved
 * by the injected resolver.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Telerik.Reporting.Cache.File;
using Telerik.Reporting.Services;
using Telerik.Reporting.Services.AspNetCore;

namespace Belbeno.Oik.Web.Features.Documents
{
	[ApiController]
	[Route("api/report")]
	[OpenApiIgnore]
	[Authorize]
	public class ReportController : ReportsControllerBase
	{
		public ReportController(IReportSourceResolver reportSourceResolver) : base(new ReportServiceConfiguration
		{
			Storage = new FileStorage(),
			ReportSourceResolver = reportSourceResolver,
			HostAppId = "Belbeno.Oik.Web"
		})
		{
		}
	}
}
