/*
 * Provides a fixed-size widget tile whose caption and target-document context come from a
 * GroupGraphWidgetSettings configuration. The configuration arrives once in OnInitialize and again
 * whenever the configuration provider replaces the instance; both paths refresh Caption through
 * UpdateConfigProperties. EditConfigurationDataObject shows a modal IGroupGraphSettingsEditor
 * seeded from the current settings. When items or parameters are empty, the editor gets a default
 * item and a default parameter table, and the edited values are written back into the same
 * settings object only on confirmation. PrepareTargetDocumentContext turns the settings into a
 * FrequencyControlContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Chart.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows;


namespace Belbeno.Oik.Modules.Chart.Widgets.GroupGraph
{
    [Widget(
        FactoryId = FactoryIds.GroupGraph,
        DocumentType = typeof(IGroupGraphWidget),
        FactoryName = "ОПРЧ",
        GroupId = 12,
        OrderIx = 4,
        Glyph = '\uE501')]
    [ViewType(typeof(GroupGraphWidgetView))]
    [Export(typeof(IGroupGraphWidget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class GroupGraphWidgetViewModel : OpenDocumentButton, IGroupGraphWidget
    {
        /// <summary>
        /// Null until OnInitialize or a replacement delivers a configuration;
        /// PrepareTargetDocumentContext and UpdateConfigProperties check for that.
        /// </summary>
        private GroupGraphWidgetSettings? _config;
        private string _caption;

        public GroupGraphWidgetSettings Config
        {
            get => _config;
            private set
            {
                if (Equals(_config, value)) return;
                _config = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Config)));
            }
        }

        public string? Caption
        {
            get => _caption;
            private set
            {
                if (string.Equals(_caption, value, StringComparison.Ordinal)) return;
                _caption = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Caption)));
            }
        }
        /// <summary>
        /// The replace-instance callback keeps Config and Caption in step with configuration swaps
        /// that happen after initialization.
        /// </summary>
        [ImportingConstructor]
        public GroupGraphWidgetViewModel()
        {
            OverrideCommandTargets(VarKeys.FrequencyControl, null);
            AddConfigurationProvider<GroupGraphWidgetSettings>().SetOnReplaceInstance((p, config, payload) =>
            {
                Config = config;
                UpdateConfigProperties();
                return;
            });
            Width = 40;
            Height = 40;
        }

        protected override void OnInitialize()
        {
            Config = TryGetConfiguration<GroupGraphWidgetSettings>();
            UpdateConfigProperties(); ;
        }

        private void UpdateConfigProperties()
        {
            Caption = Config?.Caption;
        }

        /// <summary>
        /// Both overrides have empty bodies and do not call base, so the base-class preparation of
        /// the theme and click-action groups does not run for this widget.
        /// </summary>
        protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
        {
            return;
        }

        protected override void PrepareGroupsStepOfClickAction(WidgetEditorModelBuildingContext context)
        {
            return;
        }

        /// <summary>
        /// Returns null while no configuration exists. TmAddrList and SpecialNames are projected
        /// from Items in the same order, so index i of each describes the same item; both are null
        /// when Items is null.
        /// </summary>
        protected override object? PrepareTargetDocumentContext()
        {
            var config = Config;
            if (config is null) return null;
            return new FrequencyControlContext
            {
                DisplayName = config.PowerStation,
                ChartTimeSpan = config.ChartTimeSpan,
                TmAddrList = config.Items?.Select(it => it.TmaStruct.ToTmAddr()).ToList(),
                SpecialNames = config.Items?.Select(it => it.Name).ToList(),
                ParamList = config.ParamList,
            };
        }

        /// <summary>
        /// outDataObject is assigned first so it holds a value on every return path. The method
        /// returns false for input that is not GroupGraphWidgetSettings and when the dialog is
        /// cancelled. In both cases inConfig is left unchanged, because the write-back happens only
        /// after the dialog is confirmed.
        /// </summary>
        protected override bool EditConfigurationDataObject(IConfigurationProvider configurationProvider, object? inDataObject, out object? outDataObject)
        {
            outDataObject = inDataObject;
            if (inDataObject is not GroupGraphWidgetSettings inConfig) return false;
            var editor = Infrastructure.MakeDocumentByIoC<IGroupGraphSettingsEditor>();
            editor.WidgetCaption = inConfig.Caption;
            editor.PowerStation = inConfig.PowerStation;
            editor.ChartTimeSpan = inConfig.ChartTimeSpan;
            // The default item uses a fixed address parsed from a string, so a new widget opens
            // with one ready-made point instead of an empty list.
            if(inConfig.Items.IsNullOrEmpty()) // если список точек пуст, предложить по умолчанию точку частоты
            {
                editor.ApplyItems(new List<GroupGraphSettingsDto>
                {
                    new GroupGraphSettingsDto
                    {
                        Name = "Частота",
                        TmaStruct = TmaStruct.Parse("#TT:0:1:1"),
                    },
                });
            }
            else
            {
                editor.ApplyItems(inConfig.Items);
            }
            // The editor always gets a list instance separate from inConfig.ParamList, so changes
            // to the list's membership reach the settings only through the write-back below.
            editor.ParamList = GetParams(inConfig.ParamList);
            // The dialog result gates everything below: confirmation copies every editor field
            // back into inConfig in place and returns true.
            if(!Infrastructure.WindowModalService.ShowModal(editor)) return false;

            inConfig.Caption = editor.WidgetCaption;
            inConfig.PowerStation = editor.PowerStation;
            inConfig.ChartTimeSpan = editor.ChartTimeSpan;
            inConfig.Items = editor.GetItems();
            inConfig.ParamList = editor.ParamList;

            return true;
        }
        /// <summary>
        /// When the saved list is null or empty, returns a default table. Its three uppercase
        /// heading rows have empty values and are separated by empty key/value rows, and each
        /// heading is followed by threshold rows. The values are kept as strings with comma decimal
        /// separators. Otherwise it copies the saved entries into a new list, sharing the
        /// KeyValueParameter objects themselves.
        /// </summary>
        private List<KeyValueParameter> GetParams(List<KeyValueParameter> setparams)
        {
            var paramList = new List<KeyValueParameter>();
            if (setparams.IsNullOrEmpty())
            {
                paramList.Add(new KeyValueParameter("Критерий «Непредоставление информации»".ToUpper(), ""));
                paramList.Add(new KeyValueParameter("Минимальное допустимое значение частоты, Гц", "47"));
                paramList.Add(new KeyValueParameter("Максимальное допустимое значение частоты, Гц", "53"));
                paramList.Add(new KeyValueParameter("Максимальное допустимое отклонение частоты от эталонной частоты, Гц", "0,015"));
                paramList.Add(new KeyValueParameter("Значение эталонной частоты, Гц", "50,000"));
                paramList.Add(new KeyValueParameter("Максимальное допустимое количество повторяющихся значений по частоте", "11"));
                paramList.Add(new KeyValueParameter("Максимальное допустимое количество повторяющихся значений по мощности", "11"));
                paramList.Add(new KeyValueParameter("Минимальное допустимое значение мощности, МВт", "0"));
                paramList.Add(new KeyValueParameter("Максимальное допустимое значение мощности, МВт", "150"));
                paramList.Add(new KeyValueParameter("Минимальное допустимое суммарное время непредоставления информации, сек", "11"));
                paramList.Add(new KeyValueParameter("", ""));
                paramList.Add(new KeyValueParameter("Критерий «Наличие колебательного процесса»".ToUpper(), ""));
                paramList.Add(new KeyValueParameter("Максимальная допустимая амплитуда колебаний, %Рмакс", "1"));
                paramList.Add(new KeyValueParameter("Граничная мера - максимально допустимая величина колебательного процесса", "1,55"));
                paramList.Add(new KeyValueParameter("", ""));
                paramList.Add(new KeyValueParameter("Критерий «Отсутствие адекватной реакции»".ToUpper(), ""));
                paramList.Add(new KeyValueParameter("Величина «мертвой полосы», Гц", "0,075"));
                paramList.Add(new KeyValueParameter("Величина максимального допустимого значения статизма S, %", "6"));
                paramList.Add(new KeyValueParameter("Оцениваемый интервал времени после выхода частоты за пределы «мертвой полосы», сек", "60"));
                paramList.Add(new KeyValueParameter("Граничная мера – минимальная допустимая величина среднего дефицита мощности, % Рном", "1"));
                paramList.Add(new KeyValueParameter("Номинальное значение мощности, Рном", "100"));
                return paramList;
            }
            paramList.AddRange(setparams);
            return paramList;
        }
    }
}
