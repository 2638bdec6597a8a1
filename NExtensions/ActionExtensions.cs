using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;

namespace NExtensions 
{
	public static class ActionExtensions 
	{
		/// <summary>
		/// Holds each pending timer until its tick so the timer stays referenced while it waits.
		/// </summary>
		static readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();

		public static void CheckUIDispatcher(this Action action)
		{
			// On the UI thread the action runs inline and synchronously; from any other thread it
			// is queued and this call returns before it runs.
			if (Deployment.Current.Dispatcher.CheckAccess())
			{
				action();
				return;
			}

			action.BeginInvokeOnUIDispatcher();
		}
		
		/// <summary>
		/// Starts executing the action on the UI thread, regardless of wether there is already another action being processed or not.
		/// </summary>
		public static void BeginInvokeOnUIDispatcher(this Action action)
		{
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}
		
		/// <summary>
		/// Starts executing the action on the UI thread, regardless of wether there is already another action being processed or not.
		/// </summary>
		public static void BeginInvokeOnUIDispatcher<T>(this Action<T> action, T arg)
		{
			Deployment.Current.Dispatcher.BeginInvoke(action, arg);
		}

		public static void Delay(this Action action, double ms)
		{
			action.Delay(TimeSpan.FromMilliseconds(ms));
		}

		public static void Delay(this Action action, TimeSpan ts)
		{
			var timer = new DispatcherTimer();
			timer.Interval = ts;
			timers.Add(timer);
			// The timer fires once: it stops itself, queues the action on the UI dispatcher and
			// drops its reference from the list.
			timer.Tick += (a, b) =>
			{
				timer.Stop();
				Deployment.Current.Dispatcher.BeginInvoke(action);
				timers.Remove(timer);
			};
			timer.Start();
		}

		public static bool QueueUserWorkItem(this Action action)
		{
			return ThreadPool.QueueUserWorkItem(_ => action());
		}

		public static bool QueueUserWorkItem<T>(this Action<T> action, T arg1)
		{
			return ThreadPool.QueueUserWorkItem(_ => action(arg1));
		}
		
		public static bool QueueUserWorkItem<T, T2>(this Action<T, T2> action, T arg1, T2 arg2)
		{
			return ThreadPool.QueueUserWorkItem(_ => action(arg1, arg2));
		}

		public static void ExecuteOnLostFocus(this Action action)
		{
			// Throws InvalidCastException if the focused element is not a Control.
			var fe = (Control)FocusManager.GetFocusedElement();
			if (fe != null)
			{
				// Declared first so the handler can unsubscribe itself when it runs.
				RoutedEventHandler rh = null;
				rh = (a, b) => 
				{
					fe.LostFocus -= rh; 
					fe.IsEnabled = true;
					action();
				};
				fe.LostFocus += rh;
				// Disabling the focused control should make it give up focus; the handler
				// re-enables it and then runs the action.
				fe.IsEnabled = false;
				fe.Focus();
			}
			else
			{
				action();
			}
		}
	}
}
