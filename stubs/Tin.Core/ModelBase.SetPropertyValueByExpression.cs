// Stand-in for Tin.Core's ModelBase: the SetPropertyValue form with the property named by an
// expression (() => Name).
using System;
using System.Linq.Expressions;
using Caliburn.Micro;

namespace Tin.Core
{
    public partial class ModelBase
    {
        protected bool SetPropertyValue<TValue>(ref TValue field, TValue value, Expression<Func<TValue>> property) =>
            SetPropertyValue(ref field, value, property.GetMemberInfo().Name);
    }
}
