/*
 * A single-tile button widget bound to one stored UI profile by ID. The ID comes from the choices
 * list built by GetDocIdChoices and is checked in CanChangeDocIdAsync, which loads the record and
 * maps it into Profile. A click applies the profile's saved state after confirmation, or opens the
 * profiles manager when no profile is bound. Caption and tooltip depend on both Profile and
 * Config, so each path that changes either one recomputes them.
 */
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Ui.Widgets;

using AppBaseNs.Interfaces;
using System.Windows.Input;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;


namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.UiProfiles;

[Widget(
    FactoryId = FactoryIds.UiProfilesWidget,
    DocumentType = typeof(IUiProfilesWidget),
    FactoryName = "Профили",
    GroupId = 16,
    OrderIx = 14,
    Glyph = '\xE675')]
[ViewType(typeof(UiProfilesWidgetView))]
[Export(typeof(IUiProfilesWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class UiProfilesWidgetViewModel : DelegateButton, IUiProfilesWidget
{
	#region Fields

	readonly IInfrastructure _infr;
	readonly IShell _shell;
	UiProfileItem? _profile;
	UiProfilesWidgetSettings? _config;
	string? _configCaption;

	#endregion

	#region Properties

	public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.Init;
	
	public override KeyInputMethod DocIdInputMethod => KeyInputMethod.ComboBox;

	public override TileType TileType => TileType.Single;

	public override Cursor Cursor => Cursors.Hand;

	public UiProfileItem? Profile
	{
		get => _profile;
		private set
		{
			if (Equals(_profile, value))
				return;
			 
			_profile = value;

			// IsProfileReady is raised too because it is computed from Profile and has no setter
			// of its own.
			OnPropertyChanged(() => IsProfileReady);
			OnPropertyChanged(() => Profile);
		}
	}

	public UiProfilesWidgetSettings? Config
	{
		get => _config;
		private set
		{
			if (Equals(_config, value))
				return;

			_config = value;
			OnPropertyChanged(() => Config);
		}
	}

	public string? ConfigCaption
	{
		get => _configCaption;
		private set
		{
			if (string.Equals(_configCaption, value, StringComparison.Ordinal))
				return;

			_configCaption = value;
			OnPropertyChanged(() => ConfigCaption);
		}
	}

	public bool IsProfileReady => Profile != null;

	#endregion

	#region Construction

	[ImportingConstructor]
	public UiProfilesWidgetViewModel(IInfrastructure infr, IShell shell) : base(null)
	{
		_infr = infr;
		_shell = shell;

		var configProvider = AddConfigurationProvider<UiProfilesWidgetSettings>(DataObjectEditMethod.Dialog);
		// Runs when the settings object is replaced, such as after editing in the dialog; the
		// caption is recomputed since its mode may have changed.
		configProvider.SetOnReplaceInstance((p, config, arg) =>
		{
			Config = config;
			UpdateCaptionAndTooltip();
		});

		Width = 40;
		Height = 40;
	}

	protected override void OnInitialize()
	{
		// Loads stored settings before the first caption is built; while Config is null the
		// caption is empty.
		Config = TryGetConfiguration<UiProfilesWidgetSettings>();
		UpdateCaptionAndTooltip();
	}


	/// <summary>
	/// An empty ID clears the profile and is accepted; a key that is not UInt32, or one with no
	/// database record, shows an error toast and is rejected, leaving the current profile
	/// unchanged.
	/// </summary>
	protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object? documentContext)
	{
		// Пустые
		if (newId.IsEmpty)
		{
			Profile = null;
			UpdateCaptionAndTooltip();
			return true;
		}

		// Проверка типа
		if (newId.Type != VarKeyType.UInt32)
		{
			ShowToastError("Ошибка: некорректный идентификатор профиля");
			return false;
		}

		var profile = await _infr.DbService.DbReadUiProfileAsync((int)newId.UInt32Value);

		// Нет записи с таким ИД
		if (profile == null)
		{
			ShowToastError("Ошибка: закладка не найдена в базе");
			return false;
		}

		Profile = profile.MapToEntity();
		UpdateCaptionAndTooltip();
		return true;
	}

	/// <summary>
	/// Example: a profile named Night with CaptionMode Custom and CustomCaption "N" gives caption
	/// "N" and a tooltip ending in the quoted name Night, not the custom caption; with
	/// CustomCaption null the caption is null, so the tooltip is the plain apply text.
	/// </summary>
	void UpdateCaptionAndTooltip()
	{
		if (Profile?.Name == null)
		{
			ConfigCaption = "";
			ToolTip = Resources.Widgets_WidgetTooltip_OpenProfileManagementSettings;
		}
		else
		{
			switch (Config?.CaptionMode)
			{
				case OpenDocumentWidgetCaptionMode.Name:
					ConfigCaption = Profile.Name;
					break;

				case OpenDocumentWidgetCaptionMode.Custom:
					ConfigCaption = Config.CustomCaption;
					break;

				default:
					ConfigCaption = "";
					break;
			}

			ToolTip = string.IsNullOrWhiteSpace(ConfigCaption)
				? Resources.Widgets_WidgetTooltip_ApplyProfile
				: $"{Resources.Widgets_WidgetTooltip_ApplyProfile} \"{Profile.Name}\"";
		}
	}
	#endregion

	#region Commands implementation

	/// <summary>
	/// ApplyProfile is not awaited, so this returns while the environment may still be loading.
	/// </summary>
	protected override void ExecuteCoreMain(object? b)
	{
		if (Profile != null)
		{
			ApplyProfile();
			return;
		}

		_shell.ShowDocument(VarKeys.UiProfilesManager);
	}

	async void ApplyProfile()
	{
		if (!_infr.WindowModalService.Confirm("Подтвердите применение профиля \"" + Profile.Name + "\""))
			return;
		
		await _infr.LoadEnvironmentCoreAsync(Profile.Xml1, true, true, false);

	}

	#endregion

	#region Theme and sizes

	protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
	{
	}
	#endregion

	#region Choices


	public override IList<VarKeyPresentation> GetDocIdChoices()
	{
		// Reads every profile from the database on each call and labels each key with the profile
		// name.
		return _infr.DbService.DbReadUiProfiles().Select(dto => new VarKeyPresentation(new VarKey(dto.Id), dto.Name!)).ToList();
	}

	#endregion
}
