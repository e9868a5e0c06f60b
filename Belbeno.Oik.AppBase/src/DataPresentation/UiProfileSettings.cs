using AppBaseNs.Interfaces;
using System.ComponentModel.DataAnnotations;
using Tin.Core;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// Настройки профиля.
    /// </summary>
    public class UiProfileSettings : ModelBase
    {
        #region private fields

        /// <summary>
        /// These fields back the properties below and are written only through SetPropertyValue.
        /// Assign the properties, not the fields, so that every change goes through the setter.
        /// </summary>
        private string _name;
        private bool _isDefault;
        private AfterLoginPolicy _afterLoginPolicy;

        #endregion

        #region public Properties

        /// <summary>
        /// Имя профиля. Задается администратором.
        /// </summary>
        [Display(Name = "Наименование профиля", Order = 1)]
        [Presentation(IsInitialFocus = true)]
        public string Name { get => _name; set => SetPropertyValue(ref _name, value); }


        /// <summary>
        /// Указывает, является ли профиль профилем по умолчанию.
        /// </summary>
        [Display(Name = "Профиль по умолчанию", Order = 2)]
        public bool IsDefault { get => _isDefault; set => SetPropertyValue(ref _isDefault, value); }
 
        /// <summary>
        /// Указывает, какие формы должны отображаться после входа в систему.
        /// </summary>
        [Display(Name = "При входе в систему", GroupName = "Общее", Order = 3)]
        public AfterLoginPolicy AfterLoginPolicy
        {
            // Until it is set, AfterLoginPolicy holds the enum's zero value.
            get => _afterLoginPolicy;
            // Display Order values 1 to 3 fix the field sequence in generated forms. Only this
            // property names a group.
            set => SetPropertyValue(ref _afterLoginPolicy, value);
        }

        #endregion
    }
}
