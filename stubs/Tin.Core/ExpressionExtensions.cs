// Stand-in for Tin.Core's expression helpers (Tin.Core.Services): the name of the property an
// expression like () => Keys.Main points at.
using System;
using System.Linq.Expressions;
using Caliburn.Micro;

namespace Tin.Core.Services
{
    public static class ExpressionExtensions
    {
        public static string GetPropertyName<TProperty>(this Expression<Func<TProperty>> expression) =>
            expression.GetMemberInfo().Name;
    }
}
