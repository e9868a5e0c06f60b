/*
 * Tile button that launches an external program described by StartProcessWidgetSettings. The
 * settings are read on initialization and replaced through the configuration provider, and each
 * time UpdateFromConfig derives the caption, custom image and tooltip from them. On click,
 * ExecuteCoreMain can ask for confirmation. It builds one argument string from login info,
 * configured arguments and prompted extras, passes it through the infrastructure's argument
 * processing and starts the process, reporting failures as a toast.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Controls;
using AppBaseNs;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.StartProcess;

[Widget(
	FactoryId = FactoryIds.StartProcessWidget,
	DocumentType = typeof(IStartProcessWidget),
	FactoryName = "Запуск программ",
	GroupId = 16,
	OrderIx = 10,
	Glyph = '\uE65A'
)]
[ViewType(typeof(StartProcessWidgetView))]
[Export(typeof(IStartProcessWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
// ReSharper disable once InconsistentNaming
public sealed class StartProcessWidgetViewModel : DelegateButton, IStartProcessWidget {
	public override TileType TileType => TileType.Single;

	private StartProcessWidgetSettings _config;
	public StartProcessWidgetSettings Config
	{
		get => _config;
		private set
		{
			if (Equals(_config, value))
				return;
			_config = value;
			OnPropertyChanged(nameof(Config));
		}
	}

	private string _configcaption;
	public string ConfigCaption
	{
		get => _configcaption;
		private set
		{
			if (string.Equals(_configcaption, value, StringComparison.Ordinal))
				return;
			_configcaption = value;
			// HasConfigCaption is computed from this value, so its change is raised here too;
			// ConfigImageBase64 does the same for HasConfigCustomImage.
			OnPropertyChanged(nameof(HasConfigCaption));
			OnPropertyChanged(nameof(ConfigCaption));
		}
	}

	private string _configimagebase64;
	public string ConfigImageBase64
	{
		get => _configimagebase64;
		private set
		{
			if (string.Equals(_configimagebase64, value, StringComparison.Ordinal))
				return;
			_configimagebase64 = value;
			OnPropertyChanged(nameof(HasConfigCustomImage));
			OnPropertyChanged(nameof(ConfigImageBase64));
		}
	}

	public bool HasConfigCaption => !string.IsNullOrEmpty(ConfigCaption);
	public bool HasConfigCustomImage => !string.IsNullOrEmpty(ConfigImageBase64);

	[ImportingConstructor]
	public StartProcessWidgetViewModel()
	{
		Width = 40;
		Height = 40;

		// Configuration changes made in the editor arrive here. Storing the new settings and
		// re-running UpdateFromConfig keeps caption, image and tooltip in step without waiting for
		// re-initialization.
		AddConfigurationProvider<StartProcessWidgetSettings>(DataObjectEditMethod.Object)
			.SetOnReplaceInstance((p, config, payload) =>
			{
				Config = config;

				UpdateFromConfig();
			});
	}

	protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
	{
	}

	protected override void OnInitialize()
	{
		Config = TryGetConfiguration<StartProcessWidgetSettings>();
		UpdateFromConfig();
	}

	private void UpdateFromConfig()
	{
		ConfigImageBase64 = string.IsNullOrEmpty(Config?.CustomImageBase64) ? null : Config.CustomImageBase64;

		// Without a filename the tile shows no caption and no tooltip, whatever the caption mode.
		if (string.IsNullOrEmpty(Config?.Filename))
		{
			ConfigCaption = "";
			ToolTip = "";
			return;
		}

		// Example: Filename C:\Tools\run.exe in Name mode gives caption run.exe and tooltip
		// "Запустить run.exe". Custom uses CustomCaption as given. Any other mode falls through to
		// an empty caption, with the file name only in the tooltip.
		switch (Config?.CaptionMode)
		{
			case StartProcessWidgetCaptionMode.Name:
				ConfigCaption = Path.GetFileName(Config.Filename);
				ToolTip = "Запустить " + ConfigCaption;
				return;
			case StartProcessWidgetCaptionMode.Custom:
				ConfigCaption = Config.CustomCaption;
				ToolTip = "Запустить " + ConfigCaption;
				return;
		}

		ConfigCaption = "";
		ToolTip = "Запустить " + Path.GetFileName(Config.Filename);
	}
	
	protected override void ExecuteCoreMain(object parameter)
	{
		// Check if no filename configured
		if (string.IsNullOrEmpty(Config?.Filename))
			return;

		// Gather messages
		// ... first, security confirmation
		if (Config.RequireConfirmation)
		{
			var accepted = Infrastructure.WindowModalService.Confirm(new ConfirmDialogOptions {
				Title = "Запуск внешней программы",
				Content = "Подтвердите запуск внешней программы",
				OkButtonContent = "Запустить"
			});
			if (!accepted)
				return;
		}

		// Parts are joined with single spaces in this order: login connection string with user,
		// configured Arguments, prompted extras. For example, conn, user, -v and x give "conn user
		// -v x" before ProcessServiceArguments.
		var args = new List<string>();

		// ... first, arguments
		if (Config.UseLoginInfo) {
			var li = Infrastructure.LoginInfo;
			args.Add(li.TmsConnectionString + " " + li.User);
		}
		
		if (!string.IsNullOrEmpty(Config.Arguments))
			args.Add(Config.Arguments);

		// ... next, extra arguments
		if (Config.QueryExtraArguments) {
			// Cancelling the prompt aborts the launch entirely.
			if (!Infrastructure.WindowModalService.TryPrompt(out var extraArgs, "Введите дополнительные аргументы для запуска", "Запустить"))
				return;
			args.Add(extraArgs);
		}
		
		var finalArg = Infrastructure.ProcessServiceArguments(string.Join(" ", args));

		try
		{
			ProcessUtil.Start(Config.Filename, finalArg);
		}
		catch (Exception ex)
		{
			ShowToastError("Ошибка запуска: " + ex.Message);
		}
	}
}
