/*
 * Keeps spreadsheet cells in step with telemetry objects: each tag pairs one cell with one status
 * or analog signal, and a binding type picks which of the signal's fields is written. A tag
 * subscribes to the signal's PropertyChanged. On any change it marks itself dirty and tells the
 * owning scene. The caller refreshes the cell's text and colours through InvalidateCellValue and
 * InvalidateCellColors, then clears the flag with ResetTmChanged. Colour changes go through shared
 * helpers that can restore the cell's original foreground and fill.
 */
using System;
using System.Windows.Media;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Telerik.Documents.Common.Model;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Color = System.Windows.Media.Color;

namespace Belbeno.Oik.Modules.Documents.Models
{
    public abstract class ExcelTmTag
    {
        /// <summary>
        /// Starts as true so a freshly built tag counts as changed and gets its first refresh. It
        /// then stays true until ResetTmChanged is called, however many change events arrive.
        /// </summary>
        public bool WasTmChanged { get; private set; } = true;

        protected ExcelScene Scene { get; }
        protected CellSelection Cell { get; }
        protected ExcelBindingType BindingType { get; }
        
        public bool IsValueBinding => BindingType == ExcelBindingType.Value;
        public bool IsNameBinding => BindingType == ExcelBindingType.Name;
        public bool IsUnitBinding => BindingType == ExcelBindingType.Unit;
        public bool IsInfoBinding => IsNameBinding || IsUnitBinding;

        /// <summary>
        /// Formatting captured from the cell at construction. The Reset helpers write these back,
        /// so a reset restores the look the cell had when the tag was created, not any later edit.
        /// </summary>
        private ThemableColor DefaultStrokeColor { get; }
        private IFill DefaultFillColor { get; }

        protected ExcelTmTag(CellSelection cell, ExcelScene scene, ExcelBindingType bindingType = ExcelBindingType.Value)
        {
            Cell = cell;
            Scene = scene;
            BindingType = bindingType;
            DefaultStrokeColor = cell.GetForeColor().Value;
            DefaultFillColor = cell.GetFill().Value;
        }

        protected void ResetCellStrokeColor()
        {
            Cell.SetForeColor(DefaultStrokeColor);
        }

        protected void SetCellStrokeColor(Color color)
        {
            Cell.SetForeColor(new ThemableColor(color));
        }

        protected void ResetCellFillColor()
        {
            Cell.SetFill(DefaultFillColor);
        }

        /// <summary>
        /// Fills the whole cell with a solid pattern of the given colour.
        /// </summary>
        protected void SetCellFillColor(Color color)
        {
            Cell.SetFill(new PatternFill(PatternType.Solid, color, Colors.Transparent));
        }

        /// <summary>
        /// Shared handler for the signal's PropertyChanged: any property change, whatever its name,
        /// marks the tag dirty and asks the scene to react.
        /// </summary>
        protected void OnTmChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            WasTmChanged = true;
            Scene.NotifyTmChanged();
        }

        public void ResetTmChanged()
        {
            WasTmChanged = false;
        }

        /// <summary>
        /// Subclasses attach and detach OnTmChanged on their signal. Since the same instance method
        /// is used both times, an Unsubscribe removes what a matching Subscribe added. Calling
        /// Subscribe twice would deliver each change twice.
        /// </summary>
        public abstract void SubscribeToTmChangedEvent();
        public abstract void UnsubscribeFromTmChangedEvent();
        public abstract void InvalidateCellValue();
        public abstract void InvalidateCellColors();
    }

    /// <summary>
    /// Tag for a two-state signal. Its Unit binding has no case in InvalidateCellValue, so such a
    /// cell keeps whatever value it already had.
    /// </summary>
    public class ExcelTmStatus : ExcelTmTag
    {
        public TmStatus TmStatus { get; }

        public ExcelTmStatus(TmStatus tmStatus,
                             ExcelScene scene,
                             CellSelection cell,
                             ExcelBindingType bindingType = ExcelBindingType.Value)
            : base(cell, scene, bindingType)
        {
            TmStatus = tmStatus;
        }

        public override void SubscribeToTmChangedEvent()
        {
            TmStatus.PropertyChanged += OnTmChanged;
        }

        public override void UnsubscribeFromTmChangedEvent()
        {
            TmStatus.PropertyChanged -= OnTmChanged;
        }

        public override void InvalidateCellValue()
        {
            switch (BindingType)
            {
                case ExcelBindingType.Value: Cell.SetValue(TmStatus.ValueToDisplay); break;
                case ExcelBindingType.Name: Cell.SetValue(TmStatus.Name); break;
            }
        }

        public override void InvalidateCellColors()
        {
            // Colour choice follows a fixed precedence: unreliable, invalid or break wins over the
            // on state, and anything else counts as off. Every state maps to a configured colour,
            // so this path never restores the original colour. A highlight type other than
            // Foreground or Background leaves the cell untouched.
            switch (Scene.ExcelSettings.UseExcelStatusColors)
            {
                case SettingsExcelColorHighlightType.Foreground:
                    if (TmStatus.IsUnreliable || TmStatus.IsInvalid || TmStatus.IsBreak)
                    {
                        SetCellStrokeColor(Scene.ExcelSettings.ColorExcelStatusUnreliable);
                    }
                    else if (TmStatus.IsOn)
                    {
                        SetCellStrokeColor(Scene.ExcelSettings.ColorExcelStatusOn);
                    }
                    else
                    {
                        SetCellStrokeColor(Scene.ExcelSettings.ColorExcelStatusOff);
                    }
                    break;

                case SettingsExcelColorHighlightType.Background:
                    if (TmStatus.IsUnreliable || TmStatus.IsInvalid || TmStatus.IsBreak)
                    {
                        SetCellFillColor(Scene.ExcelSettings.ColorExcelStatusUnreliable);
                    }
                    else if (TmStatus.IsOn)
                    {
                        SetCellFillColor(Scene.ExcelSettings.ColorExcelStatusOn);
                    }
                    else
                    {
                        SetCellFillColor(Scene.ExcelSettings.ColorExcelStatusOff);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Tag for a measured value, supporting Value, Name and Unit bindings.
    /// </summary>
    public class ExcelTmAnalog : ExcelTmTag
    {
        public TmAnalog TmAnalog { get; }

        public ExcelTmAnalog(TmAnalog tmAnalog,
                             ExcelScene scene,
                             CellSelection cell,
                             ExcelBindingType bindingType = ExcelBindingType.Value)
            : base(cell, scene, bindingType)
        {
            TmAnalog = tmAnalog;
        }

        public override void SubscribeToTmChangedEvent()
        {
            TmAnalog.PropertyChanged += OnTmChanged;
        }

        public override void UnsubscribeFromTmChangedEvent()
        {
            TmAnalog.PropertyChanged -= OnTmChanged;
        }

        public override void InvalidateCellValue()
        {
            switch (BindingType)
            {
                case ExcelBindingType.Value:
                    // Outside edit mode, a signal that has not been initialised shows a
                    // spreadsheet number error instead of a number. In edit mode the raw value is
                    // shown even before initialisation.
                    if (!Scene.IsEditMode && !TmAnalog.IsInit)
                    {
                        Cell.SetValue(ErrorCellValue.NumberErrorCellValue);
                    }
                    else
                    {
                        // Rounds to the signal's own precision, so 12.3456 with Precision 2 is
                        // stored as 12.35.
                        Cell.SetValue(Math.Round(TmAnalog.Value, TmAnalog.Precision));
                    }
                    break;

                case ExcelBindingType.Name: Cell.SetValue(TmAnalog.Name); break;
                case ExcelBindingType.Unit: Cell.SetValue(TmAnalog.Unit); break;
            }
        }

        public override void InvalidateCellColors()
        {
            // Precedence is unreliable or invalid first, then alarm level 4, then level 3. With
            // none of these, the cell goes back to the colour captured at construction, so
            // clearing an alarm restores the original look. Highlight types other than Foreground
            // and Background change nothing.
            switch (Scene.ExcelSettings.UseExcelAnalogColors)
            {
                case SettingsExcelColorHighlightType.Foreground:
                    if (TmAnalog.IsUnreliable || TmAnalog.IsInvalid)
                    {
                        SetCellStrokeColor(Scene.ExcelSettings.ColorExcelAnalogUnreliable);
                    }
                    else if (TmAnalog.IsAlarmLevel4)
                    {
                        SetCellStrokeColor(Scene.ExcelSettings.ColorExcelAnalogAlarmAlert);
                    }
                    else if (TmAnalog.IsAlarmLevel3)
                    {
                        SetCellStrokeColor(Scene.ExcelSettings.ColorExcelAnalogAlarmWarning);
                    }
                    else
                    {
                        ResetCellStrokeColor();
                    }
                    break;

                case SettingsExcelColorHighlightType.Background:
                    if (TmAnalog.IsUnreliable || TmAnalog.IsInvalid)
                    {
                        SetCellFillColor(Scene.ExcelSettings.ColorExcelAnalogUnreliable);
                    }
                    else if (TmAnalog.IsAlarmLevel4)
                    {
                        SetCellFillColor(Scene.ExcelSettings.ColorExcelAnalogAlarmAlert);
                    }
                    else if (TmAnalog.IsAlarmLevel3)
                    {
                        SetCellFillColor(Scene.ExcelSettings.ColorExcelAnalogAlarmWarning);
                    }
                    else
                    {
                        ResetCellFillColor();
                    }
                    break;
            }
        }
    }
}
