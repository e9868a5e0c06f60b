/*
 * Backs the side panel that lists the telemetry statuses and analog measurements bound to one
 * scheme object, filtered by a display mode. SetObjectBindingsAndMode replaces the object, the
 * mode and both lists in one call. It then refreshes the visibility flags the view uses to hide
 * empty sections. The per-tag menu actions copy an address, open an events archive or chart tab
 * through the shell, or focus the tag on the scheme document. That document comes from
 * SetSchemeDocument and must be set before OpenScheme is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeObjectBindings
{
    [Export(typeof(ISchemeObjectBindingsDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SchemeObjectBindingsDocumentViewModel : Document, ISchemeObjectBindingsDocument
    {
        #region fields, properties

        private readonly IShell _shell;
        private ISchemeDocument _schemeDocument;

        /// <summary>
        /// Статусы
        /// </summary>
        public IObservableCollection<TmStatus> Statuses { get; }

        /// <summary>
        /// Измерения
        /// </summary>
        public IObservableCollection<TmAnalog> Analogs { get; }

        /// <summary>
        /// Режим
        /// </summary>
        public SchemeObjectBindingsMode Mode
        {
            get => _mode;
            private set
            {
                // Equals copes with a null current or new mode, and returning early on equal
                // values avoids a redundant change notification.
                if (Equals(_mode, value)) return;
                _mode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Mode)));
            }
        }
        private SchemeObjectBindingsMode _mode;

        /// <summary>
        /// Объект телемеханики
        /// </summary>
        public TmTechObject TmTechObject
        {
            get => _tmTechObject;
            private set
            {
                if (Equals(_tmTechObject, value)) return;
                _tmTechObject = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TmTechObject)));
            }
        }
        private TmTechObject _tmTechObject;

        /// <summary>
        /// Имя режима для отображения в представлении
        /// </summary>
        public string ModeName
        {
            get => _modeName;
            private set
            {
                if (string.Equals(_modeName, value, StringComparison.Ordinal)) return;
                _modeName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ModeName)));
            }
        }
        private string _modeName;

        /// <summary>
        /// Статусы присутствуют
        /// </summary>
        public bool StatusesContainerIsVisible => Statuses.Count > 0;

        /// <summary>
        /// Измерения присутствуют
        /// </summary>
        public bool AnalogsContainerIsVisible => Analogs.Count > 0;

        #endregion

        [ImportingConstructor]
        public SchemeObjectBindingsDocumentViewModel(IShell shell) 
        {
            _shell = shell;
            DisplayName = "Вызывная информация объекта";

            Statuses = new BindableCollection<TmStatus>();
            Analogs = new BindableCollection<TmAnalog>();
        }

        #region public functions

        public void SetSchemeDocument(ISchemeDocument document)
        {
            _schemeDocument = document;
        }

        public void SetObjectBindingsAndMode(TmTechObject tob, IEnumerable<TmTechObjectBinding> bindings, SchemeObjectBindingsMode mode)
        {
            // The object and Mode are set before filtering, because the loop below compares each
            // binding against the Mode property.
            TmTechObject = tob;
            Mode = mode;
            // With no mode given, ModeName becomes an empty string, so the bound text is never
            // null.
            ModeName = Mode?.Name ?? "";

            // Both lists are emptied before the null check. A null bindings argument therefore
            // leaves empty sections rather than the previous object's tags.
            Statuses.Clear();
            Analogs.Clear();

            if (bindings == null)
            {
                // The visibility flags are computed from the collection counts and raise no
                // notification of their own. They are therefore announced explicitly after every
                // change, including this early return.
                NotifyOfPropertyChange(() => StatusesContainerIsVisible);
                NotifyOfPropertyChange(() => AnalogsContainerIsVisible);
                return;
            }

            // Matches are collected first and added to the bound collections in one batch after
            // filtering.
            var sbindings = new List<TmStatus>();
            var abindings = new List<TmAnalog>();
            // Tags that are neither statuses nor analogs match no branch and are skipped.
            foreach (var b in bindings)
            {
                // Statuses: OperLock shows only operator-realization bindings and RelayProtection
                // only relay-protection-realization bindings. DamageLocation shows every status
                // whatever its binding mode. TechParams, Regime and Measurements show no statuses.
                if (b.TmTag is TmStatus sb)
                {
                    if (b.Mode == TmTechObjectBindingMode.OperatorRealization && Mode == SchemeObjectBindingsMode.OperLock)
                    {
                        sbindings.Add(sb);
                    }
                    else if (b.Mode == TmTechObjectBindingMode.RelayProtectionRealization && Mode == SchemeObjectBindingsMode.RelayProtection)
                    {
                        sbindings.Add(sb);
                    }
                    else if (Mode == SchemeObjectBindingsMode.DamageLocation)
                    {
                        sbindings.Add(sb);
                    }
                }
                else if (b.TmTag is TmAnalog ab)
                {
                    // Analogs: DamageLocation, TechParams, RelayProtection and Regime each accept
                    // only their matching binding mode, Measurements shows every analog, and
                    // OperLock shows none. For example, in RelayProtection mode a relay-protection
                    // status plus a regime analog gives one status and no analogs, so only the
                    // statuses section is visible.
                    if (b.Mode == TmTechObjectBindingMode.Damage && Mode == SchemeObjectBindingsMode.DamageLocation)
                    {
                        abindings.Add(ab);
                    }
                    else if (b.Mode == TmTechObjectBindingMode.TechnicalParam && Mode == SchemeObjectBindingsMode.TechParams)
                    {
                        abindings.Add(ab);
                    }
                    else if (b.Mode == TmTechObjectBindingMode.RelayProtectionRealization && Mode == SchemeObjectBindingsMode.RelayProtection)
                    {
                        abindings.Add(ab);
                    }
                    else if (b.Mode == TmTechObjectBindingMode.Regime && Mode == SchemeObjectBindingsMode.Regime)
                    {
                        abindings.Add(ab);
                    }
                    else if (Mode == SchemeObjectBindingsMode.Measurements)
                    {
                        abindings.Add(ab);
                    }
                }
            }
            Statuses.AddRange(sbindings);
            Analogs.AddRange(abindings);

            NotifyOfPropertyChange(() => StatusesContainerIsVisible);
            NotifyOfPropertyChange(() => AnalogsContainerIsVisible);
        }

        /// <summary>
        /// Вызывное меню для статусов и измерений, скопировать адрес в буфер обмена
        /// </summary>
        public void CopyToClipboard(TmTag tmTag)
        {
            // Places the tag's address on the clipboard as a data object built by AppDataFormats.
            Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
        }

        /// <summary>
        /// Вызывное меню для статусов и измерений, открыть вкладку с архивом событий
        /// </summary>
        public void OpenEventsArchive(TmTag tmTag)
        {
            _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);
        }

        /// <summary>
        /// Вызывное меню для измерений, график 
        /// </summary>
        public void OpenChart(TmTag tmTag)
        {
            // Offered for measurements in the menu, but the method accepts any tag and passes its
            // address to the shell.
            _shell.OpenChartInNewTab(tmTag.TmAddr);
        }

        /// <summary>
        /// Вызывное меню для статусов и измерений, показать на текущей схеме, закрыть меню привязок
        /// </summary>
        public void OpenScheme(TmTag tmTag)
        {
            // The side screen is closed only when the scheme could focus the address. Otherwise
            // the bindings panel stays open.
            if (_schemeDocument.TryFocusOnTmAddr(tmTag.TmAddr))
            {
                _schemeDocument.HideSideScreen();
            }
        }

        #endregion
    }
}
