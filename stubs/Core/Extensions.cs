// Stand-in for the maker's framework: its extension methods.
using System;
using System.Linq.Expressions;

namespace Zentevik.GALNENIA.SpeechExec.Core.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Returns the name of the member that the expression reads.
        /// </summary>
        public static string GetPropertyName<T, TProperty>(this T instance, Expression<Func<T, TProperty>> expression)
        {
            return ((MemberExpression)expression.Body).Member.Name;
        }
    }
}
