/*
 * Each public method talks to the server the same way: it fills the Request of a fresh query-data
 * object, awaits SendQuery with that object, and then reads data.Response from the same object.
 * The response DTOs are mapped into client models through their factory methods. Nothing is shared
 * between calls, since every call builds its own data object. The methods cover lookups of
 * statuses and analogs, control-script checks, analog alarms, tags with blocked events, and named
 * tag sets that are created, fetched and deleted by name and type.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.ClientX.Services
{
	public partial class OikHttpApi : IOikHttpApi
	{
		/// <inheritdoc />
		public async Task<(List<TmStatus> Statuses, int TotalCount)> GetTmStatusLookup(TmLookupFilter filter)
		{
			TmStatusLookupData data;
			// Zero flags and unset time options are sent as null rather than 0. The class ids are
			// joined with commas, so ids 3 and 7 become "3,7" and an empty list becomes an empty
			// string.
			data = new()
			{
				Request = new()
				{
					S2Status = filter.S2Status,
					Flags = filter.Flags == 0 ? null : (int)filter.Flags,
					ChangeTimeOption = filter.ChangeTimeOption is null ? null : (int)filter.ChangeTimeOption,
					ChangeTimeMinutes = filter.ChangeTimeMinutes,
					UpdateTimeOption = filter.UpdateTimeOption is null ? null : (int)filter.UpdateTimeOption,
					UpdateTimeMinutes = filter.UpdateTimeMinutes,
					ClassIds = string.Join(',', filter.ClassIdList)
				}
			};
			await SendQuery(data);
			// The result is read from data.Response after the await, so the method depends on
			// SendQuery having filled it. TotalCount comes from the server and may differ from the
			// number of statuses returned.
			return (data.Response.Statuses.Select(TmStatus.CreateFromFullDto).ToList(), data.Response.TotalCount);
		}

		/// <inheritdoc />
		public async Task<(List<TmAnalog> Analogs, int TotalCount)> GetTmAnalogLookup(TmLookupFilter filter)
		{
			TmAnalogLookupData data;
			// The request has the same shape as the status lookup but carries no S2Status.
			data = new()
			{
				Request = new()
				{
					Flags = filter.Flags == 0 ? null : (int)filter.Flags,
					ChangeTimeOption = filter.ChangeTimeOption is null ? null : (int)filter.ChangeTimeOption,
					ChangeTimeMinutes = filter.ChangeTimeMinutes,
					UpdateTimeOption = filter.UpdateTimeOption is null ? null : (int)filter.UpdateTimeOption,
					UpdateTimeMinutes = filter.UpdateTimeMinutes,
					ClassIds = string.Join(',', filter.ClassIdList)
				}
			};
			await SendQuery(data);
			return (data.Response.Analogs.Select(TmAnalog.CreateFromFullDto).ToList(), data.Response.TotalCount);
		}

		/// <inheritdoc />
		public async Task<(bool IsScriptMet, List<TmControlScriptCondition> Conditions)> CheckControlScript(TmStatus tmStatus, TmControlCommand command)
		{
			TmControlScriptData data;
			// The status is sent by its short address string together with the command, and not as
			// a full object.
			data = new()
			{
				Request = new()
				{
					Status = tmStatus.TmAddr.ToShortString(),
					Command = command
				}
			};
			await SendQuery(data);
			return (data.Response.IsScriptMet, data.Response.Conditions.Select(TmControlScriptCondition.CreateFromDto).ToList());
		}

		/// <inheritdoc />
		public async Task<(bool IsScriptMet, List<TmControlScriptCondition> Conditions)> CheckControlScript(TmAnalog tmAnalog)
		{
			// The analog overload reuses the status overload's return shape but uses the
			// regulate-script query, which sends only the analog's address.
			TmRegulateScriptData data;
			data = new()
			{
				Request = new()
				{
					Analog = tmAnalog.TmAddr.ToShortString(),
				}
			};
			await SendQuery(data);
			return (data.Response.IsScriptMet, data.Response.Conditions.Select(TmControlScriptCondition.CreateFromDto).ToList());
		}

		/// <inheritdoc />
		public async Task<List<TmAlarm>> GetTmAnalogAlarms(TmAnalog tmAnalog)
		{
			TmAnalogAlarmsData data;
			data = new()
			{
				Request = new()
				{
					Analog = tmAnalog.TmAddr.ToShortString(),
				}
			};
			await SendQuery(data);
			// The caller's analog is passed to each alarm, so every alarm refers back to the same
			// instance.
			return data.Response.TmAlarms.Select(x => TmAlarm.CreateFromDto(x, tmAnalog)).ToList();
		}

		/// <inheritdoc />
		public async Task<List<TmTag>> GetTmTagsWithBlockedEvents()
		{
			TmTagsWithBlockedEventsData data;
			data = new();
			await SendQuery(data);
			List<TmTag> tmTags = new();
			foreach (TmTagsWithBlockedEventsResponse.Dto item in data.Response.Tags)
			{
				// The address is parsed with TmType.Unknown because the response carries no type.
				TmTag tmTag = TmTag.Create(TmAddr.Parse(item.TmAddrString, TmType.Unknown));
				// A tag with no block time is still added to the result, just without a name or
				// block time set.
				if (item.EventBlockTime is not null)
				{
					tmTag.SetBlockedEventsData(item.Name, (DateTime)item.EventBlockTime);
				}
				tmTags.Add(tmTag);
			}
			return tmTags;
		}

		/// <inheritdoc />
		public async Task CreateTmTagNamedSet(string name, TmType tmType, IReadOnlyCollection<TmTag> tmTags)
		{
			TmTagNamedSetCreateData data;
			data = new()
			{
				Request = new()
				{
					Name = name,
					TmType = (int)tmType,
					TmAddrStrings = tmTags.Select(x => x.TmAddr.ToShortString()).ToList()
				}
			};
			await SendQuery(data);
		}

		/// <inheritdoc />
		public async Task<(List<TmStatusRecord> Statuses, List<TmAnalogRecord> Analogs, List<TmAccumRecord> Accums)> GetTmTagsNamedSetsUpdatedValues(string? nameStatuses, string? nameAnalogs, string? nameAccums)
		{
			// A null set name is passed through unchanged. Each of the three lists in the result
			// is mapped from its own response collection.
			TmTagNamedSetFetchUpdatedData data;
			data = new()
			{
				Request = new()
				{
					NameStatuses = nameStatuses,
					NameAnalogs = nameAnalogs,
					NameAccums = nameAccums
				}
			};
			await SendQuery(data);
			return (
				data.Response.Statuses.Select(TmStatusRecord.CreateFromDto).ToList(),
				data.Response.Analogs.Select(TmAnalogRecord.CreateFromDto).ToList(),
				data.Response.Accums.Select(TmAccumRecord.CreateFromDto).ToList()
				);
		}

		/// <inheritdoc />
		public async Task<(List<TmStatusRecord> Statuses, List<TmAnalogRecord> Analogs, List<TmAccumRecord> Accums)> GetTmTagsNamedSetsAllValues(string? nameStatuses, string? nameAnalogs, string? nameAccums)
		{
			// The request matches the updated-values fetch and differs only in the query type,
			// which asks for all values.
			TmTagNamedSetFetchAllData data;
			data = new()
			{
				Request = new()
				{
					NameStatuses = nameStatuses,
					NameAnalogs = nameAnalogs,
					NameAccums = nameAccums
				}
			};
			await SendQuery(data);
			return (
				data.Response.Statuses.Select(TmStatusRecord.CreateFromDto).ToList(),
				data.Response.Analogs.Select(TmAnalogRecord.CreateFromDto).ToList(),
				data.Response.Accums.Select(TmAccumRecord.CreateFromDto).ToList()
				);
		}

		/// <inheritdoc />
		public async Task DeleteTmTagNamedSet(string name, TmType tmType)
		{
			TmTagNamedSetDeleteData data;
			data = new()
			{
				Request = new()
				{
					Name = name,
					TmType = (int)tmType
				}
			};
			// Nothing is read back from the response, so the call succeeds unless SendQuery
			// throws.
			await SendQuery(data);
		}
	}
}
