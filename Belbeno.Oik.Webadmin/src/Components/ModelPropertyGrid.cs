/*
 * Turns the public properties of a model object into rows for a DynamicPropertyGrid, and when the
 * grid reports edits it builds a new model of the same type and hands it back through
 * ModelChanged. OnParametersSet reads each property by reflection, skips ignored ones, derives its
 * options and picks a row type from the value's runtime type. The options cover display name,
 * order, group, enabled state from role checks and DisableIf, and numeric limits from Range. On an
 * edit, the copy first gets the current model's non-public instance fields, then each row's value
 * is written to the property with the same name.
 */
#nullable enable

using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Belbeno.Oik.Webadmin.Models.PropertyGrid;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;
using Belbeno.Oik.Webadmin.Utils;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public class ModelPropertyGrid : ComponentBase
{
  /// <summary>
  /// Grouping is shown only when some property carried a group attribute and HideGrouping is false.
  /// The numbers 0 to 4 are fixed render-tree sequence positions.
  /// </summary>
  protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
  {
    __builder.OpenComponent<DynamicPropertyGrid>(0);
    __builder.AddComponentParameter(1, "Properties", _props);
    __builder.AddComponentParameter(2, "PropertiesChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.IEnumerable<Belbeno.Oik.Webadmin.Models.PropertyGrid.IPropertyGridProperty>>(this, OnOnPropertiesChanged));
    __builder.AddComponentParameter(3, "UserGroups", _modelHasGroups && !HideGrouping);
    __builder.AddComponentParameter(4, "AdditionalAttributes", (System.Collections.Generic.Dictionary<string, object>?)AdditionalAttributes);
    __builder.CloseComponent();
  }
  /// <summary>
  /// Its AuthenticationState gates the rebuild in OnParametersSet and every role check in
  /// MemberIsAuthorized.
  /// </summary>
  [CascadingParameter(Name = "AuthService")]
  public OikAuthenticationService AuthService { get; set; } = null!;

  [Parameter]
  [EditorRequired]
  public IPropertyGridModel? Model { get; set; }

  [Parameter]
  public EventCallback<IPropertyGridModel> ModelChanged { get; set; }

  [Parameter(CaptureUnmatchedValues = true)]
  public Dictionary<string, object>? AdditionalAttributes { get; set; }

  [Parameter]
  public bool HideGrouping { get; set; } = false;

  protected override void OnParametersSet()
  {
    // Rows are rebuilt only for a new model instance, compared by reference, so changing
    // properties on the same instance leaves the rows stale. While the authentication state is
    // null, _lastModel stays unset, so the next parameter set tries again.
    if (Model == null || Model == _lastModel || AuthService.AuthenticationState == null)
      return;

    var modelType = Model.GetType();
    var newProps = new List<IPropertyGridProperty>();
    var props = modelType.GetProperties();
    // Computed once per rebuild. A row is enabled only if both the model type and the property
    // pass their role checks.
    var modelAuthorized = ModelIsAuthorized(modelType);
    foreach (var property in props)
    {
      if (IsPropertyIgnored(property, modelType))
        continue;

      // Only string rows look at this: with it they become multiline editors.
      var multi = property.GetCustomAttribute<MultistringAttribute>();

      var options = GetPropertyOptions(property, modelType, modelAuthorized);

      // Each property is read twice, here and in GetPropertyOptions; both switches must accept the
      // same value types or this one throws. A null value other than a string matches no case and
      // throws.
      IPropertyGridProperty? newProp = GetShownValue(property) switch
      {
        ISelectorProperty oVal => CreateSelectorProperty(oVal, options),
        Enum value => CreateEnumProperty(value, options),
        int value when options is PropertyGridNumericPropertyOptions<int> opt => CreateNumericProperty(value, opt),
        float value when options is PropertyGridNumericPropertyOptions<float> opt => CreateNumericProperty(value, opt),
        byte value when options is PropertyGridNumericPropertyOptions<byte> opt => CreateNumericProperty(value, opt),
        short value when options is PropertyGridNumericPropertyOptions<short> opt => CreateNumericProperty(value, opt),
        long value when options is PropertyGridNumericPropertyOptions<long> opt => CreateNumericProperty(value, opt),
        uint value when options is PropertyGridNumericPropertyOptions<uint> opt => CreateNumericProperty(value, opt),
        DateTime value => new PropertyGridPropertyDateTime(value, options),
        Color value => CreateValueTypeProperty(value, options),
        bool value => CreateValueTypeProperty(value, options),
        string value when multi is not null && options is PropertyGridStringPropertyOptions opt => new PropertyGridPropertyMultiline(value, opt),
        string value when options is PropertyGridStringPropertyOptions opt => new PropertyGridPropertyString(value, opt),
        _ => throw new ArgumentOutOfRangeException()
      };

      // A factory returns null when the generic instance it creates is not of the expected type;
      // such a property gets no row.
      if (newProp != null)
        newProps.Add(newProp);
    }

    _props = newProps;

    _lastModel = Model;
  }


  private bool ModelIsAuthorized(Type modelType) => MemberIsAuthorized(modelType);

  private bool PropertyIsAuthorized(PropertyInfo property) => MemberIsAuthorized(property);

  /// <summary>
  /// Every Authorize attribute that has Roles must be satisfied. For example, with Roles = "Admin,
  /// Editor" and a user in Editor, the trimmed "Editor" matches and the attribute passes. With no
  /// authentication state the member counts as unauthorized, so its rows are disabled.
  /// </summary>
  private bool MemberIsAuthorized(MemberInfo member)
  {
    if (AuthService.AuthenticationState == null)
      return false;

    var authorizeAttributes = member.GetCustomAttributes<AuthorizeAttribute>().ToList();
    if (authorizeAttributes.Any())
    {
      // Only attributes with Roles are checked; each comma-separated role in Roles is tried and one
      // match satisfies that attribute. An attribute with no Roles allows access.
      return authorizeAttributes.Where(x => !string.IsNullOrEmpty(x.Roles)).All(_ =>
        _.Roles!.Split(',').Any(r => AuthService.AuthenticationState.User.IsInRole(r.Trim())));
    }

    return true;
  }

  /// <summary>
  /// DependentUpon names a property on the model, public or not, that must hold a bool. The row is
  /// disabled when that bool equals Condition. For example, with Condition = true and a dependent
  /// value of false, the row stays enabled. A missing or non-bool dependent never disables.
  /// </summary>
  private bool PropertyDisabled(PropertyInfo property, Type modelType)
  {
    var attr = property.GetCustomAttribute<DisableIfAttribute>();
    if (attr == null)
      return false;

    var dependent = modelType.GetProperty(attr.DependentUpon, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    if (dependent?.GetValue(Model) is not bool val)
      return false;

    return attr.Condition == val;
  }

  /// <summary>
  /// Ignore always hides the property. IgnoreIf uses the same dependent-bool match as DisableIf,
  /// read from the current Model, so a change to the dependent takes effect only when a new model
  /// instance arrives.
  /// </summary>
  private bool IsPropertyIgnored(PropertyInfo property, Type modelType)
  {
    var ignoreAttr = property.GetCustomAttribute<IgnoreAttribute>();
    if (ignoreAttr != null)
      return true;

    var attr = property.GetCustomAttribute<IgnoreIfAttribute>();
    if (attr == null)
      return false;

    var dependent = modelType.GetProperty(attr.DependentUpon, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    if (dependent?.GetValue(Model) is not bool val)
      return false;

    return attr.Condition == val;
  }

  /// <summary>
  /// The label is LocalizedName's Name when it is non-null, otherwise the property name. The order
  /// is Display's Order, or 0 when there is no Display attribute or its Order is unset.
  /// </summary>
  private (string propName, int propOrder) GetPropertyNameAndOrder(PropertyInfo property)
  {
    var propName = property.Name;
    var displayAttribute = property.GetCustomAttribute<DisplayAttribute>();
    var propNameAttr = property.GetCustomAttribute<LocalizedNameAttribute>();
    if (propNameAttr?.Name is not null)
      propName = propNameAttr.Name;

    if (displayAttribute != null)
      return (propName, displayAttribute.GetOrder() ?? 0);

    return (propName, 0);
  }

  /// <summary>
  /// Besides returning the name, this sets _modelHasGroups, which BuildRenderTree reads.
  /// </summary>
  private string GetPropertyGroupName(PropertyInfo property)
  {
    var groupAttr = property.GetCustomAttribute<LocalizedGroupAttribute>();
    if (groupAttr == null)
      return string.Empty;

    _modelHasGroups = true;
    return groupAttr.Name ?? string.Empty;
  }

  /// <summary>
  /// The row's generic argument is the runtime type of GenericValue, so GenericValue must not be
  /// null or GetType throws.
  /// </summary>
  private static IPropertyGridProperty? CreateSelectorProperty(ISelectorProperty oVal, PropertyGridPropertyOptions options)
  {
    if (Belbeno.Oik.Webadmin.Utils.ReflectionUtil.CreateGeneric(typeof(PropertyGridPropertyWithSelector<>),
      oVal.GenericValue.GetType()) is IPropertyGridPropertyWithSelector obj)
    {
      obj.Initialize(oVal, options);
      return obj;
    }

    return null;
  }

  /// <summary>
  /// T is inferred from the caller's static type; from the Enum branch of the switch it is
  /// System.Enum itself, not the concrete enum type.
  /// </summary>
  private static IPropertyGridProperty? CreateEnumProperty<T>(T value, PropertyGridPropertyOptions options)
    where T : Enum
  {
    if (ReflectionUtil.CreateGeneric(typeof(PropertyGridEnumProperty<>), typeof(T)) is not PropertyGridEnumProperty<T>
      obj)
      return null;

    obj.Initialize(value, options);
    return obj;
  }

  private static IPropertyGridProperty? CreateValueTypeProperty<T>(T value, PropertyGridPropertyOptions options)
  {
    if (ReflectionUtil.CreateGeneric(typeof(PropertyGridPropertyValueType<>), typeof(T)) is not
        PropertyGridPropertyValueType<T> obj)
      return null;

    obj.Initialize(value!, options);
    return obj;
  }

  /// <summary>
  /// The numeric branches call this only when the options were built for the same T as the value,
  /// such as int with PropertyGridNumericPropertyOptions&lt;int&gt;.
  /// </summary>
  private static IPropertyGridProperty? CreateNumericProperty<T>(T value, PropertyGridNumericPropertyOptions<T> options)
    where T : struct
  {
    if (ReflectionUtil.CreateGeneric(typeof(PropertyGridPropertyNumeric<>), typeof(T)) is not
        PropertyGridPropertyNumeric<T> obj)
      return null;

    obj.Initialize(value, options);
    return obj;
  }


  /// <summary>
  /// The value a row shows, as both switches read it: a null string is shown as empty.
  /// </summary>
  private object? GetShownValue(PropertyInfo property) =>
    property.GetValue(Model) ?? (property.PropertyType == typeof(string) ? string.Empty : null);

  /// <summary>
  /// Name keeps the real property name, which OnOnPropertiesChanged uses to map edits back, while
  /// DisplayName holds the label. Without Range, numeric limits are the full range of the type, for
  /// example 0 to 255 for byte. The int case unboxes Range's bounds directly, so it needs a Range
  /// built from int arguments; the other numeric cases go through Convert, so [Range(1, 10)] on a
  /// long gives 1 to 10.
  /// </summary>
  private PropertyGridPropertyOptions GetPropertyOptions(PropertyInfo property, Type modelType, bool modelAuthorized)
  {
    var enabled = PropertyIsAuthorized(property) && modelAuthorized && !PropertyDisabled(property, modelType);
    var (propName, order) = GetPropertyNameAndOrder(property);
    var groupName = GetPropertyGroupName(property);
    var isPassword = property.GetCustomAttribute<PasswordAttribute>() is not null;
    var hasMenu = property.GetCustomAttribute<HasMenuAttribute>() is not null;
    var range = property.GetCustomAttribute<RangeAttribute>();
    return GetShownValue(property) switch
    {
      string => new PropertyGridStringPropertyOptions()
      {
        Name = property.Name,
        DisplayName = propName,
        Enabled = enabled,
        GroupName = groupName,
        Order = order,
        IsPassword = isPassword,
        HasMenu = hasMenu
      },
      int => new PropertyGridNumericPropertyOptions<int>()
      {
        Name = property.Name,
        DisplayName = propName,
        Enabled = enabled,
        GroupName = groupName,
        Order = order,
        HasMenu = hasMenu,
        MinimumValue = range == null ? int.MinValue : (int)range.Minimum,
        MaximumValue = range == null ? int.MaxValue : (int)range.Maximum
      },
      float => new PropertyGridNumericPropertyOptions<float>()
      {
        Name = property.Name,
        DisplayName = propName,
        Enabled = enabled,
        GroupName = groupName,
        Order = order,
        HasMenu = hasMenu,
        MinimumValue = range == null ? float.MinValue : Convert.ToSingle(range.Minimum),
        MaximumValue = range == null ? float.MaxValue : Convert.ToSingle(range.Maximum)
      },
      byte => new PropertyGridNumericPropertyOptions<byte>()
      {
        Name = property.Name,
        DisplayName = propName,
        Enabled = enabled,
        GroupName = groupName,
        Order = order,
        HasMenu = hasMenu,
        MinimumValue = range == null ? (byte)0 : Convert.ToByte(range.Minimum),
        MaximumValue = range == null ? (byte)255 : Convert.ToByte(range.Maximum)
      },
      short => new PropertyGridNumericPropertyOptions<short>()
      {
        Name = property.Name,
        DisplayName = propName,
        Enabled = enabled,
        GroupName = groupName,
        Order = order,
        HasMenu = hasMenu,
        MinimumValue = range == null ? short.MinValue : Convert.ToInt16(range.Minimum),
        MaximumValue = range == null ? short.MaxValue : Convert.ToInt16(range.Maximum)
      },
      long => new PropertyGridNumericPropertyOptions<long>()
      {
        Name = property.Name,
        DisplayName = propName,
        Enabled = enabled,
        GroupName = groupName,
        Order = order,
        HasMenu = hasMenu,
        MinimumValue = range == null ? long.MinValue : Convert.ToInt64(range.Minimum),
        MaximumValue = range == null ? long.MaxValue : Convert.ToInt64(range.Maximum)
      },
      uint => new PropertyGridNumericPropertyOptions<uint>()
      {
        Name = property.Name,
        DisplayName = propName,
        Enabled = enabled,
        GroupName = groupName,
        Order = order,
        HasMenu = hasMenu,
        MinimumValue = range == null ? uint.MinValue : Convert.ToUInt32(range.Minimum),
        MaximumValue = range == null ? uint.MaxValue : Convert.ToUInt32(range.Maximum)
      },
      DateTime or Color or bool or Enum or ISelectorProperty => new PropertyGridPropertyOptions
      {
        Name = property.Name,
        DisplayName = propName,
        Enabled = enabled,
        GroupName = groupName,
        Order = order,
        HasMenu = hasMenu
      },
      _ => throw new ArgumentOutOfRangeException()
    };

  }

  /// <summary>
  /// Each row is matched to a model property by exact, case-sensitive name, and rows with no match
  /// are skipped. Other properties receive the row value as is, so it must fit the property type
  /// and the property needs a setter. Selector properties keep the object the new model already
  /// holds and get its Value and Options set.
  /// </summary>
  private async Task OnOnPropertiesChanged(System.Collections.Generic.IEnumerable<IPropertyGridProperty> propsList)
  {
    if (Model == null)
      return;

    var modelType = Model.GetType();
    var newModel = CreateNewModel();
    if (newModel == null)
      return;

    var props = modelType.GetProperties().ToList();
    foreach (var srcProp in propsList)
    {
      var destProp = props.Find(p => p.Name.Equals(srcProp.Name));
      if (destProp == null)
        continue;

      var destType = destProp.PropertyType;
      if (destType.GetInterface("ISelectorProperty") == null)
      {
        destProp.SetValue(newModel, srcProp.Value);
      }
      else
      {
        var valueProp = destType.GetProperty("Value");
        var propValue = destProp.GetValue(newModel, null);
        valueProp?.SetValue(propValue, srcProp.Value);

        if (srcProp is IPropertyGridPropertyWithSelector selectorProperty)
        {
          var optionsProp = destType.GetProperty("Options");
          optionsProp?.SetValue(propValue, selectorProperty.GenericOptions);
        }
      }

    }
    // The parent gets a new instance. Once it passes that back as Model, the reference check in
    // OnParametersSet lets the rows rebuild.
    await ModelChanged.InvokeAsync(newModel);
  }
  /// <summary>
  /// GetFields with these flags returns the non-public instance fields of the runtime type,
  /// including auto-property backing fields. Private fields declared on base classes are not
  /// included, so those keep whatever the new instance was created with.
  /// </summary>
  private IPropertyGridModel? CreateNewModel()
  {
    if (Model == null)
      return null;
    var modelType = Model.GetType();
    var newModelObj = ReflectionUtil.CreateObjectInstance(modelType);
    if (newModelObj is not IPropertyGridModel newModel)
      return null;

    var fields = modelType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).ToList();
    foreach (var field in fields)
    {
      field.SetValue(newModel, field.GetValue(Model));
    }

    return newModel;
  }

  /// <summary>
  /// Stays empty until the first build that passes the checks in OnParametersSet.
  /// </summary>
  private IEnumerable<IPropertyGridProperty> _props = Enumerable.Empty<IPropertyGridProperty>();
  /// <summary>
  /// Holds the instance the rows were last built from, for the reference comparison in
  /// OnParametersSet.
  /// </summary>
  private IPropertyGridModel? _lastModel;
  private bool _modelHasGroups;
}
