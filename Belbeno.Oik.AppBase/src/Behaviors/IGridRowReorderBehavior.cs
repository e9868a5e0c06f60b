/*
 * Exposes a row-reorder behavior's target grid and its drag-details type.
 */
using System;
using Telerik.Windows.Controls;

namespace AppBaseNs.Behaviors;

internal interface IGridRowReorderBehavior
{
    public RadGridView TargetObject { get; }

    public Type DragDetailsType { get; }
}
