/*
 * Holds the application settings as a flat set of mutable properties, grouped by region into
 * scheme marker visibility, grounding options, zoom limits, element drawing styles and line
 * weights, Excel highlight colors, and map settings. The parameterless constructor assigns a value
 * to every property, so a new instance is a complete default configuration and its string
 * properties are not null. AppSettingsMapperExtensions copies an instance to and from AppSettings
 * property by property. MapToDto creates the instance through this constructor and then overwrites
 * every default.
 */
using AppBaseNs.DataPresentation;

namespace AppBaseNs.DataServices
{
   /// <summary>
   /// Для доступа к настройкам приложения
   /// </summary>
   public class AppSettingsDto
   {
      /// <summary>
      /// Признак, что возможность временно приостановить звук отключена
      /// </summary>
      public bool IsSoundSuspensionDisabled { get; set; }

      #region Флаги видимости маркеров на схемах

      /// <summary>
      /// Each flag turns one kind of scheme marker on or off. By default only the manually set,
      /// operational lock and emergency delock markers are shown (true); all other marker flags
      /// start as false.
      /// </summary>
      public bool SchemeMarkManuallySetIsVisible { get; set; }
      public bool SchemeMarkManuallyBlockedIsVisible { get; set; }
      public bool SchemeMarkOperLockIsVisible { get; set; }
      public bool SchemeMarkHasTmProviderIsVisible { get; set; }
      public bool SchemeMarkEmergencyDelockIsVisible { get; set; }
      public bool SchemeMarkAbnormalIsVisible { get; set; }
      public bool SchemeMarkNormalOffForNonGroundingIsVisible { get; set; }
      public bool SchemeMarkNormalOffForGroundingIsVisible { get; set; }
      public bool SchemeMarkUnreliableStatusIsVisible { get; set; }
      public bool SchemeMarkAnalogManuallySetIsVisible { get; set; }
      public bool SchemeMarkAnalogHasTmProviderIsVisible { get; set; }

      /// <summary>
      /// Размер маркера (только графических маркеров). Выбрано как глобальное значение.
      /// </summary>
      public SettingsSchemeMarksScale SchemeMarksScale { get; set; }

      #endregion Флаги видимости маркеров на схемах

      /// <summary>
      /// Настройки для мигающего индикации неквитированной команды
      /// </summary>
      public SettingsSchemeUnackedStyle SchemeUnackedStyle { get; set; }

      /// <summary>
      /// Ручной признак блокировки ТУ позиции
      /// </summary>
      public SettingsSchemeMarkOperLockStatus SchemeMarkOperLockStatus { get; set; }

      /// <summary>
      /// Defaults to true, as do the four grounding flags below it.
      /// </summary>
      public bool IsSchemeGroundIndexVisible { get; set; }

      /// <summary>
      /// Признак, что возможно заземление и разземление ножей разъединителя через жест при выключенном оборудовании 
      /// </summary>
      public bool IsSchemeGroundAndGapAllowedForSwitches { get; set; }

      /// <summary>
      /// Признак, что возможно заземление и разземление прочих элементов схемы (кроме ЛС и ОВ)
      /// </summary>
      public bool IsSchemeGroundAllowedForCustomElements { get; set; }

      /// <summary>
      /// Controls whether ground and gap entries appear in a list; defaults to true.
      /// </summary>
      public bool IsSchemeGroundAndGapVisibleInList { get; set; }
      /// <summary>
      /// Defaults to true; the class only stores the flag and does not compare any indexes itself.
      /// </summary>
      public bool IsSchemeGroundIndexObligatoryUnique { get; set; }
      /// <summary>
      /// Defaults to TopLeft.
      /// </summary>
      public SettingsSchemeStartupLocation SchemeStartupLocation { get; set; }
      /// <summary>
      /// The scheme and SVG zoom limits are independent float pairs. Both pairs default to 0.05 for
      /// the minimum and 4 for the maximum. Nothing here links a minimum to its maximum, so a
      /// caller that sets one should keep the pair ordered.
      /// </summary>
      public float SchemeMinScale { get; set; }
      public float SchemeMaxScale { get; set; }
      public float SvgMinScale { get; set; }
      public float SvgMaxScale { get; set; }
      public SettingsSchemeFont SchemeFont { get; set; }
      public bool UseSchemeBoldValues { get; set; }
      /// <summary>
      /// The red and yellow importance levels are stored separately; the defaults are Imp3 for red
      /// and Imp2 for yellow.
      /// </summary>
      public SettingsSchemeAnalogColorImportance UseSchemeRedValueImportance { get; set; }
      public SettingsSchemeAnalogColorImportance UseSchemeYellowValueImportance { get; set; }

      #region Прочие признаки

      /// <summary>
      /// Признак, что нужно добавлять отметку времени вокруг значения измерения в строке измерений
      /// </summary>
      public bool SchemeAddTimestampToStream { get; set; }

      /// <summary>
      /// Defaults to true.
      /// </summary>
      public bool IsInputBreakerSwitchVisible { get; set; }

      /// <summary>
      /// Установить метку времени.
      /// </summary>
      public bool IsSetTmTagBackdateVisible { get; set; }

      #endregion Прочие признаки

      #region Стили отрисовки элементов схем

      /// <summary>
      /// Each of the four breaker kinds has its own style property, and all four default to
      /// DefaultSquare. The load breaker and disconnector each have a normal style and a separate
      /// Regime style, and both halves of each pair start with the same value (Breaker and Knife).
      /// </summary>
      public SettingsSchemeBreakerStyle SchemeBreakerOilStyle { get; set; }
      public SettingsSchemeBreakerStyle SchemeBreakerVacuumStyle { get; set; }
      public SettingsSchemeBreakerStyle SchemeBreakerAirStyle { get; set; }
      public SettingsSchemeBreakerStyle SchemeBreakerCf6Style { get; set; }
      public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerStyle { get; set; }
      public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerRegimeStyle { get; set; }
      public SettingsSchemeDisconnectorStyle SchemeDisconnectorStyle { get; set; }
      public SettingsSchemeDisconnectorStyle SchemeDisconnectorRegimeStyle { get; set; }
      public SettingsSchemeFuseDisconnectorStyle SchemeFuseDisconnectorStyle { get; set; }
      public SettingsSchemeGroundDisconnectorStyle SchemeGroundDisconnectorStyle { get; set; }
      public SettingsSchemeDrawoutStyle SchemeDrawoutStyle { get; set; }
      public SettingsSchemeValveStyle SchemeValveStyle { get; set; }
      /// <summary>
      /// The weights are plain ints with no range check. The defaults are 5 for bus bars, 2 for
      /// cable, air, communication and pipe lines, and 1 for junctions, transformers, equipment and
      /// devices.
      /// </summary>
      public int SchemeJunctionWeight { get; set; }
      public int SchemeBusBarWeight { get; set; }
      public int SchemeCableLineWeight { get; set; }
      public int SchemeAirLineWeight { get; set; }
      public int SchemeCommunicationLineWeight { get; set; }
      public int SchemePipeLineWeight { get; set; }
      public int SchemeTransformerWeight { get; set; }
      public int SchemeEquipmentWeight { get; set; }
      public int SchemeDeviceWeight { get; set; }
      /// <summary>
      /// The air line defaults to SolidLine, while the cable and communication lines default to
      /// DashLine.
      /// </summary>
      public SettingsSchemeLineStyle SchemeAirLineStyle { get; set; }
      public SettingsSchemeLineStyle SchemeCableLineStyle { get; set; }
      public SettingsSchemeLineStyle SchemeCommunicationLineStyle { get; set; }
      public SettingsSchemePointBusBarStyle SchemePointBusBarStyle { get; set; }

      #endregion Стили отрисовки элементов схем

      #region Вывод в Excel

      /// <summary>
      /// Highlighting for status values and for analog values is switched separately, and both
      /// start as None. The colors are filled in anyway, so enabling highlighting works without
      /// choosing colors first. Color.FromRgb gives fully opaque colors. The status off color and
      /// the analog alert color share the same RGB value, and both unreliable colors use the same
      /// grey (160, 160, 160).
      /// </summary>
      public SettingsExcelColorHighlightType UseExcelStatusColors { get; set; }
      public System.Windows.Media.Color ColorExcelStatusOn { get; set; }
      public System.Windows.Media.Color ColorExcelStatusOff { get; set; }
      public System.Windows.Media.Color ColorExcelStatusUnreliable { get; set; }
      public SettingsExcelColorHighlightType UseExcelAnalogColors { get; set; }
      public System.Windows.Media.Color ColorExcelAnalogUnreliable { get; set; }
      public System.Windows.Media.Color ColorExcelAnalogAlarmAlert { get; set; }
      public System.Windows.Media.Color ColorExcelAnalogAlarmWarning { get; set; }

      #endregion Вывод в Excel

      #region Окружение

      /// <summary>
      /// Defaults to false.
      /// </summary>
      public bool CanSkipDocumentDeleteConfirmation { get; set; }

      #endregion Окружение
         #region Карта
      /// <summary>
      /// These are template strings, not C# interpolation: they have no $ prefix, so tokens such as
      /// {prefix}, {zoom}, {x}, {y}, {query}, {lat}, {lon} and {limit} stay in the text exactly as
      /// written. Changing a default must keep the token names that the template already uses.
      /// </summary>
      public string MapTileUrlFormat { get; set; }
      public string MapGeocodeUrlFormat { get; set; }
      public string MapReverseGeocodeUrlFormat { get; set; }
      /// <summary>
      /// The zoom range defaults to 10 through 18. The clustering limit of 15 falls inside that
      /// range. No check ties these three values together.
      /// </summary>
      public int MapMinZoomLevel { get; set; }
      public int MapMaxZoomLevel { get; set; }
      public bool MapKeepZoomWhenFocusing { get; set; }
      public bool MapUseClustering { get; set; }
      public int MapClusteringMaxZoomLevel { get; set; }
      /// <summary>
      /// Defaults to OrderIxAndAlphabet.
      /// </summary>
      public SettingsMapLayersOrder MapLayersOrder { get; set; }
      public bool MapUseLineAreaToHighlight { get; set; }
      /// <summary>
      /// Defaults to OpenStreetMap, which matches the default tile template.
      /// </summary>
      public SettingsMapCopyright MapCopyright { get; set; }

      /// <summary>
      /// Defaults to 1.
      /// </summary>
      public int MapId { get; set; }

      /// <summary>
      /// Defaults to false.
      /// </summary>
      public bool ShowDeprecatedMap { get; set; }
      #endregion
      /// <summary>
      /// The constructor assigns a value to every property declared above, so any property added
      /// later needs a default here too. Otherwise it falls back to the CLR default (false, 0 or
      /// null). MapToDto then shows that value only if the mapper also leaves the property out.
      /// </summary>
      public AppSettingsDto()
      {
         IsSoundSuspensionDisabled = false;

         SchemeMarkManuallySetIsVisible = true;
         SchemeMarkManuallyBlockedIsVisible = false;
         SchemeMarkOperLockIsVisible = true;
         SchemeMarkEmergencyDelockIsVisible = true;
         SchemeMarkHasTmProviderIsVisible = false;
         SchemeMarkAbnormalIsVisible = false;
         SchemeMarkNormalOffForNonGroundingIsVisible = false;
         SchemeMarkNormalOffForGroundingIsVisible = false;
         SchemeMarkUnreliableStatusIsVisible = false;
         SchemeMarkAnalogManuallySetIsVisible = false;
         SchemeMarkAnalogHasTmProviderIsVisible = false;

         SchemeMarksScale = SettingsSchemeMarksScale.Scale100;

         SchemeMarkOperLockStatus = SettingsSchemeMarkOperLockStatus.Off;
         SchemeUnackedStyle = SettingsSchemeUnackedStyle.BlinkingRedBackground;

         IsSchemeGroundIndexVisible = true;

         IsSchemeGroundAndGapAllowedForSwitches = true;
         IsSchemeGroundAllowedForCustomElements = true;
         IsSchemeGroundAndGapVisibleInList = true;
         IsSchemeGroundIndexObligatoryUnique = true;
         IsInputBreakerSwitchVisible = true;
         IsSetTmTagBackdateVisible = false;
         SchemeStartupLocation = SettingsSchemeStartupLocation.TopLeft;
         SchemeMinScale = 0.05f;
         SchemeMaxScale = 4f;
         SvgMinScale = 0.05f;
         SvgMaxScale = 4f;
         SchemeFont = SettingsSchemeFont.ModusDefault;
         UseSchemeBoldValues = false;
         SchemeAddTimestampToStream = false;
         UseSchemeRedValueImportance = SettingsSchemeAnalogColorImportance.Imp3;
         UseSchemeYellowValueImportance = SettingsSchemeAnalogColorImportance.Imp2;
         SchemeBreakerOilStyle = SettingsSchemeBreakerStyle.DefaultSquare;
         SchemeBreakerVacuumStyle = SettingsSchemeBreakerStyle.DefaultSquare;
         SchemeBreakerAirStyle = SettingsSchemeBreakerStyle.DefaultSquare;
         SchemeBreakerCf6Style = SettingsSchemeBreakerStyle.DefaultSquare;
         SchemeDisconnectorStyle = SettingsSchemeDisconnectorStyle.Knife;
         SchemeDisconnectorRegimeStyle = SettingsSchemeDisconnectorStyle.Knife;
         SchemeFuseDisconnectorStyle = SettingsSchemeFuseDisconnectorStyle.Default;
         SchemeGroundDisconnectorStyle = SettingsSchemeGroundDisconnectorStyle.Knife;
         SchemeLoadBreakerStyle = SettingsSchemeLoadBreakerStyle.Breaker;
         SchemeLoadBreakerRegimeStyle = SettingsSchemeLoadBreakerStyle.Breaker;
         SchemeDrawoutStyle = SettingsSchemeDrawoutStyle.Default;
         SchemeValveStyle = SettingsSchemeValveStyle.Default;
         SchemeJunctionWeight = 1;
         SchemeBusBarWeight = 5;
         SchemeCableLineWeight = 2;
         SchemeAirLineWeight = 2;
         SchemeCommunicationLineWeight = 2;
         SchemePipeLineWeight = 2;
         SchemeTransformerWeight = 1;
         SchemeEquipmentWeight = 1;
         SchemeDeviceWeight = 1;
         SchemeAirLineStyle = SettingsSchemeLineStyle.SolidLine;
         SchemeCableLineStyle = SettingsSchemeLineStyle.DashLine;
         SchemeCommunicationLineStyle = SettingsSchemeLineStyle.DashLine;
         SchemePointBusBarStyle = SettingsSchemePointBusBarStyle.Default;

         UseExcelStatusColors = SettingsExcelColorHighlightType.None;
         ColorExcelStatusOn = System.Windows.Media.Color.FromRgb(129, 199, 132);
         ColorExcelStatusOff = System.Windows.Media.Color.FromRgb(229, 115, 115);
         ColorExcelStatusUnreliable = System.Windows.Media.Color.FromRgb(160, 160, 160);
         UseExcelAnalogColors = SettingsExcelColorHighlightType.None;
         ColorExcelAnalogUnreliable = System.Windows.Media.Color.FromRgb(160, 160, 160);
         ColorExcelAnalogAlarmAlert = System.Windows.Media.Color.FromRgb(229, 115, 115);
         ColorExcelAnalogAlarmWarning = System.Windows.Media.Color.FromRgb(255, 213, 79);

         CanSkipDocumentDeleteConfirmation = false;

         MapTileUrlFormat = "https://{prefix}.tile.openstreetmap.org/{zoom}/{x}/{y}.png";
         MapGeocodeUrlFormat = "https://photon.komoot.io/api/?q={query}&lat={lat}&lon={lon}&limit={limit}";
         MapReverseGeocodeUrlFormat = "https://photon.komoot.io/reverse?lat={lat}&lon={lon}";
         MapMinZoomLevel = 10;
         MapMaxZoomLevel = 18;
         MapKeepZoomWhenFocusing = false;
         MapUseClustering = false;
         MapClusteringMaxZoomLevel = 15;
         MapLayersOrder = SettingsMapLayersOrder.OrderIxAndAlphabet;
         MapUseLineAreaToHighlight = true;
         MapCopyright = SettingsMapCopyright.OpenStreetMap;
         MapId = 1;
         ShowDeprecatedMap = false;
      }
   }
}
