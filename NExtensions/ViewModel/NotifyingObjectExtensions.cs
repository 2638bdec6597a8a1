/*
 * Passes the member name picked out by a lambda to the object's string-based RaisePropertyChanged.
 * The name comes from GetPropertyName, which throws for non-member expressions.
 */
using System;
using System.Linq.Expressions;

namespace NExtensions.ViewModel
{
	public static class NotifyingObjectExtensions
	{
		public static void RaisePropertyChanged<T, TProperty>(this T observableBase, Expression<Func<T, TProperty>> expression) where T : NotifyingObject
		{
			observableBase.RaisePropertyChanged(observableBase.GetPropertyName(expression));
		}
	}
}
