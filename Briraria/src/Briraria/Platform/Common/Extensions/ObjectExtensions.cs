/*
 * Reads the member name from a lambda such as x => x.Name; a body that is not a member access
 * gives null.
 */
using System;
using System.Linq.Expressions;

namespace Briraria.Platform.Common.Extensions
{
    public static class ObjectExtensions
    {
        public static string GetPropertyName<T, TProperty>(this T instance, Expression<Func<T, TProperty>> expression)
        {
            return (expression.Body as MemberExpression)?.Member.Name;
        }
    }
}
