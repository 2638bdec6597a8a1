/*
 * Returns the name of the member picked out by a lambda such as x => x.Name. This lets a property
 * be named without a string literal.
 */
using System;
using System.Linq.Expressions;

namespace NExtensions
{
	public static class ObjectExtensions
	{
		public static string GetPropertyName<T, TProperty>(this T owner, Expression<Func<T, TProperty>> expression)
		{
			var memberExpression = expression.Body as MemberExpression;
			if (memberExpression == null)
			{
				// A member converted to TProperty, for example a value type boxed to object,
				// arrives wrapped in a UnaryExpression. It is unwrapped once; anything else
				// throws.
				var unaryExpression = expression.Body as UnaryExpression;
				if (unaryExpression != null)
				{
					memberExpression = unaryExpression.Operand as MemberExpression;
					if (memberExpression == null)
					{
						throw new ArgumentException("The expression does not refer to a member.", "expression");
					}
				}
				else
				{
					throw new ArgumentException("The expression does not refer to a member.", "expression");
				}
			}
			return memberExpression.Member.Name;
		}
	}
}
