/*
 * Keeps a user's per-screen UI state and stores it in the browser's protected local storage, one
 * entry per login and target. Initialize must run first: it sets the storage key, then loads the
 * stored entry or writes the defaults when there is none. Screens that exist once hold one context
 * each. Screens opened per named item keep dictionaries keyed by name, filled through
 * SetNamedContext, which saves the whole state after each change.
 */
using System.Security.Cryptography;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Services;

public class UserContext : IUserContext
{
	private readonly ProtectedLocalStorage _localStorage;
	private readonly IPopupService _popupService;
	private readonly ILogger<UserContext> _logger;
	/// <summary>
	/// Each context starts as a new default object, so screens can read it before anything is
	/// loaded.
	/// </summary>
	public InfoContext InfoContext { get; private set; } = new();
	public MasterServiceTreeContext MasterServiceTreeContext { get; private set; } = new();
	public Dictionary<string, TmsConfigContext> TmsConfigContexts { get; private set; } = new();
	public CalcConfigContext CalcConfigContext { get; private set; } = new();
	public UserListContext UserListContext { get; private set; } = new();
	public BackupRestoreContext BackupRestoreContext { get; private set; } = new();
	public Dictionary<string, TmsMonitorContext> TmsMonitorContexts { get; private set; } = new();
	public Dictionary<string, DeltaMonitorContext> DeltaMonitorContexts { get; private set; } = new();
	public ThreadsListContext ThreadsListContext { get; private set; } = new();
	public MasterServiceLogContext MasterServiceLogContext { get; private set; } = new();
	public Dictionary<string, SecurityLogContext> SecurityLogsContext { get; private set; } = new();
	public ServerTreeContext ServerTreeContext { get; private set; } = new();

	/// <summary>
	/// Set by Initialize; SaveContext writes under whatever key is set here.
	/// </summary>
	private string _storageKey = string.Empty;

	public UserContext(ProtectedLocalStorage localStorage, IPopupService popupService, ILogger<UserContext> logger)
	{
		_localStorage = localStorage;
		_popupService = popupService;
		_logger = logger;
	}

	public async Task Initialize(string login, string target)
	{
		// For example, login "admin" and target "srv1" give the key "admin@srv1". Different users
		// or servers in one browser therefore keep separate state.
		_storageKey = login + "@" + target;
		ProtectedBrowserStorageResult<UserContextDto>? result = null;

		try
		{
			result = await _localStorage.GetAsync<UserContextDto>(_storageKey);
		}
		catch (CryptographicException e)
		{
			_logger.LogWarning("CryptographicException \"{msg}\" was thrown while trying to access protected local storage.\nApp directory content was probably moved", e.Message);
			_popupService.ShowToastError(L.UserContext__Error_CantGetContext);
		}

		// A missing entry and an unreadable one are handled alike: the current defaults are saved
		// so the next load finds a valid entry.
		if (result?.Value == null)
		{
			await SaveContext();

			return;
		}

		SetContextFromDto(result.Value.Value);
	}

	/// <summary>
	/// Null properties keep their defaults, so an entry missing some contexts still loads the ones
	/// it has.
	/// </summary>
	private void SetContextFromDto(UserContextDto dto)
	{
		if (dto.InfoContext != null)
		{
			InfoContext = dto.InfoContext;
		}

		if (dto.MasterServiceTreeContext != null)
		{
			MasterServiceTreeContext = dto.MasterServiceTreeContext;
		}

		if (dto.CalcConfigContext != null)
		{
			CalcConfigContext = dto.CalcConfigContext;
		}

		if (dto.UserListContext != null)
		{
			UserListContext = dto.UserListContext;
		}

		if (dto.ThreadsListContext != null)
		{
			ThreadsListContext = dto.ThreadsListContext;
		}

		if (dto.MasterServiceLogContext != null)
		{
			MasterServiceLogContext = dto.MasterServiceLogContext;
		}

		if (dto.ServerTreeContext != null)
		{
			ServerTreeContext = dto.ServerTreeContext;
		}

		if (dto.TmsConfigContexts != null)
		{
			TmsConfigContexts = dto.TmsConfigContexts;
		}

		if (dto.TmsMonitorContexts != null)
		{
			TmsMonitorContexts = dto.TmsMonitorContexts;
		}

		if (dto.DeltaMonitorContexts != null)
		{
			DeltaMonitorContexts = dto.DeltaMonitorContexts;
		}

		if (dto.SecurityLogsContext != null)
		{
			SecurityLogsContext = dto.SecurityLogsContext;
		}

		if (dto.BackupRestoreContext != null)
		{
			BackupRestoreContext = dto.BackupRestoreContext;
		}
	}

	/// <summary>
	/// Writes all contexts as one entry. The DTO holds the same object references as the
	/// properties, so every change made to them since the last save goes out.
	/// </summary>
	public async Task SaveContext()
	{
		var dto = new UserContextDto
		{
			InfoContext = InfoContext,
			MasterServiceTreeContext = MasterServiceTreeContext,
			TmsConfigContexts = TmsConfigContexts,
			CalcConfigContext = CalcConfigContext,
			UserListContext = UserListContext,
			BackupRestoreContext = BackupRestoreContext,
			TmsMonitorContexts = TmsMonitorContexts,
			DeltaMonitorContexts = DeltaMonitorContexts,
			ThreadsListContext = ThreadsListContext,
			MasterServiceLogContext = MasterServiceLogContext,
			SecurityLogsContext = SecurityLogsContext,
			ServerTreeContext = ServerTreeContext,
		};

		await _localStorage.SetAsync(_storageKey, dto);
	}

	/// <summary>
	/// Adds or replaces the context under its name in the dictionary that matches its runtime type,
	/// then saves. A context of any other type is ignored and nothing is saved.
	/// </summary>
	public async Task SetNamedContext(string name, NamedContext context)
	{
		switch (context)
		{
			case TmsConfigContext tmsConfigContext:
			{
				if (TmsConfigContexts.ContainsKey(name))
				{
					TmsConfigContexts[name] = tmsConfigContext;
				}
				else
				{
					TmsConfigContexts.Add(name, tmsConfigContext);
				}

				break;
			}
			case TmsMonitorContext tmsContext:
			{
				if (TmsMonitorContexts.ContainsKey(name))
				{
					TmsMonitorContexts[name] = tmsContext;
				}
				else
				{
					TmsMonitorContexts.Add(name, tmsContext);
				}

				break;
			}
			case DeltaMonitorContext deltaMonitorContext:
			{
				if (DeltaMonitorContexts.ContainsKey(name))
				{
					DeltaMonitorContexts[name] = deltaMonitorContext;
				}
				else
				{
					DeltaMonitorContexts.Add(name, deltaMonitorContext);
				}

				break;
			}
			case SecurityLogContext securityLogContext:
			{
				if (SecurityLogsContext.ContainsKey(name))
				{
					SecurityLogsContext[name] = securityLogContext;
				}
				else
				{
					SecurityLogsContext.Add(name, securityLogContext);
				}

				break;
			}
			default:
				return;
		}

		await SaveContext();
	}

	/// <summary>
	/// Shape of the stored entry. Its properties can come back null from storage, and
	/// SetContextFromDto checks each one.
	/// </summary>
	private class UserContextDto
	{
		public InfoContext InfoContext { get; set; }
		public MasterServiceTreeContext MasterServiceTreeContext { get; set; }
		public Dictionary<string, TmsConfigContext> TmsConfigContexts { get; set; }
		public CalcConfigContext CalcConfigContext { get; set; }
		public UserListContext UserListContext { get; set; }
		public BackupRestoreContext BackupRestoreContext { get; set; }
		public Dictionary<string, TmsMonitorContext> TmsMonitorContexts { get; set; }
		public Dictionary<string, DeltaMonitorContext> DeltaMonitorContexts { get; set; }
		public ThreadsListContext ThreadsListContext { get; set; }
		public MasterServiceLogContext MasterServiceLogContext { get; set; }
		public Dictionary<string, SecurityLogContext> SecurityLogsContext { get; set; }
		public ServerTreeContext ServerTreeContext { get; set; }
	}
}
