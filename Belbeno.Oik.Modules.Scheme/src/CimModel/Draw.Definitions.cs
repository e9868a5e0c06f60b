using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Scheme.CimModel
{
    public static partial class Draw
    {
        /// <summary>
        /// Unreliable state is drawn in white, the same value as ColorIsNotVoltaged and
        /// ColorAnalogIsUnreliable.
        /// </summary>
        public static readonly SKColor ColorUnreliable = new SKColor(255, 255, 255);
        public static readonly SKColor ColorProcessDevice = new SKColor(220, 200, 40);
        public static readonly SKColor ColorFailure = new SKColor(255, 0, 0);
        public static readonly SKColor ColorManuallySet = new SKColor(50, 205, 50);
        public static readonly SKColor ColorAbnormal = new SKColor(255, 152, 0);
        public static readonly SKColor ColorHasTmProvider = new SKColor(33, 150, 243);
        public static readonly SKColor ColorRecloserMark = new SKColor(243, 243, 234);

        public static readonly SKColor ColorSubstationContainer = new SKColor(153, 153, 153);

        public static readonly SKColor ColorLampOnDefault = new SKColor(0, 128, 0);
        public static readonly SKColor ColorLampOffDefault = new SKColor(255, 0, 0);
        public static readonly SKColor ColorIsNotVoltaged = new SKColor(255, 255, 255);
        /// <summary>
        /// Grounded and permitted-ground share one colour, so the two can't be told apart by colour
        /// alone.
        /// </summary>
        public static readonly SKColor ColorIsGrounded = new SKColor(205, 255, 155);
        public static readonly SKColor ColorPermittedGround = new SKColor(205, 255, 155);

        public static readonly SKColor ColorAnalogIsUnreliable = new SKColor(255, 255, 255);
        public static readonly SKColor ColorAnalogIsWarning = new SKColor(255, 255, 0);
        public static readonly SKColor ColorAnalogIsAlarm = new SKColor(255, 82, 82);

        public static readonly SKColor ColorHasAbnormalStatus = new SKColor(255, 152, 0);

        /// <summary>
        /// Derived once from the point size, so changing DefaultFontSize also changes this pixel
        /// size.
        /// </summary>
        public static readonly float DefaultFontSizePx = Util.FontPtToPx(DefaultFontSize);
        public static readonly SKTypeface DefaultTypeface = Draw.GetTypeface();
        public static readonly SKColor DefaultTextColor = new SKColor(243, 243, 234);

        /// <summary>
        /// Threshold of stroke weight for rendering dashed lines.
        /// </summary>
        public static readonly float MinWeightToRenderDashLines = 0.2f;
        /// <summary>
        /// Dash arrays are on/off lengths in pixels: 6 on, 3 off for dashes, 2 on, 3 off for dots.
        /// </summary>
        public static readonly SKPathEffect LineStyleDash = SKPathEffect.CreateDash(new float[] { 6, 3 }, 0);
        public static readonly SKPathEffect LineStyleDot = SKPathEffect.CreateDash(new float[] { 2, 3 }, 0);
        public static readonly SKPathEffect LineStyleDashDot = SKPathEffect.CreateDash(new float[] { 6, 3, 2, 3 }, 0);

        // Приоритет элемента (чем больше, тем выше)
        public static readonly Dictionary<string, ushort> Z = new Dictionary<string, ushort>()
        {
            { "CimSubstationContainer", 0 },       //< Полосы напряжения
            { "CimLineEndConsumer", 1 },           //< Внешний потребитель
            { "CimLineEndSource", 1 },             //< Источник («Подстанция», «Внешний город», «Направление»)
            { "CimLine", 2 },                      //< ЛЭП
            { "CimJunction", 3 },                  //< Узел на ЛЭП
            { "CimBusBar", 4 },                    //< Шина
            { "CimJumper", 4 },                    //< Перемычка
                                                   // 6 - не используется для избежания ошибок программирования
            { "CimCurrentTransformer", 5 },        //< Трансформатор тока
            { "CimPotentialTransformer", 5 },      //< Трансформатор напряжения
            { "CimSurgeArrester", 5 },             //< Разрядник
            { "CimCapacitor", 5 },                 //< Конденсатор
            { "CimFilter", 5 },                    //< Фильтр
            { "CimWaveTrap", 5 },                  //< Высокочастотный заградитель
            { "CimReactor", 5 },                   //< Реактор
                                                   // 6 - не используется для избежания ошибок программирования
            { "CimTransformer", 10 },               //< Трансформатор
                                                    // 11 - не используется для избежания ошибок программирования
                                                    // 12 - не используется для избежания ошибок программирования
                                                    // 13 - не используется для избежания ошибок программирования
                                                    // 14 - не используется для избежания ошибок программирования
                                                    // 15 - не используется для избежания ошибок программирования
                                                    // 16 - не используется для избежания ошибок программирования
                                                    // 17 - не используется для избежания ошибок программирования
                                                    // 18 - не используется для избежания ошибок программирования
                                                    // 19 - не используется для избежания ошибок программирования
            { "CimBreaker", 20 },                  //< Выключатель
            { "CimDrawoutBreaker", 20 },           //< Выкатной элемент ВВ
            { "CimDisconnector", 20 },             //< Разъединитель
            { "CimDrawoutDisconnector", 20 },      //< Выкатной элемент РЗ
            { "CimGroundDisconnector", 20 },       //< Заземляющий ножи
            { "CimFuse", 20 },                     //< Предохранитель
                                                   // 21 - не используется для избежания ошибок программирования
                                                   // 29 - не используется для избежания ошибок программирования
            { "CimConnector", 30 },                //< Присоединение
            { "CimJunc", 30 },                     //< Место слияния/разделения
                                                   // 31 - не используется для избежания ошибок программирования
            { "CimLabel", 99 }                     //< Подпись
        };
    }
}
