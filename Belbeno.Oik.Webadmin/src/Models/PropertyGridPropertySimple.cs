/*
 * Property grid entry for a simple convertible value. It picks a Telerik editor from the runtime
 * value and prepares the parameters used to render that editor. Initialize stores the value
 * through the base class and then fills ComponentParameters with Value, Enabled and an internal
 * change handler. When the editor reports a change, OnValueChange updates the stored value and the
 * Value parameter. It then forwards the new value to the callback the owner set through
 * SetCallback.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Belbeno.Oik.Webadmin.Components;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Models
{
    public class PropertyGridPropertySimple<T> : PropertyGridProperty<T>, IPropertyGridPropertySimple
        where T : IConvertible
    {
        public PropertyGridPropertySimple() : base()
        {

        }

        public Type ComponentType
        {
            // The choice uses the runtime type of the stored value, not T. A null value or any
            // unlisted type falls through to SecondaryText.
            get => InnerValue switch
            {
                string => typeof(TelerikTextBox),
                DateTime => typeof(TelerikDateTimePicker<T>),
                bool => typeof(TelerikCheckBox<T>),
                byte or short or int or long or sbyte or ushort or uint or ulong or BigInteger or decimal or double or float => typeof(TelerikNumericTextBox<T>),
                _ => typeof(SecondaryText),
            };
        }

        public EventCallback<T> ValueChanged { get; set; }

        /// <summary>
        /// Hides the base Initialize so that the editor parameters are built right after the value
        /// is set. Call it only once, because a second call would Add the same dictionary keys
        /// again and throw. The cast to T throws if value is not a T.
        /// </summary>
        public new void Initialize(object value, string name, string modelName, string groupName, int order)
        {
            base.Initialize((T)value, name, modelName, groupName, order);
            PrepareParameters();
        }

        public Dictionary<string, object> ComponentParameters { get; } = new Dictionary<string, object>();

        public void SetCallback(Action onValueChange)
        {
            ValueChanged = EventCallback.Factory.Create<T>(this, onValueChange);
        }

        public void SetCallback(Func<Task>? onValueChange)
        {
            ValueChanged = EventCallback.Factory.Create<T>(this, onValueChange);
        }

        // ---------------------------------------------------------------------------------------------------------

        private void PrepareParameters()
        {
            // Only strings and value types get editor parameters. For any other value, including a
            // null string, the dictionary stays empty.
            switch (InnerValue)
            {
                case string:
                case ValueType:
                    ComponentParameters.Add("Value", InnerValue);
                    ComponentParameters.Add("Enabled", Enabled);
                    ComponentParameters.Add("ValueChanged", EventCallback.Factory.Create<T>(this, OnValueChange));
                    break;
                default:
                    break;
            }
        }

        private async Task OnValueChange(T newValue)
        {
            InnerValue = newValue;
            // Keeps the rendered Value parameter in step with the stored value, so the next render
            // shows the edit.
            if (ComponentParameters.ContainsKey("Value"))
            {
                ComponentParameters["Value"] = newValue;
            }
            await ValueChanged.InvokeAsync(newValue);
        }
    }
}
