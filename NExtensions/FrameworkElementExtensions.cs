/*
 * Walks the Silverlight visual tree. Ancestors and IsInVisualTree go upward through
 * FrameworkElement parents; Children, Descendants and FirstChildOfType go downward, and the last
 * two also step into a Popup's Child. ExecuteOnLostFocus defers an action until the focused
 * control loses focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace NExtensions
{
	public static class FrameworkElementExtensions
	{
		public static IEnumerable<FrameworkElement> Ancestors(this FrameworkElement element)
		{
			// The walk stops at the first parent that is not a FrameworkElement, and the element
			// itself is never yielded.
			var parent = element;
			while (parent != null)
			{
				parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
				if (parent != null) yield return parent;
			}
		}

		public static bool IsInVisualTree(this FrameworkElement element)
		{
			// If RootVisual is null or not a FrameworkElement, the ancestor is null and the result
			// is always false.
			return IsInVisualTree(element, Application.Current.RootVisual as FrameworkElement);
		}

		public static bool IsInVisualTree(this FrameworkElement element, FrameworkElement ancestor)
		{
			// The element itself counts as a match, so any element is in its own tree.
			for (var parent = element; parent != null; parent = VisualTreeHelper.GetParent(parent) as FrameworkElement)
			{
				if (parent == ancestor) return true;
			}
			return false;
		}

		public static void ExecuteOnLostFocus(this Control fe, Action a)
		{
			// Only the currently focused control is held back. The handler removes itself,
			// re-enables the control and then runs the action, so it fires at most once. Otherwise
			// the action runs at once.
			if (fe == FocusManager.GetFocusedElement())
			{
				RoutedEventHandler rh = null;
				rh = (c, b) =>
				{
					fe.LostFocus -= rh;
					fe.IsEnabled = true;
					a();
				};
				fe.LostFocus += rh;
				fe.IsEnabled = false;
				fe.Focus();
			}
			else
			{
				a();
			}
		}

		public static IEnumerable<DependencyObject> Children(this DependencyObject parent)
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
				yield return VisualTreeHelper.GetChild(parent, i);
			}
		}
		
		/// <summary>
		/// Breadth-first per level: all direct children come before any grandchildren. A Popup
		/// contributes its Child, which the visual tree does not list, unless that child is null.
		/// </summary>
		public static IEnumerable<DependencyObject> Descendants(this DependencyObject parent)
		{
			var children = new List<DependencyObject>();
			var popup = parent as Popup;
			if (popup != null)
			{
				var child = popup.Child;
				if (child != null)
				{
					children.Add(child);
					yield return child;
				}
			}
			else
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
				{
					var child = VisualTreeHelper.GetChild(parent, i);
					children.Add(child);
					yield return child;
				}
			}
			// Each child's subtree is expanded in full before the next child's. For a root with
			// children A and B, where A has A1 (with A11) and B has B1, the order is A, B, A1,
			// A11, B1.
			foreach (var child in children)
			{
				foreach (var d in child.Descendants())
				{
					yield return d;
				}
			}
		}
		
		/// <summary>
		/// Depth-first pre-order: each child is tested inclusively before its siblings, so the
		/// match can differ from the first match of Descendants. Returns null when nothing matches.
		/// </summary>
		public static T FirstChildOfType<T>(this DependencyObject parent, bool inclusive = false) where T : DependencyObject
		{
			var result = default(T);
			if (inclusive)
			{
				result = parent as T;
				if (result != null) return result;
			}
			var popup = parent as Popup;
			if (popup != null)
			{
				var child = popup.Child;
				if (child == null) return default(T);
				return child.FirstChildOfType<T>(inclusive: true);
			}

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				result = VisualTreeHelper.GetChild(parent, i).FirstChildOfType<T>(inclusive: true);
				if (result != null) return result;
			}
			return default(T);
		}

		public static IEnumerable<T> Descendants<T>(this DependencyObject parent)
		{
			// Lazy, and keeps the order of Descendants.
			return parent.Descendants().OfType<T>();
		}
	}
}
