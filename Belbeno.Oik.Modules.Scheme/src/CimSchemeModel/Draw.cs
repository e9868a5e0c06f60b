using System;
using SkiaSharp;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
    /// <summary>
    /// Этот тип предоставляет методы расширений для формы отображения различных
    /// фигур элементов шрифтов и линий, используемых в составе элементов
    /// общего отображения схемы.
    /// </summary>
    public static class Draw
    {
        #region int
        /// <summary>
        /// Данный параметр задает вес, при котором линия рисуется как шина.
        /// </summary>
        /// <remarks>
        /// Если вес линии больше или равен данному параметру, то они рисуются
        /// как шины.
        /// </remarks>
        public const int BusBarWeight = 5;
        #endregion

        #region float
        /// <summary>
        /// Высота земли.
        /// </summary>
        public const float EarthHeight = 6;
        /// <summary>
        /// Базовая ширина земли.
        /// </summary>
        public const float EarthBasicWidth = 12;
        /// <summary>
        /// Размер контакта выдвижения.
        /// </summary>
        public const float DrawoutContactSize = 4;
        /// <summary>
        /// Размер отступа от второго контакта выдвижения.
        /// </summary>
        public const float DrawoutContactPadding = 5;
        /// <summary>
        /// Размер отступа от второго контакта специального выдвижения.
        /// </summary>
        public const float DrawoutSpecialContactPadding = 8;
        /// <summary>
        /// Размер отступа второго контакта наоборот.
        /// </summary>
        public const float DrawoutReversedContactPadding = 10;
        /// <summary>
        /// Высота тележки выдвижения.
        /// </summary>
        public const float DrawoutTrolleyHeight = 48;
        /// <summary>
        /// Минимальный вес, для которого можно рисовать линию фигуры пунктиром.
        /// </summary>
        private static readonly float MinWeightToRenderDashLines = 0.25f;
        /// <summary>
        /// Размер шрифта текста по умолчанию.
        /// </summary>
        public static readonly float DefaultFontSize = 8.0f;
        #endregion

        #region SKColor (Dark)
        /// <summary>
        /// Цвет недостоверного состояния. 255, 255, 255
        /// </summary>
        public static readonly SKColor ColorUnreliable = new SKColor(255, 255, 255);
        /// <summary>
        /// Цвет ЭПОУ, который участвует в процессе. 220, 200, 40
        /// </summary>
        public static readonly SKColor ColorProcessDevice = new SKColor(220, 200, 40);
        /// <summary>
        /// Цвет, указывающий на неисправность. 255, 0, 0
        /// </summary>
        public static readonly SKColor ColorFailure = new SKColor(255, 0, 0);
        /// <summary>
        /// Цвет ручной установки. 50, 205, 50
        /// </summary>
        public static readonly SKColor ColorManuallySet = new SKColor(50, 205, 50);
        /// <summary>
        /// Цвет несоответствия. 255, 152, 0
        /// </summary>
        public static readonly SKColor ColorAbnormalStatus = new SKColor(255, 152, 0);
        /// <summary>
        /// Цвет оперативного отключения. 244, 67, 54
        /// </summary>
        public static readonly SKColor ColorNormalStatusOff = new SKColor(244, 67, 54);
        /// <summary>
        /// Цвет наличия поставщика телемеханики. 33, 150, 243
        /// </summary>
        public static readonly SKColor ColorHasTmProvider = new SKColor(33, 150, 243);
        /// <summary>
        /// Цвет фонаря зелёный. 0, 128, 0
        /// </summary>
        public static readonly SKColor ColorLampOnDefault = new SKColor(0, 128, 0);
        /// <summary>
        /// Цвет фонаря красный. 255, 0, 0
        /// </summary>
        public static readonly SKColor ColorLampOffDefault = new SKColor(255, 0, 0);
        /// <summary>
        /// Цвет разземления по умолчанию. 255, 255, 255
        /// </summary>
        public static readonly SKColor ColorIsNotVoltagedDefault = new SKColor(255, 255, 255);
        /// <summary>
        /// Цвет заземления по умолчанию. 205, 255, 155
        /// </summary>
        public static readonly SKColor ColorIsGroundedDefault = new SKColor(205, 255, 155);
        /// <summary>
        /// Цвет разрешения заземления 205, 255, 155
        /// </summary>
        public static readonly SKColor ColorPermittedGround = new SKColor(205, 255, 155);
        /// <summary>
        /// Цвет недостоверной аналоговой величины по умолчанию. 255, 255, 255
        /// </summary>
        public static readonly SKColor ColorAnalogIsUnreliable = new SKColor(255, 255, 255);
        /// <summary>
        /// Цвет сигнализации аналоговой величины. 255,255,0
        /// </summary>
        public static readonly SKColor ColorAnalogIsWarning = new SKColor(255,255,0);
        /// <summary>
        /// Цвет аварии аналоговой величины. 255, 82, 82
        /// </summary>
        public static readonly SKColor ColorAnalogIsAlarm = new SKColor(255, 82, 82);
        #endregion

        #region SKColor (other, unfixed)
        /// <summary>
        /// These values equal ColorAbnormalStatus and ColorNormalStatusOff above but are separate
        /// fields, so changing one pair does not change the other.
        /// </summary>
        public static readonly SKColor ColorHasAbnormalStatus = new SKColor(255, 152, 0); // Несоответствие/Ошибка
        public static readonly SKColor ColorHasNormalOffStatus = new SKColor(244, 67, 54); // Оперативно отключен
        public static readonly SKColor ColorIsInTopologyTrace = new SKColor(255, 87, 34); // Элемент в трассе топологического анализа
        /// <summary>
        /// This is the same red as ColorFailure, written in hex.
        /// </summary>
        public static readonly SKColor ColorNavigatorSelection = new SKColor(0xFF, 0, 0); // выделение в навигаторе

        /// <summary>
        /// A near-black outline colour, 16, 16, 16, used as the default element border.
        /// </summary>
        public static readonly SKColor ColorDefaultBorder = new SKColor(16, 16, 16);
        /// <summary>
        ///  Цвет фона элементов "Дата и время" и "Таймер обратного отсчета"
        /// </summary>
        public static readonly SKColor ColorDateTime = new SKColor(255, 190, 0);

        /// <summary>
        /// A magenta, 255, 53, 255, that differs from the white used by ColorUnreliable.
        /// </summary>
        public static readonly SKColor ColorUnreliableRaldeza = new SKColor(255, 53, 255); //#ff35ff
        #endregion

        #region Navigator settings
        /// <summary>
        /// Данный параметр задает уровень прозрачности окна навигатора.
        /// </summary>
        public static readonly byte NavigatorAlphaLevel = 80;
        #endregion

        #region Styles
        /// <summary>
        /// Этот перечисляемый класс содержит в себе стили отображения линий фигур.
        /// </summary>
        public enum LineStyle : byte
        {
            /// <summary>
            /// Сплошная линия.
            /// </summary>
            Solid = 1,
            /// <summary>
            /// Пунктирная линия.
            /// </summary>
            Dash,
            /// <summary>
            /// Точечная линия.
            /// </summary>
            Dot,
            /// <summary>
            /// Линия с чередующимися пунктирами и точками.
            /// </summary>
            DashDot,
        }
        #endregion

        #region DirectionStyle
        /// <summary>
        /// Этот перечисляемый класс содержит в себе направления потока для линиий фигур.
        /// </summary>
        public enum FlowDirection : byte
        {
            /// <summary>
            /// Отсутствие потока.
            /// </summary>
            None = 0,
            /// <summary>
            /// Поток вверх.
            /// </summary>
            Up = 1,
            /// <summary>
            /// Поток вниз.
            /// </summary>
            Down = 2,
            /// <summary>
            /// Поток влево.
            /// </summary>
            Left = 3,
            /// <summary>
            /// Поток вправо.
            /// </summary>
            Right = 4,
            Inactive = None
        }
        #endregion

        #region TextAlignment
        /// <summary>
        /// Этот перечисляемый класс содержит в себе варианты выравнивания текста.
        /// </summary>
        public enum TextAlignment : byte
        {
            /// <summary>
            /// Выравнивание по левому краю.
            /// </summary>
            Left = 1,
            /// <summary>
            /// Выравнивание по центру.
            /// </summary>
            Center = 2,
            /// <summary>
            /// Выравнивание по правому краю.
            /// </summary>
            Right = 3
        }
        #endregion

        #region TextVerticalAlignment
        /// <summary>
        /// Этот перечисляемый класс содержит в себе варианты вертикального выравнивания текста.
        /// </summary>
        public enum TextVerticalAlignment : byte
        {
            /// <summary>
            /// Выравнивание текста по верху.
            /// </summary>
            Top = 1,
            /// <summary>
            /// Выравнивание текста по середине.
            /// </summary>
            Center = 2,
            /// <summary>
            /// Выравнивание текста по низу.
            /// </summary>
            Bottom = 3
        }
        #endregion

        #region TextStyles
        /// <summary>
        /// Этот перечисляемый класс определяет маски стилей текста.
        /// </summary>
        [Flags]
        public enum TextStyles : byte
        {
            /// <summary>
            /// Нормальный текст.
            /// </summary>
            Normal = 0,
            /// <summary>
            /// Полужирный текст.
            /// </summary>
            Bold = 1 << 0,
            /// <summary>
            /// Курсивный текст.
            /// </summary>
            Italic = (1 << 1),
            /// <summary>
            /// Подчеркнутый текст.
            /// </summary>
            Underline = 1 << 2,
            /// <summary>
            /// Перечёркнутый текст.
            /// </summary>
            StrikeOut = 1 << 3,
        }
        #endregion

        #region ArrowType
        /// <summary>
        /// Этот перечисляемый класс содержит в себе типы отображения сторелок на концах линии.
        /// </summary>
        public enum ArrowType : byte
        {
            /// <summary>
            /// Одиночная стрелка (одна в конце линии).
            /// </summary>
            Single = 1,
            /// <summary>
            /// Двойная стрелка (по одной в начале и конце линии).
            /// </summary>
            Double = 2
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Получение названия семейства шрифтов: Arial, если он доступен, иначе шрифт по умолчанию.
        /// </summary>
        /// <returns>Название семейства шрифтов.</returns>
        private static string GetDefaultFontFamily()
        {
            // Skia returns a fallback typeface when a family is not installed, so when Arial is
            // absent both family names read back the same and the default family is returned.
            var defaultFont = SKTypeface.FromFamilyName(null).FamilyName;
            var arial = SKTypeface.FromFamilyName("Arial").FamilyName;
            return arial != defaultFont ? arial : defaultFont;
        }

        /// <summary>
        /// Данный метод устанавливает шрифт по-умолчанию.
        /// </summary>
        /// <param name="fontFamily">Семейство шрифта по-умолчанию.</param>
        /// <param name="isEmbeddedFont">Данный параметр сообщает что шрифт извлечен из внедренного ресурса.</param>
        public static void OverrideDefaultFontFamily(string fontFamily = null, bool isEmbeddedFont = false)
        {
            // A null family name falls back to Arial when it is installed, otherwise to the system
            // default; the embedded-font flag is passed through unchanged.
            FontUtil.SetupDefaultFont(fontFamily ?? GetDefaultFontFamily(), isEmbeddedFont);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать прямоугольник из центра.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="widthRadius">Ширина радиуса рисуемого прямоугольника.</param>
        /// <param name="heightRadius">Высота радиуса рисуемого прямоугольника.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawRectInCenter(this SKCanvas canvas, float widthRadius, float heightRadius, SKPaint paint)
        {
            // The rectangle comes from Util.RectInCenter, so its placement is whatever that helper
            // defines as the centre for the given half-sizes.
            canvas.DrawRect(Util.RectInCenter(widthRadius, heightRadius), paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать квадрат по центру с заданным радиусом.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="radius">Высота и ширина квадрата.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawSquareInCenter(this SKCanvas canvas, float radius, SKPaint paint)
        {
            canvas.DrawRect(Util.SquareInCenter(radius), paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать квадрат с заданными координатами x, y и задоному радису.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x рисуемого квадрата.</param>
        /// <param name="y">Координата y рисуемого квадрата.</param>
        /// <param name="radius">Высота и ширина квадрата.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawSquare(this SKCanvas canvas, float x, float y, float radius, SKPaint paint)
        {
            canvas.DrawRect(Util.Square(x, y, radius), paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать прямоугольник с заданными координатами.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x1">Координата x начальной точки прямоугольника.</param>
        /// <param name="y1">Координата y начальной точки прямоугольника.</param>
        /// <param name="x2">Координата x конечной точки прямоугольника.</param>
        /// <param name="y2">Координата y конечной точки прямоугольника.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawRectWithCoords(this SKCanvas canvas, float x1, float y1, float x2, float y2, SKPaint paint)
        {
            // The points go in as left, top, right and bottom in that order and are not sorted
            // first.
            canvas.DrawRect(new SKRect(x1, y1, x2, y2), paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать закруглённый прямоугольник с заданными координатами.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x1">Координата x начальной точки прямоугольника.</param>
        /// <param name="y1">Координата y начальной точки прямоугольника.</param>
        /// <param name="x2">Координата x конечной точки прямоугольника.</param>
        /// <param name="y2">Координата y конечной точки прямоугольника.</param>
        /// <param name="cornerRadius">Радиус закругления углов.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawRoundRectWithCoords(this SKCanvas canvas, float x1, float y1, float x2, float y2, 
            float cornerRadius, SKPaint paint)
        {
            // The same radius is used on both axes, so every corner is circular and not
            // elliptical.
            canvas.DrawRoundRect(new SKRoundRect(new SKRect(x1, y1, x2, y2), cornerRadius), paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать стрелку.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x1">Координата x начальной точки линии стрелки.</param>
        /// <param name="y1">Координата y начальной точки линии стрелки.</param>
        /// <param name="x2">Координата x конечной точки линии стрелки.</param>
        /// <param name="y2">Координата y конечной точки линии стрелки.</param>
        /// <param name="pointerSize">Размер указателя стрелки.</param>
        /// <param name="isClosed">Указывает закрывать ли стрелку после создания.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize,
            bool isClosed, SKPaint paint)
        {
            // Each wing of the pointer is turned 30 degrees off the line. With pointerSize 10 on a
            // left-to-right line (angle 0), the wings end at (x2 - 8.66, y2 - 5) and (x2 - 8.66,
            // y2 + 5).
            var arrowPointerAngle = MathUtil.DegreeToRad(30.0f); //угол наклона уголков указателя стрелки
            // Only the direction from the first point to the second is used. The pointer is always
            // placed at the second point, and the first point only sets the angle. Atan2 takes y
            // first, and with Skia's downward y axis a positive angle turns clockwise on screen.
            var angle = (float)Math.Atan2(y2 - y1, x2 - x1); //угол наклона стрелки (линии)
            using (SKPath path = new SKPath())
            {
                // The closed form is a three-sided outline that returns to the tip, so a fill
                // paint gives a solid head. The open form is only the two wings meeting at the
                // tip.
                if (isClosed)
                {
                    // The tip is the start and the end of the closed outline, so the last LineTo
                    // closes the triangle back at the tip.
                    path.MoveTo(x2, y2);
                    path.LineTo(x2 - pointerSize * (float)Math.Cos(angle + arrowPointerAngle),
                        y2 - pointerSize * (float)Math.Sin(angle + arrowPointerAngle));
                    path.LineTo(x2 - pointerSize * (float)Math.Cos(angle - arrowPointerAngle),
                        y2 - pointerSize * (float)Math.Sin(angle - arrowPointerAngle));
                    path.LineTo(x2, y2);
                }
                else
                {
                    // Here the path runs wing, tip, wing, so the tip is the only shared vertex and
                    // no line joins the two wing ends.
                    path.MoveTo(x2 - pointerSize * (float)Math.Cos(angle + arrowPointerAngle),
                        y2 - pointerSize * (float)Math.Sin(angle + arrowPointerAngle));
                    path.LineTo(x2, y2);
                    path.LineTo(x2 - pointerSize * (float)Math.Cos(angle - arrowPointerAngle),
                        y2 - pointerSize * (float)Math.Sin(angle - arrowPointerAngle));
                }

                // No shaft is drawn here. Callers draw the line itself, and this method only adds
                // the head.
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Данный метод позволяет отрисовать перевернутую стрелку.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x1">Координата x начальной точки линии стрелки.</param>
        /// <param name="y1">Координата y начальной точки линии стрелки.</param>
        /// <param name="x2">Координата x конечной точки линии стрелки.</param>
        /// <param name="y2">Координата y конечной точки линии стрелки.</param>
        /// <param name="pointerSize">Размер указателя стрелки.</param>
        /// <param name="isClosed">Указывает закрывать ли стрелку после создания.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawReverseArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize,
            bool isClosed, SKPaint paint)
        {
            // This uses the same 30-degree wing geometry as DrawArrow, but the head is anchored at
            // the first point instead of the second.
            var arrowPointerAngle = MathUtil.DegreeToRad(30.0f); //угол наклона уголков указателя стрелки
            // The angle still runs from the first point to the second, so the signs used at the
            // first point decide which way the head faces.
            var angle = (float)Math.Atan2(y2 - y1, x2 - x1); //угол наклона стрелки (линии)
            using (SKPath path = new SKPath())
            {
                if (isClosed)
                {
                    path.MoveTo(x1, y1);
                    path.LineTo(x1 + pointerSize * (float)Math.Cos(angle + arrowPointerAngle),
                        y1 + pointerSize * (float)Math.Sin(angle + arrowPointerAngle));
                    path.LineTo(x1 + pointerSize * (float)Math.Cos(angle - arrowPointerAngle),
                        y1 + pointerSize * (float)Math.Sin(angle - arrowPointerAngle));
                    path.LineTo(x1, y1);
                }
                else
                {
                    // Adding the offsets puts the wings on the side of the second point, so the
                    // open head points away from the line, back past the first point.
                    path.MoveTo(x1 + pointerSize * (float)Math.Cos(angle + arrowPointerAngle),
                        y1 + pointerSize * (float)Math.Sin(angle + arrowPointerAngle));
                    path.LineTo(x1, y1);
                    path.LineTo(x1 + pointerSize * (float)Math.Cos(angle - arrowPointerAngle),
                        y1 + pointerSize * (float)Math.Sin(angle - arrowPointerAngle));
                }

                // As in DrawArrow, only the head is drawn. The line between the points is left to
                // the caller.
                canvas.DrawPath(path, paint);
            }
        }


        /// <summary>
        /// Данный метод позволяет отрисовать направленный вверхи контакт выдвижения.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x контакта выдвижения.</param>
        /// <param name="y">Координата y контакта выдвижения.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawDrawoutContactUp(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            // The default part set is passed for callers that do not choose which halves of the
            // contact to draw.
            DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Up, Util.DrawoutContactParts.Default, paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать направленный вверхи контакт выдвижения частично.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x контакта выдвижения.</param>
        /// <param name="y">Координата y контакта выдвижения.</param>
        /// <param name="parts">Части контакта выдвижения.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawDrawoutContactUp(this SKCanvas canvas, float x, float y, Util.DrawoutContactParts parts, SKPaint paint)
        {
            DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Up, parts, paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать направленный вниз контакт выдвижения.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x контакта выдвижения.</param>
        /// <param name="y">Координата y контакта выдвижения.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawDrawoutContactDown(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Down, Util.DrawoutContactParts.Default, paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать направленный вниз контакт выдвижения частично.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x контакта выдвижения.</param>
        /// <param name="y">Координата y контакта выдвижения.</param>
        /// <param name="parts">Части выдвигаемого контакта.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawDrawoutContactDown(this SKCanvas canvas, float x, float y, Util.DrawoutContactParts parts, SKPaint paint)
        {
            DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Down, parts, paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать контакт выдвижения с любым направлением.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x контакта выдвижения.</param>
        /// <param name="y">Координата y контакта выдвижения.</param>
        /// <param name="direction">Направление контакта выдвижения.</param>
        /// <param name="parts">Части контакта выдвижения.</param>
        /// <param name="paint">Кисть для рисования.</param>
        private static void DrawDrawoutContact(this SKCanvas canvas, float x, float y, Util.DrawoutContactDirection direction, Util.DrawoutContactParts parts, SKPaint paint)
        {
            // Down gives modifier 1, so the wings sit above the vertex (smaller y) and the chevron
            // points down on screen. Up gives -1, which mirrors every offset below.
            var modifier = direction == Util.DrawoutContactDirection.Down ? 1 : -1;
            using (SKPath path = new SKPath())
            {
                // The parts are flags, and each set flag adds its own chevron to one shared path.
                // If no flag is set, the path stays empty and nothing is drawn.
                if (parts.HasFlag(Util.DrawoutContactParts.FirstHalf))
                {
                    // The offset of 4 is the half-width and height of each chevron, matching
                    // DrawoutContactSize. For Down at y = 100, this chevron has its vertex at 100
                    // and its wings at 96.
                    path.MoveTo(x - 4, y - 4 * modifier);
                    path.LineTo(x, y);
                    path.LineTo(x + 4, y - 4 * modifier);
                }

                if (parts.HasFlag(Util.DrawoutContactParts.LastHalf))
                {
                    // A second chevron 5 units further back matches DrawoutContactPadding. For
                    // Down at y = 100, its vertex is at 95 and its wings at 91.
                    var lastY = y - 5 * modifier;
                    path.MoveTo(x - 4, lastY - 4 * modifier);
                    path.LineTo(x, lastY);
                    path.LineTo(x + 4, lastY - 4 * modifier);
                }

                if (parts.HasFlag(Util.DrawoutContactParts.SpecialLastHalf))
                {
                    // для специального выдвижения середина особенная, там отходит
                    // горизонтальная половинчатая линия
                    var specialY = y - 8 * modifier;
                    path.MoveTo(x - 4, specialY - 4 * modifier);
                    path.LineTo(x, specialY);
                    path.LineTo(x + 4, specialY - 4 * modifier);
                    // MoveTo starts a separate contour, so the bar does not join the chevron's
                    // right wing.
                    path.MoveTo(x - 4, specialY);
                    path.LineTo(x + 4, specialY);
                }

                if (parts.HasFlag(Util.DrawoutContactParts.ReversedLastHalf))
                {
                    // This chevron is placed 10 units back and its wing sign is flipped, so it
                    // faces the opposite way from the others. For Down at y = 100, the vertex is
                    // at 90 and the wings at 94, which points it back toward the first chevron.
                    var reversedY = y - DrawoutReversedContactPadding * modifier;
                    path.MoveTo(x - 4, reversedY + 4 * modifier);
                    path.LineTo(x, reversedY);
                    path.LineTo(x + 4, reversedY + 4 * modifier);
                }

                // All the selected halves go out in one DrawPath call, so they share one stroke,
                // colour and path effect.
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Данный метод позволяет отрисовать контакт выдвижения заземлителя с дополнительной перемычкой.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x контакта выдвижения.</param>
        /// <param name="y">Координата y контакта выдвижения.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawDrawoutUnderCheckupSpecial(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            using (SKPath path = new SKPath())
            {
                // The shape spans 6 units upward from (x, y). A vertical stroke is drawn, with a
                // short stub at mid-height to x + 1 and an angled stroke from x + 3 that bends at
                // that stub.
                path.MoveTo(x, y);
                path.LineTo(x, y - 6);
                // MoveTo breaks the path so the stub is not joined to the top of the vertical
                // stroke.
                path.MoveTo(x, y - 3);
                path.LineTo(x + 1, y - 3);
                path.MoveTo(x + 3, y);
                path.LineTo(x + 1, y - 3);
                path.LineTo(x + 3, y - 6);
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Данный метод позволяет отрисовать разрядник.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x разрядника.</param>
        /// <param name="y">Координата y разрядника.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawDischargerGap(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            // Each half is a 6-unit stem ending in a small head. The two heads point at each other
            // with 4 units between their tips (y - 2 and y + 2), so the whole figure spans y - 8
            // to y + 8.
            canvas.DrawLine(x, y - 8, x, y - 2, paint);
            // The downward head is anchored at the lower end of the upper stem. Its wings rise 2
            // units back up along the stem.
            DrawDischargerGapArrowDown(canvas, x, y - 2, paint);
            canvas.DrawLine(x, y + 8, x, y + 2, paint);
            DrawDischargerGapArrowUp(canvas, x, y + 2, paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать половину разрядника.        
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x половины разрядника.</param>
        /// <param name="y">Координата y половины разрядника.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawHalfDischargerGap(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            // Only the upper half of DrawDischargerGap is drawn, so the figure ends at y - 2 and
            // leaves the lower side to the caller.
            canvas.DrawLine(x, y - 8, x, y - 2, paint);
            DrawDischargerGapArrowDown(canvas, x, y - 2, paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать стрелку направленную вниз для разрядника.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x стрелки.</param>
        /// <param name="y">Координата y стрелки.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawDischargerGapArrowDown(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            // The wings go 2 units to each side and 2 units up, so the vertex at (x, y) is the
            // lowest point and the head points down.
            canvas.DrawLine(x, y, x - 2, y - 2, paint);
            canvas.DrawLine(x, y, x + 2, y - 2, paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать стрелку направленную вверх для разрядника.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x стрелки.</param>
        /// <param name="y">Координата y стрелки.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawDischargerGapArrowUp(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            // This mirrors DrawDischargerGapArrowDown. The wings go 2 units down, so the vertex is
            // the highest point and the head points up.
            canvas.DrawLine(x, y, x - 2, y + 2, paint);
            canvas.DrawLine(x, y, x + 2, y + 2, paint);
        }

        /// <summary>
        /// Данный метод позволяет отрисовать фигуру земли.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="x">Координата x фигуру земли.</param>
        /// <param name="y">Координата y фигуру земли.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawEarth(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            using (SKPath path = new SKPath())
            {
                // There are three bars, 12, 8 and 4 units wide and 3 units apart, so the symbol is
                // 6 units tall. These sizes match EarthBasicWidth and EarthHeight, and (x, y) is
                // the centre of the widest, top bar.
                path.MoveTo(x - 6, y);
                path.LineTo(x + 6, y);
                // Each bar is its own contour, so no lines join the bars.
                path.MoveTo(x - 4, y + 3);
                path.LineTo(x + 4, y + 3);
                path.MoveTo(x - 2, y + 6);
                path.LineTo(x + 2, y + 6);
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Данный метод позволяет отрисовать фигуру дуги.
        /// </summary>
        /// <param name="canvas">Холст для рисования.</param>
        /// <param name="oval">Координаты дуги.</param>
        /// <param name="startAngle">Начальный градус дуги.</param>
        /// <param name="endAngle">Конечный градус дуги.</param>
        /// <param name="paint">Кисть для рисования.</param>
        public static void DrawArc(this SKCanvas canvas, SKRect oval, float startAngle, float endAngle, SKPaint paint)
        {
            using (SKPath path = new SKPath())
            {
                // The start angle is normalized before the sweep is derived from it, so start and
                // end angles given in different turns still give one arc.
                var start = MathUtil.NormalizeDegree(startAngle);
                // Skia takes a start and a sweep, not an end angle, so the end is turned into a
                // sweep relative to the normalized start. On Skia's downward y axis, positive
                // angles go clockwise on screen.
                var sweep = MathUtil.GetSweepAngleDegrees(start, endAngle);
                // AddArc begins a new contour without joining it to the oval centre, so the result
                // is an open curve and not a pie slice.
                path.AddArc(oval, start, sweep);
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Данный метод позволяет нарисовать контур фигуры необходимой толщины.
        /// </summary>
        /// <param name="paint">Кисть для рисования.</param>
        /// <param name="weight">Толщина контура фигуры.</param>
        /// <param name="possibleWeight">Возможная толщина контура фигуры.</param>
        public static void SetStrokeWidth(this SKPaint paint, float weight, float possibleWeight)
        {
            // The width is changed only when possibleWeight is above 1. Otherwise the paint keeps
            // whatever stroke width it already has, including hairline 0.
            if (possibleWeight > 1)
            {
                paint.StrokeWidth = weight;
            }
        }

        /// <summary>
        /// Данный метод позволяет установить порт рисования в переданную линию.
        /// </summary>
        /// <param name="paint">Кисть для рисования.</param>
        /// <param name="style">Тип линии.</param>
        /// <param name="possibleWeight">Возможная толщина порта рисования.</param>
        public static void SetPathEffect(this SKPaint paint, AppBaseNs.DataPresentation.SettingsSchemeLineStyle style, float possibleWeight)
        {
            // At a possible weight of 0.25 or less, the path effect is left as it is. Dashes would
            // not show at that width.
            if (possibleWeight <= MinWeightToRenderDashLines)
            {
                return;
            }
            // Styles not listed, such as Solid, do not clear PathEffect. A reused paint keeps any
            // dash pattern it already had, so callers must reset it themselves.
            switch (style)
            {
                case AppBaseNs.DataPresentation.SettingsSchemeLineStyle.Dash:
                    // This effect and the two below are shared static instances given to every
                    // paint. They must not be disposed through a paint.
                    paint.PathEffect = LineStyleDash;
                    break;

                case AppBaseNs.DataPresentation.SettingsSchemeLineStyle.Dot:
                    paint.PathEffect = LineStyleDot;
                    break;

                case AppBaseNs.DataPresentation.SettingsSchemeLineStyle.DashDot:
                    paint.PathEffect = LineStyleDashDot;
                    break;
            }
        }

        /// <summary>
        /// Данный метод позволяет установить порт рисования в переданную линию.
        /// </summary>
        /// <param name="paint">Кисть для рисования.</param>
        /// <param name="style">Тип линии.</param>
        /// <param name="possibleWeight">Возможная толщина порта рисования.</param>
        public static void SetPathEffect(this SKPaint paint, LineStyle style, float possibleWeight)
        {
            // This is the same 0.25 cut-off as the other overload, applied to the local LineStyle
            // enum.
            if (possibleWeight <= MinWeightToRenderDashLines)
            {
                return;
            }
            // Solid has no case here, so an existing PathEffect is kept on the paint, as in the
            // other overload.
            switch (style)
            {
                case LineStyle.Dash:
                    paint.PathEffect = LineStyleDash;
                    break;

                case LineStyle.Dot:
                    paint.PathEffect = LineStyleDot;
                    break;

                case LineStyle.DashDot:
                    paint.PathEffect = LineStyleDashDot;
                    break;
            }
        }
        #endregion

        #region Styles backfields
        /// <summary>
        /// Данный параметр устанавливает порт рисования в стиль пунктирной линии.
        /// </summary>
        private static readonly SKPathEffect LineStyleDash = SKPathEffect.CreateDash(new[] { 6f, 3f }, 0);

        /// <summary>
        /// Данный параметр устанавливает порт рисования в стиль точечной линии.
        /// </summary>
        private static readonly SKPathEffect LineStyleDot = SKPathEffect.CreateDash(new[] { 2f, 3f }, 0);

        /// <summary>
        /// Данный параметр устанавливает порт рисования в стиль линии состоящей из пунктира и линии.
        /// </summary>
        private static readonly SKPathEffect LineStyleDashDot = SKPathEffect.CreateDash(new[] { 6f, 3f, 2f, 3f }, 0);
        #endregion
    }
}
