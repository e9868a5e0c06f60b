/*
 * Holds sample order data for a property grid and picks a custom field template for it. MySettings
 * nests an Employee, which nests a Department, so the grid has nested objects to show.
 * PropertyGridFieldTemplateSelector returns ShipAddressDataTemplate for the ShipAddress field and
 * null for every other item.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Caliburn.Micro;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;
using System.Windows;

#pragma warning disable IDE1006 // Naming Styles

namespace AppNs.Ui.Aaa
{
    public class MySettings
    {

        public string ShipAddress { get; set; }
        public string ShipName { get; set; }
        public string ShipPostalCode { get; set; }
        public string ShipCountry { get; set; }
        public DateTime OrderDate { get; set; }
        public DateTime ShippedDate { get; set; }
        public Employee Employee { get; set; }

        public void DoTest2(ActionExecutionContext xx)
        {
            var v = xx.View as FrameworkElement;
            if (v == null) return;
            var dc = v.DataContext;
        }

        public void DoTest3(object fieldElement, object dataContext, object ea, object view)
        {
            var fe = fieldElement as PropertyGridField;
            if (fe == null) return;
            var pd = (fe.DataContext as PropertyDefinition);
            if (pd == null) return;
            var b = pd.IsCurrent;
            var dn = pd.DisplayName;
            var bind = pd.Binding;
            var prop = pd.SourceProperty;
        }
    }

    public class Employee
    {

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Title { get; set; }

        public string HomePhone { get; set; }

        public Department Department { get; set; }
    }

    public class Department
    {
        public int ID { get; set; }

        public string Country { get; set; }
    }

#pragma warning restore IDE1006 // Naming Styles

    public class PropertyGridFieldTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not a PropertyDefinition get null, which leaves the container's
            // default template choice in place.
            var pd = item as PropertyDefinition;
            if (pd == null) return null;
            // Exact, case-sensitive match on the display name rather than the source property. A
            // field whose display name differs from "ShipAddress" gets no custom template.
            if (pd.DisplayName == "ShipAddress")
            {
                return ShipAddressDataTemplate;
            }
            return null;
        }

        /// <summary>
        /// Must be assigned before templates are selected; while it is unset, the ShipAddress field
        /// also gets null.
        /// </summary>
        public DataTemplate ShipAddressDataTemplate { get; set; }
        public DataTemplate StringDataTemplate { get; set; }
    }


}
