using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Publisher.Infrastructure.Observers
{
    /// <summary>
    /// Reads the property name out of a property expression such as () => this.Name.
    /// </summary>
    public static class PropertySupport
    {
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException(nameof(propertyExpression));
            }

            return GetPropertyName(propertyExpression.Body);
        }

        /// <summary>
        /// A value-type property arrives wrapped in a conversion, which is unwrapped first.
        /// </summary>
        internal static string GetPropertyName(Expression body)
        {
            if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
            {
                body = unary.Operand;
            }

            if (!(body is MemberExpression member) || !(member.Member is PropertyInfo))
            {
                throw new ArgumentException("The expression must name a property.", nameof(body));
            }

            return member.Member.Name;
        }
    }
}
