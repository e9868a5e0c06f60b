/*
 * Property grid entry whose value is chosen from a list and rendered as a Telerik drop-down of
 * SelectorItem pairs. Initialize stores the value, builds Options and then fills
 * ComponentParameters with the options as Data, the current Value, Enabled and an internal change
 * handler. For an enum value, the options are all members of that enum, with display texts looked
 * up through GetDisplayName. Otherwise the caller's options are used when they are SelectorItems
 * of the same T. A change from the drop-down updates the stored value and the Value parameter,
 * then fires the owner's callback without passing the new value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Belbeno.Oik.Webadmin.Components;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Models
{
    public class PropertyGridPropertyWithSelector<T> : PropertyGridProperty<T>, IPropertyGridPropertyWithSelector
        where T : IConvertible
    {
        public PropertyGridPropertyWithSelector() : base()
        {

        }

        public Type ComponentType => typeof(TelerikDropDownList<SelectorItem<T>, T>);

        public IEnumerable<SelectorItem<T>> Options { get; private set; } = Enumerable.Empty<SelectorItem<T>>();

        public Dictionary<string, object> ComponentParameters { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Call only once, because PrepareParameters uses Dictionary.Add and a second call throws
        /// on the duplicate keys. The cast to T throws if value is not a T.
        /// </summary>
        public void Initialize(object value, string name, string modelName, string groupName, int order, IEnumerable? options = null)
        {
            base.Initialize((T)value, name, modelName, groupName, order);
            switch (value)
            {
                case Enum en:
                    {
                        var tmp = new List<SelectorItem<T>>();

                        // Display keys join the enum type name and the member name: member Red of
                        // enum Palette gives the key Palette_Red, which is looked up together with
                        // modelName.
                        var typeName = value.GetType().Name;
                        foreach (var item in Enum.GetValues(value.GetType()))
                        {
                            if (item is Enum enumItem)
                            {
                                tmp.Add(new SelectorItem<T>()
                                {
                                    Text = GetDisplayName($"{typeName}_{enumItem}", modelName),
                                    Value = (T)item
                                });
                            }
                        }
                        Options = tmp;
                        break;
                    }
                default:
                    {
                        // Options that are null or have a different element type leave an empty
                        // list, so the drop-down shows no items.
                        if (options is IEnumerable<SelectorItem<T>> sItems)
                        {
                            Options = sItems;
                        }
                        else
                        {
                            Options = new List<SelectorItem<T>>();
                        }
                        break;
                    }
            }
            PrepareParameters();
        }

        public EventCallback<T> ValueChanged { get; set; }

        public void SetCallback(Action onValueChange)
        {
            ValueChanged = EventCallback.Factory.Create<T>(this, onValueChange);
        }

        public void SetCallback(Func<Task>? onValueChange)
        {
            ValueChanged = EventCallback.Factory.Create<T>(this, onValueChange);
        }

        // ---------------------------------------------------------------------------------------------------------

        private async Task OnValueChange(T newValue)
        {
            InnerValue = newValue;
            if (ComponentParameters.ContainsKey("Value"))
            {
                ComponentParameters["Value"] = newValue;
            }
            await ValueChanged.InvokeAsync();
        }

        private void PrepareParameters()
        {
            // Data is the same Options sequence that was built above, so the drop-down lists
            // exactly these items.
            ComponentParameters.Add("Data", Options);
            ComponentParameters.Add("Value", InnerValue);
            ComponentParameters.Add("Enabled", Enabled);
            ComponentParameters.Add("ValueChanged", EventCallback.Factory.Create<T>(this, OnValueChange));
        }
    }
}
