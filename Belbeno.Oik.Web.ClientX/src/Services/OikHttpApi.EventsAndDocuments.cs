/*
 * Fetches event archive entries, impulse archive values, placard, document and scheme data for the
 * web client. Each method creates a query object, fills its Request if there is one, and awaits
 * SendQuery from the rest of this partial class. It then reads the Response that SendQuery leaves
 * on that object and maps it into client models, tuples or raw bytes. The order is the same in
 * every method: build the query, await SendQuery, then read Response.
 */
using BlazorPro.BlazorSize;

using Blazored.LocalStorage;

using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Charts;
using Belbeno.Oik.Web.ClientX.Models.Documents;
using Belbeno.Oik.Web.ClientX.Models.Events;
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;
using Belbeno.Oik.Web.Shared.EndpointModels.Events;
using Belbeno.Oik.Web.Shared.EndpointModels.ImpulseArchive;
using Belbeno.Oik.Web.Shared.EndpointModels.Model;
using Belbeno.Oik.Web.Shared.EndpointModels.Placards;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;

using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR.Client;

using Newtonsoft.Json;

using System.Net.Http.Json;

using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Services {
	public partial class OikHttpApi : IOikHttpApi {
		public async Task<(int, int, List<TmEventOrUserAction>)> GetEventsArchive(TmEventFilter filter) {
			// Splits the filter's address list into status and analog parts, which go in separate
			// request fields.
			var (statuses, analogs) = TmUtil.TmAddrListStringToArrays(filter.TmAddrList);
			// List-valued filters are sent as comma-joined strings and enums as their int values.
			// For example, NoteTagIds [3, 7] becomes "3,7" and an empty list becomes "".
			// Categories are cast to int first, so numbers rather than enum names are joined.
			var data = new EventsArchiveData {
				Request = new EventsArchiveRequest {
					StartTime = filter.StartTime,
					EndTime = filter.EndTime,
					Importances = (int) filter.Importances,
					Types = (int) filter.Types,
					Statuses = string.Join(",", statuses),
					Analogs = string.Join(",", analogs),
					ExcludeFromReserve = filter.ExcludeFromReserve,
					HasNoteComment = filter.HasNoteComment,
					HasNoteTime = filter.HasNoteTime,
					NoteTagIds = string.Join(",", filter.NoteTagIds),
					StatusClassIds = string.Join(",", filter.StatusClassIdList),
					UserActionsCategories = string.Join(",", filter.Categories.Cast<int>()), 
					Source = (int)filter.Source,
					Equipment = string.Join(",", filter.EquipmentList),
				}
			};
			await SendQuery(data);
			// Tuple order is (page Count, TotalCount, events), with each DTO converted by
			// CreateFromDto.
			return (data.Response.Count, data.Response.TotalCount, data.Response.Events.Select(TmEventOrUserAction.CreateFromDto).ToList());
		}

		/// <summary>
		/// The start and end times are forwarded even when null, and step goes to the server
		/// unchanged.
		/// </summary>
		public async Task<List<AnalogRetroPoint>> GetImpulseArchiveAverage(string analog, DateTime? startTime, DateTime? endTime, int step) {
			var data = new ImpulseArchiveAverageData {
				Request = new ImpulseArchiveAverageRequest {
					Analog = analog,
					StartTime = startTime,
					EndTime = endTime,
					Step = step,
				}
			};
			await SendQuery(data);
			// Each retro point is copied into a client model, with its value cast to decimal.
			return data.Response.Retro.Select(x => new AnalogRetroPoint {
				Value = (decimal)x.Value,
				Time = x.Time,
				IsUnreliable = x.IsUnreliable,
			}).ToList();
		}

		/// <summary>
		/// Same mapping as the average query, but with no step parameter.
		/// </summary>
		public async Task<List<AnalogRetroPoint>> GetImpulseArchiveInstant(string analog, DateTime? startTime, DateTime? endTime) {
			var data = new ImpulseArchiveInstantData {
				Request = new ImpulseArchiveInstantRequest {
					Analog = analog,
					StartTime = startTime,
					EndTime = endTime,
				}
			};
			await SendQuery(data);
			return data.Response.Retro.Select(x => new AnalogRetroPoint {
				Value = (decimal)x.Value,
				Time = x.Time,
				IsUnreliable = x.IsUnreliable,
			}).ToList();
		}

		/// <summary>
		/// Same request shape and mapping as GetImpulseArchiveAverage, sent as a slices query.
		/// </summary>
		public async Task<List<AnalogRetroPoint>> GetImpulseArchiveSlices(string analog, DateTime? startTime, DateTime? endTime, int step) {
			var data = new ImpulseArchiveSlicesData {
				Request = new ImpulseArchiveSlicesRequest {
					Analog = analog,
					StartTime = startTime,
					EndTime = endTime,
					Step = step,
				}
			};
			await SendQuery(data);
			return data.Response.Retro.Select(x => new AnalogRetroPoint {
				Value = (decimal)x.Value,
				Time = x.Time,
				IsUnreliable = x.IsUnreliable,
			}).ToList();
		}

		/// <summary>
		/// A null index is forwarded as is, and the server's Result flag is returned.
		/// </summary>
		public async Task<bool> GetIsPlacardIndexTaken(int typeId, int? index) {
			var data = new PlacardsIsIndexTakenData {
				Request = new PlacardsIsIndexTakenRequest {
					TypeId = typeId,
					Index = index,
				}
			};
			await SendQuery(data);
			return data.Response.Result;
		}
		
		public async Task<List<EventsFilterTemplate>> GetEventsArchiveFilterTemplates() {
			var data = new EventsArchiveFilterTemplatesData();
			await SendQuery(data);
			// Each template's Json1 is deserialized with Newtonsoft. If that yields null, for
			// example for the JSON text "null", an empty context is used so every template gets a
			// non-null context. Malformed JSON makes DeserializeObject throw, which fails the
			// whole call.
			return data.Response.Templates.Select(x => new EventsFilterTemplate(x.Name, JsonConvert.DeserializeObject<EventsFilterTemplateContext>(x.Json1) ?? new EventsFilterTemplateContext())).ToList();
		}

		public async Task<List<EventTag>> GetEventTags() {
			var data = new EventsTagsData();
			await SendQuery(data);
			return data.Response.Tags.Select(EventTag.CreateFromDto).ToList();
		}

		#region Documents
		
		public async Task<List<DocumentEntity>> GetDocumentCatalog() {
			var data = new DocumentCatalogData();
			await SendQuery(data);
			return data.Response.Documents.Select(DocumentEntity.CreateFromCatalogDto).ToList();
		}
		
		/// <summary>
		/// Returns (Name, DocType, GroupId). DocType is cast from int to DocumentType, and C# does
		/// not check that the value is a defined member.
		/// </summary>
		public async Task<(string, DocumentType, int?)> GetDocumentInfo(Guid id) {
			var data = new DocumentData {
				Request = new DocumentRequest {
					Id = id,
				}
			};
			await SendQuery(data);
			return (data.Response.Name, (DocumentType)data.Response.DocType, data.Response.GroupId);
		}
		
		/// <summary>
		/// Sends the same DocumentData query as GetDocumentInfo but keeps only the name.
		/// </summary>
		public async Task<string> GetDocumentName(Guid id) {
			var data = new DocumentData {
				Request = new DocumentRequest {
					Id = id,
				}
			};
			await SendQuery(data);
			return data.Response.Name;
		}

		/// <summary>
		/// For this query, Response is itself the raw file byte array.
		/// </summary>
		public async Task<byte[]> GetPdfContent(Guid id) {
			var data = new PdfContentData {
				Request = new PdfContentRequest {
					Id = id,
				}
			};
			await SendQuery(data);
			return data.Response;
		}
		
		public async Task<byte[]> GetSvgContent(Guid id) {
			var data = new SvgContentData {
				Request = new SvgContentRequest {
					Id = id,
				}
			};
			await SendQuery(data);
			return data.Response;
		}
		#endregion
		#region Schemes

		public async Task<(string, int, int?, bool, SchemeExtraInfo)> GetSchemeInfo(Guid id) {
			var data = new SchemeInfoData{
				Request = new SchemeInfoRequest {
					Id = id,
				}
			};
			await SendQuery(data);
			// The last tuple element bundles the scheme's default X, Y and scale into
			// SchemeExtraInfo.
			return (data.Response.Name, data.Response.SchemeId, data.Response.GroupId, data.Response.IsInModel, new SchemeExtraInfo(data.Response.DefaultX, data.Response.DefaultY, data.Response.DefaultScale));
		}
		
		public async Task<byte[]> GetSchemeContent(Guid id) {
			var data = new SchemeContentData{
				Request = new SchemeContentRequest {
					Id = id,
				}
			};
			await SendQuery(data);
			// Returns the raw scheme bytes exactly as received.
			return data.Response;
		}
		
		#endregion
	}
}
