/*
 * A dashboard button widget that holds a GroupGraphWidgetSettings configuration, builds a
 * frequency-control document context from it, and edits it through a modal settings editor. Config
 * is set either in OnInitialize or by the configuration provider's replace callback, and both
 * paths refresh Caption from it. When the document is opened, PrepareTargetDocumentContext maps
 * the settings into a FrequencyControlContext. Editing copies the settings into the editor, seeds
 * a default item and default parameters when none exist, and writes the results back only when the
 * dialog is confirmed.
 */
using System;
using System.ComponentModel.Composition;
using Belbeno.Oik.Modules.Chart.Documents.SimpleGraph;
using Belbeno.Oik.Modules.Chart.Interfaces;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using System.Collections.Generic;
using System.Linq;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Chart.Widgets.GroupGraph
{
    /// <summary>
    /// NonShared creation gives each import its own widget instance, and therefore its own Config.
    /// </summary>
    [Widget(DocumentType = typeof(IGroupGraphWidget), FactoryId = 453, GroupId = 12, OrderIx = 4, FactoryName = "ОПРЧ", Glyph = '\uE501')]
    [ViewType(typeof(GroupGraphWidgetView))]
    [Export(typeof(IGroupGraphWidget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GroupGraphWidget : OpenDocumentButton, IGroupGraphWidget
    {
        private GroupGraphWidgetSettings _config;
        public GroupGraphWidgetSettings Config
        {
            get
            {
                return _config;
            }
            private set
            {
                // Assigning an equal value raises no change notification.
                if (Equals(_config, value))
                {
                    return;
                }
                _config = value;
                OnPropertyChanged(() => Config);
            }
        }
        private string _caption;
        public string Caption
        {
            get
            {
                return _caption;
            }
            private set
            {
                // Ordinal comparison, so a caption that differs only by case or culture still
                // counts as a change.
                if (string.Equals(_caption, value, StringComparison.Ordinal))
                {
                    return;
                }
                _caption = value;
                OnPropertyChanged(() => Caption);
            }
        }

        [ImportingConstructor]
        public GroupGraphWidget()
        {
            // The replace callback keeps Config and Caption in sync whenever the provider swaps in
            // a new settings instance after construction.
            OverrideCommandTargets(VarKeys.FrequencyControl);
            AddConfigurationProvider<GroupGraphWidgetSettings>()
                .SetOnReplaceInstance((p, config, payload) =>
                {
                    this.Config = config;
                    UpdateConfigProperties();
                });
            Width = 40;
            Height = 40;
        }

        protected override void OnInitialize()
        {
            // Config may end up null here; UpdateConfigProperties then sets Caption to null
            // through the null-conditional access.
            this.Config = TryGetConfiguration<GroupGraphWidgetSettings>();
            UpdateConfigProperties();
        }
        private void UpdateConfigProperties()
        {
            this.Caption = this.Config?.Caption;
        }

        /// <summary>
        /// Neither override adds any group to the widget editor's theme or click-action steps.
        /// </summary>
        protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
        { }

        protected override void PrepareGroupsStepOfClickAction(WidgetEditorModelBuildingContext context)
        { }

        /// <summary>
        /// With no Config, there is no context. When Items is null, TmAddrList and SpecialNames are
        /// both null. Otherwise both lists follow Items order, so the address and name at the same
        /// index belong to the same item.
        /// </summary>
        protected override object PrepareTargetDocumentContext()
        {
            var c = Config;
            if (c == null)
            {
                return null;
            }
            var context = new FrequencyControlContext
            {
                DisplayName = c.PowerStation,
                ChartTimeSpan = c.ChartTimeSpan,
                TmAddrList = c.Items?.Select(it => it.TmaStruct.ToTmAddr()).ToList(),
                SpecialNames = c.Items?.Select(it => it.Name).ToList(),
                ParamList = c.ParamList
            };
            return context;
        }

        /// <summary>
        /// outDataObject is always the input object. It returns false for a non-settings input or a
        /// cancelled dialog, leaving the settings unchanged. On confirmation it changes the same
        /// settings object in place and returns true.
        /// </summary>
        protected override bool EditConfigurationDataObject(IConfigurationProvider configurationProvider, object inDataObject, out object outDataObject)
        {
            outDataObject = inDataObject;
            if (!(inDataObject is GroupGraphWidgetSettings c))
            {
                return false;
            }

            var editor = Infrastructure.MakeDocumentByIoC<IGroupGraphSettingsEditor>();
            editor.WidgetCaption = c.Caption;
            editor.PowerStation = c.PowerStation;
            editor.ChartTimeSpan = c.ChartTimeSpan;
            // A configuration with no items opens the editor with a single default frequency item.
            if (c.Items.IsNullOrEmpty())
            {
                editor.ApplyItems(new List<GroupGraphSettingsDto>()
                {
                    new GroupGraphSettingsDto()
                    {
                        Name = "Частота", TmaStruct = TmaStruct.Parse("#TT:0:1:1")
                    }
                });
            }
            else
            {
                editor.ApplyItems(c.Items);
            }
            editor.ParamList = GetParams(c.ParamList);

            if (!Infrastructure.WindowModalService.ShowModal(editor))
            {
                return false;
            }
            // These assignments run only after the modal dialog returns true.
            c.Caption = editor.WidgetCaption ;
            c.PowerStation = editor.PowerStation;
            c.ChartTimeSpan = editor.ChartTimeSpan;
            c.Items = editor.GetItems();
            c.ParamList = editor.ParamList;
            return true;
        }

        /// <summary>
        /// Always returns a new list. A null or empty input yields 21 defaults, including
        /// section-header rows with empty values and blank separator rows. Numeric values are
        /// stored as text with comma decimals, such as "0,015". A non-empty input is copied item by
        /// item, so changes to the returned list leave the caller's list unchanged, although the
        /// parameter objects themselves are shared.
        /// </summary>
        private List<KeyValueParameter> GetParams(List<KeyValueParameter> setparams)
        {
            var ret = new List<KeyValueParameter>();

            if (setparams.IsNullOrEmpty())
            {
                ret.Add(new KeyValueParameter("КРИТЕРИЙ «НЕПРЕДОСТАВЛЕНИЕ ИНФОРМАЦИИ»", ""));
                ret.Add(new KeyValueParameter("Минимальное допустимое значение частоты, Гц", "47"));
                ret.Add(new KeyValueParameter("Максимальное допустимое значение частоты, Гц", "53"));
                ret.Add(new KeyValueParameter("Максимальное допустимое отклонение частоты от эталонной частоты, Гц", "0,015"));
                ret.Add(new KeyValueParameter("Значение эталонной частоты, Гц", "50,000"));
                ret.Add(new KeyValueParameter("Максимальное допустимое количество повторяющихся значений по частоте", "11"));
                ret.Add(new KeyValueParameter("Максимальное допустимое количество повторяющихся значений по мощности", "11"));
                ret.Add(new KeyValueParameter("Минимальное допустимое значение мощности, МВт", "0"));
                ret.Add(new KeyValueParameter("Максимальное допустимое значение мощности, МВт", "150"));
                ret.Add(new KeyValueParameter("Минимальное допустимое суммарное время непредоставления информации, сек", "11"));
                ret.Add(new KeyValueParameter("", ""));
                ret.Add(new KeyValueParameter("КРИТЕРИЙ «НАЛИЧИЕ КОЛЕБАТЕЛЬНОГО ПРОЦЕССА»", ""));
                ret.Add(new KeyValueParameter("Максимальная допустимая амплитуда колебаний, %Рмакс", "1"));
                ret.Add(new KeyValueParameter("Граничная мера - максимально допустимая величина колебательного процесса", "1,55"));
                ret.Add(new KeyValueParameter("", ""));
                ret.Add(new KeyValueParameter("КРИТЕРИЙ «ОТСУТСТВИЕ АДЕКВАТНОЙ РЕАКЦИИ»", ""));
                ret.Add(new KeyValueParameter("Величина «мертвой полосы», Гц", "0,075"));
                ret.Add(new KeyValueParameter("Величина максимального допустимого значения статизма S, %", "6"));
                ret.Add(new KeyValueParameter("Оцениваемый интервал времени после выхода частоты за пределы «мертвой полосы», сек", "60"));
                ret.Add(new KeyValueParameter("Граничная мера – минимальная допустимая величина среднего дефицита мощности, % Рном", "1"));
                ret.Add(new KeyValueParameter("Номинальное значение мощности, Рном", "100"));

                return ret;
            }
            else
            {
                ret.AddRange(setparams);
                return ret;
            }


        }
    }
}
