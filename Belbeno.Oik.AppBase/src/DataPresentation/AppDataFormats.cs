using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Tm.Interfaces;
using System.Windows;
using System.Text;

namespace AppBaseNs.DataPresentation
{
	/// <summary>
	/// Буфер обмена в WPF предоставляет возможность обмениваться объектами, помеченными строковыми ключами, 
	/// которые далее называются "формат данных". С помощью строковых ключей можно переправить объекты 
	/// в другую ветку и/или в другой процесс. 
	/// </summary>
	/// <remarks>
	/// Запись formats виртуального диалога поиска ТИТО 
	/// GridSelectVarKeyDialog : { "belbeno-tma", "belbeno-RuntimeId", "Text", "UnicodeText"  }
	/// Интересующие нас данные помечены первыми ключями.
	/// </remarks>
	public static class AppDataFormats
	{
		/// <summary>
		/// Рассматривать данные как структуру описывающую ссылку на ТИТО.
		/// </summary>
		public static string Tma { get { return "belbeno-tma"; } }

		/// <summary>
		/// Рассматривать данные как структуру описывающую ссылку на элемент, загруженный в график.
		/// </summary>
		public static string BarItem { get { return "belbeno-bar-item"; } }

		/// <summary>
		/// Рассматривать данные как структуру описывающую ссылку на виджет.
		/// </summary>
		public static string Widget { get { return "belbeno-widget"; } }

		/// <summary>
		/// Рассматривать данные как структуру описывающую ссылку на фабрику виджетов.
		/// </summary>
		public static string WidgetFactory { get { return "belbeno-widget-factory"; } }

		/// <summary>
		/// Рассматривать данные как структуру описывающую ссылку на фабрику документов и сгенерированный по ней документ.
		/// </summary>
		public static string DocCallDescriptor { get { return "belbeno-doc-call"; } }

		/// <summary>
		/// Номер экземпляра associated с данными.
		/// </summary>
		public static string RuntimeId { get { return "belbeno-RuntimeId"; } }

		/// <summary>
		/// Данные значение>= 0 и этот ключ установлен, то отрабатывать DataGrid будет по специфической  логике.
		/// </summary>
		public static string CustomFlag { get { return "belbeno-CustomFlag"; } }

		/// <summary>
		/// После D'n'D появится независимый экземпляр. Это меняет условия обработки D'n'D.
		/// </summary>
		public static string IndependentInstanceFlag { get; } = "belbeno-IndependentInstanceFlag";

        /// <summary>
        /// Иммитировать FORMAT TMA.Status
        /// </summary>
        public static string TmaStatusFlag { get { return "belbeno-tma-ts"; } }
        /// <summary>
        /// Иммитировать FORMAT TMA.Analog
        /// </summary>
        public static string TmaAnalogFlag { get { return "belbeno-tma-ti"; } }
        /// <summary>
        /// Иммитировать FORMAT TMA.Accum
        /// </summary>
        public static string TmaAccumFlag { get { return "belbeno-tma-tii"; } }

        /// <summary>
        /// Данные могут содержать factoryId?
        /// </summary>
        public static string FactoryIdAsVarKey { get; } = "FactoryId-VarKey";
        /// <summary>
        /// Данные могут содержать docId?
        /// </summary>
        public static string DocIdAsVarKey { get; } = "DocId-VarKey";

        /// <summary>
        /// Данные могут содержать iocType?
        /// </summary>
        public static string IocType { get; } = "IocType";

        /// <summary>
        /// Иммитировать FORMAT документа, пригодного для размещения на схеме.
        /// </summary>
        public static string Widget4CanvasFlag { get { return "belbeno-widget-canvas"; } }

        /// <summary>
        /// Иммитировать FORMAT документа, пригодного для размещения в панели таблиц Excel GridFile.
        /// </summary>
        public static string Widget4BarFlag { get { return "belbeno-widget-bar"; } }

        /// <summary>
        /// Иммитировать FORMAT документа, пригодного для размещения на странице.
        /// </summary>
        public static string Widget4TilesFlag { get { return "belbeno-widget-tiles"; } }

        /// <summary>
        /// Иммитировать высоту документа Excel
        /// </summary>
        public static string RowSpan { get; } = "belbeno-RowSpan";
        /// <summary>
        /// Иммитировать «ширину» документа Excel
        /// </summary>
        public static string ColSpan { get; } = "belbeno-ColSpan";

        /// <summary>
        /// Рассматривать данные как структуру описывающую ссылку на фабрику документов.
        /// FactoryId иммитируется виртуальным FORMAT data_view::GridSelectVarKeyDialog.
        /// </summary>
        public static string FactoryId { get; } = "FactoryId-txt";
        /// <summary>
        /// Рассматривать данные как структуру описывающую ссылку на открытый документ.
        /// DocId иммитируется виртуальным FORMAT::GridSelectVarKeyDialog.
        /// </summary>
        public static string DocId { get; } = "DocId-txt";

        /// <summary>
        /// Для Drop(). Уточняет назначение dobject
        /// </summary>
        public static int EnsureId(IDataObject dataObject)
        {
            // Gives the data object a runtime id, reusing one already attached so every drop
            // handler sees the same number.
            int runtimeId;
            if (dataObject.GetDataPresent(AppDataFormats.RuntimeId))
            {
                // A present but unconvertible value becomes 0 rather than throwing.
                runtimeId = ConvertUtils.ToInt(dataObject.GetData(AppDataFormats.RuntimeId), 0);
            }
            else
            {
                // Only on first call is a new id drawn and stored on the object, so later calls
                // return it instead of drawing another.
                runtimeId = GlobalUtil.NextRuntimeId();
                dataObject.SetData(AppDataFormats.RuntimeId, runtimeId);
            }
            return runtimeId;
        }

		/// <summary>
		/// Создать сложный объект, из DOM-описания ТИТО.
		/// </summary>
		public static DataObject CreateDataObject(TmaStruct tma)
		{
			// The string form includes the address and goes out twice: under the custom key for
			// this application and as plain text for other targets.
			var tmaAsString = tma.ToStringCore(includeTmAddr: true);
			var dataObject = new DataObject();
			dataObject.SetData(Tma, tmaAsString);
            // в текстовом виде
			dataObject.SetData(tmaAsString);
            // показать тип тии в виде списка флажков
            switch (tma.Type)
            {
                // Only one type flag is set, letting a target test the kind with GetDataPresent
                // without parsing; any other type sets no flag.
                case TmaType.Status:
                    dataObject.SetData(TmaStatusFlag, true);
                    break;
                case TmaType.Analog:
                    dataObject.SetData(TmaAnalogFlag, true);
                    break;
                case TmaType.Accum:
                    dataObject.SetData(TmaAccumFlag, true);
                    break;
            }
            return dataObject;
		}

		/// <summary>
		/// Создать сложный объект, из адреса ТИТО.
		/// </summary>
		public static DataObject CreateDataObject(TmAddr tmAddr)
		{
			// Builds the structure from the address and reuses the structure overload so both
			// paths yield the same formats.
			return CreateDataObject(TmaStruct.FromTmAddr(tmAddr));
		}

        /// <summary>
        /// Создать сложный объект, из адреса фабрики виджетов и адреса текущего документа.
        /// </summary>
        public static DataObject CreateDataObject4WidgetFactory(VarKey factoryId, VarKey docId, DocumentRoles roles,
			System.Type iocType = null)
        {
			// The widget is made from the factory only to read its cell size below; it is not put
			// into the data object.
			var document = Infrastructure.Instance.MakeWidget(factoryId);

            var dataObject = new DataObject();
            var text = new StringBuilder();
            // The marker is set even when both keys are null, so a target can recognise the
            // payload before reading the optional keys.
            dataObject.SetData(AppDataFormats.WidgetFactory, true);
            if (!VarKey.IsNull(factoryId))
            {
                dataObject.SetData(AppDataFormats.FactoryIdAsVarKey, factoryId);
                // Text form example: "FactoryId=<f> || DocId=<d>"; the separator appears only when
                // both parts are present.
                text.Append($"FactoryId={factoryId.SerializeToString()}");
            }
            if (iocType != null)
            {
                dataObject.SetData(AppDataFormats.IocType, iocType);
            }
            if (!VarKey.IsNull(docId))
            {
                dataObject.SetData(AppDataFormats.DocIdAsVarKey, docId);
                if (text.Length > 0)
                {
                    text.Append(" || ");
                }
                text.Append($"DocId={docId.SerializeToString()}");
            }
            // Roles are stored under their own type as the key, so a target fetches them by type.
            dataObject.SetData(roles.GetType(), roles);
            if (roles.HasFlag(DocumentRoles.Overlay))
            {
                dataObject.SetData(AppDataFormats.Widget4CanvasFlag, true);
            }
            if (roles.HasFlag(DocumentRoles.BarItem))
            {
                dataObject.SetData(AppDataFormats.Widget4BarFlag, true);
                // Span sizes are offered only for bar items whose widget reports cell dimensions.
                if (document is ICellDocument cellDocument)
                {
                    dataObject.SetData(AppDataFormats.ColSpan, cellDocument.ColSpan);
                    dataObject.SetData(AppDataFormats.RowSpan, cellDocument.RowSpan);
                }
            }
            if (roles.HasFlag(DocumentRoles.Tile))
            {
                dataObject.SetData(AppDataFormats.Widget4TilesFlag, true);
            }
            // Plain text is set only when at least one id was written, so an empty string is never
            // offered.
            if (text.Length > 0)
            {
                dataObject.SetData(text.ToString());
            }
            return dataObject;
        }

        /// <summary>
        /// Создать сложный объект, который создаёт в приёмнике ссылку на документ, созданный по фабрике документов.
        /// </summary>
        public static DataObject CreateDataObject4DocCall(VarKey factoryId, VarKey docId)
        {
            // A null factory id yields null rather than an empty data object; callers must handle
            // null.
            if (VarKey.IsNull(factoryId))
            {
                return null;
            }
            var dataObject = new DataObject();
            var text = new StringBuilder();
            dataObject.SetData(AppDataFormats.DocCallDescriptor, true);
            if (!VarKey.IsNull(factoryId))
            {
                var asText = factoryId.SerializeToString();
                // Ids are stored here as serialized strings, unlike the widget factory payload
                // which stores the keys themselves.
                dataObject.SetData(AppDataFormats.FactoryId, asText);
                text.Append($"FactoryId={asText}");
            }
            if (!VarKey.IsNull(docId))
            {
                var asText = docId.SerializeToString();
                dataObject.SetData(AppDataFormats.DocId, asText);
                if (text.Length > 0)
                {
                    text.Append(" || ");
                }
                text.Append($"DocId={asText}");
            }
            if (text.Length > 0)
            {
                dataObject.SetData(text.ToString());
            }
            return dataObject;
        }

		/// <summary>
		/// Создать ссылку на элемент, загруженный в график.
		/// </summary>
		public static DataObject CreateDataObject4BarItem(IGridBarItem barItem)
		{
            var dataObject = new DataObject();
            // The bar item is placed as an object reference with no text form, so only in-process
            // targets that know this format can use it.
            dataObject.SetData(AppDataFormats.BarItem, barItem);
			return dataObject;
		}

		/// <summary>
		/// Создать ссылку на виджет.
		/// </summary>
		public static DataObject CreateDataObject4Widget(IWidget widget, 
			// после D'n'D появится независимый экземпляр
			bool isIndependentInstance)
		{
            var dataObject = new DataObject();
            dataObject.SetData(AppDataFormats.Widget, widget);
			// The flag is added only when true; targets test for its presence, not its value.
			if (isIndependentInstance)
			{
				dataObject.SetData(AppDataFormats.IndependentInstanceFlag, true);
			}
			return dataObject;
		}
	}
}
