using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;
using System;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// ТМ-адрес с возможностью <see cref="EditableModel" />.
    /// </summary>
    public class EditableTma : EditableModel
    {
        private TmaStruct _data;
        private TmaStruct _backupData;

        /// <inheritdoc />
        public override string EntityName
        {
            get
            {
                // The entity name depends only on RestrictToTmaType, so assignments through the
                // inherited setter have no effect.
                switch (RestrictToTmaType)
                {
                    case TmaType.Status: return "Сигнал";
                    case TmaType.Analog: return "Измерение";
                    case TmaType.Accum: return "Интегральное измерение";
                    default: return "Параметр";
                }
            }
        }

        #region EditableModel

        /// <inheritdoc />
        protected override Type LocateEditorInterfaceType()
        {
            return typeof(ITmaEditorDocument);
        }

        /// <summary>
        /// Таблица адресов, с которой связан ТМ.
        /// </summary>
        public TmaType RestrictToTmaType { get; }

        /// <summary>
        /// Разрешен ли ввод нулевых значений при редактировании.
        /// </summary>
        public bool IsNullInputAllowed { get; }

        #region constructors

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="restrictToTmaType">Таблица адресов, с которой связан ТМ.
        /// Задача этого параметра ограничить редактирование только нужным вариантом ТМ-адресов.
        /// </param>
        /// <param name="isNullInputAllowed">Разрешен ли ввод нулевых значений при редактировании.</param>
        public EditableTma(TmaType restrictToTmaType, bool isNullInputAllowed = false)
        {
            RestrictToTmaType = restrictToTmaType;
            IsNullInputAllowed = isNullInputAllowed;
            // The empty initial address already carries the restricted type, before SetData is
            // ever called.
            _data.Type = restrictToTmaType;
        }

        #endregion

        /// <inheritdoc />
        protected override void InitDialogOptions()
        {
            // CloseWhenEnter lets the Enter key confirm the dialog after typing an address.
            DialogOptions = new DialogOptions(DialogHeaderType.NormalHeader, false)
            {
                CloseWhenEnter = true
            };
        }

        #endregion EditableModel

        #region TmConvertor

        #region Access

        /// <summary>
        /// Устанавливает значение ТМ.
        /// </summary>
        /// <param name="data">Значение ТМ</param>
        /// <param name="callRefresh">Если <c>true</c>, то вызывается <see cref="IoCExtensions.Refresh" /> для перерисовки значения.</param>
        public void SetData(TmaStruct data, bool callRefresh = false)
        {
            // An invalid address throws unless null input is allowed. When it is allowed, the
            // address is replaced by an empty one of the incoming type, and the restriction then
            // overrides that type if one is set.
            if (!data.IsValid())
            {
                if (!IsNullInputAllowed)
                    throw new BelbenoException("Некорректный ТМ-адрес");
                UnsafeSetData(new TmaStruct(data.Type));
            }
            else UnsafeSetData(data);
            if (callRefresh)
                this.Refresh();
        }

        /// <summary>
        /// Принудительно записывает <paramref name="data" /> в текущий ТМ.
        /// </summary>
        public void UnsafeSetData(TmaStruct data)
        {
            _data = data;
            // TmaType.None means no restriction. Any other value forces the stored type, whatever
            // type the caller passed.
            if (RestrictToTmaType != TmaType.None)
                _data.Type = RestrictToTmaType;
        }

        /// <summary>
        /// Записывает SQL-значение <paramref name="value" /> данного типа <paramref name="type" />
        /// в кодировке ТМ в соответствующее поле данного объекта.
        /// </summary>
        public void UnsafeSetSqlValue(TmaType type, uint value)
        {
            // Conversion from the SQL encoding goes straight through UnsafeSetData, with no
            // validity check.
            UnsafeSetData(TmaStruct.CreateFromSqlValue(type, value));
        }

        /// <summary>
        /// Записывает SQL-значение <paramref name="value" /> данного типа <paramref name="type" />
        /// в кодировке ТМ в соответствующее поле данного объекта.
        /// </summary>
        public void UnsafeSetSqlValue(TmaType type, int value)
        {
            UnsafeSetData(TmaStruct.CreateFromSqlValue(type, value));
        }

        /// <summary>
        /// Получить адрес ТМ.
        /// </summary>
        public TmaStruct GetData()
        {
            return _data;
        }

        /// <summary>
        /// Get or set the editing value for editing purposes.
        /// </summary>
        public string TmaString
        {
            get => _data.ToStringCore(true);
            set
            {
                // Input that fails to parse clears the address instead of throwing. SetNull goes
                // through SetData, so the IsNullInputAllowed check applies to it as well.
                if (!TmaStruct.TryParseInput(RestrictToTmaType, value, out TmaStruct data))
                {
                    SetNull();
                    return;
                }

                // The refresh makes the view read TmaString again, so the text box shows the
                // address as ToStringCore formats it.
                SetData(data, true);
            }
        }

        /// <summary>
        /// Очистить поле с ТМ-адресом.
        /// </summary>
        public void SetNull()
        {
            SetData(new TmaStruct(RestrictToTmaType), true);
        }

        /// <summary>
        /// Признак пустого ТМ-адреса.
        /// </summary>
        public bool IsNull => !_data.IsValid();
        #endregion Access

        #endregion TmConvertor

        #region EditableModel

        /// <inheritdoc cref="EditableModel.SaveToBackup" />
        public override void SaveToBackup()
        {
            // Captures the address as it was when editing started.
            _backupData = _data;
        }

        /// <inheritdoc cref="EditableModel.RestoreFromBackup" />
        public override void RestoreFromBackup()
        {
            // Assigns directly, with no validity check and no type restriction. The refresh
            // updates bindings that still show the edited value.
            _data = _backupData;
            this.Refresh();
        }
        #endregion
    }
}
