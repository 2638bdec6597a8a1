/*
 * A horizontally scrolling list that creates containers only for the items in or near view. The
 * full list lives in ItemsCollection, and SetItemsPositions copies the current slice into
 * visibleItems, which is the real ItemsSource. Each container is placed by a TranslateTransform at
 * the sum of the widths before its item minus the scrollbar value. Those widths are learned from
 * the containers' SizeChanged events. The scrollbar, mouse wheel and keys all change
 * scrollbar.Value, which re-runs the slicing and placement. New containers fade in one after
 * another through an animation queue, and nothing is placed until the template parts exist and
 * Loaded has fired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NExtensions;

namespace NExtensions.Controls
{
	public class HorizontalListBox : ItemsControl
	{
		/// <summary>
		/// Pixel step used by the mouse wheel and by the Up and Down keys; both move the list
		/// horizontally.
		/// </summary>
		private const Int32 increment = 50;

		/// <summary>
		/// Defaults to true and is read only when ItemsCollection is assigned, where it decides
		/// whether the first containers slide in as well as fade.
		/// </summary>
		public static readonly DependencyProperty AnimateOnLoadProperty = DependencyProperty.Register("AnimateOnLoad", typeof(Boolean), typeof(HorizontalListBox), new PropertyMetadata(true));
		public static readonly DependencyProperty ColumnDefinitionsProperty = DependencyProperty.Register("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(HorizontalListBox), null);
		/// <summary>
		/// Assigning a new collection resets the item and width lists and moves the
		/// CollectionChanged subscription from the old collection to the new one.
		/// </summary>
		public static readonly DependencyProperty ItemsCollectionProperty = DependencyProperty.Register("ItemsCollection", typeof(IEnumerable), typeof(HorizontalListBox), new PropertyMetadata((d, e) => ((HorizontalListBox)d).OnItemsCollectionChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

		/// <summary>
		/// The fade takes 33 ms when containers only fade and 400 ms when they also slide;
		/// consecutive entrance animations start 30 ms apart.
		/// </summary>
		private static readonly Duration opacityAnimationDuration = new Duration(TimeSpan.FromMilliseconds(33));
		private static readonly TimeSpan timeBetweenAnimations = TimeSpan.FromMilliseconds(30);
		private static readonly Duration translationAnimationDuration = new Duration(TimeSpan.FromMilliseconds(400));

		#region Constructors and Destructors

		public HorizontalListBox()
		{
			// The style's template must supply parts named "scrollbar" and "itemsPresenter".
			this.DefaultStyleKey = typeof(HorizontalListBox);
			this.Loaded += this.HorizontalListBox_Loaded;
			this.Unloaded += this.HorizontalListBox_Unloaded;
		}

		#endregion

		#region Public Properties

		public Boolean AnimateOnLoad
		{
			get
			{
				return (Boolean)this.GetValue(AnimateOnLoadProperty);
			}
			set
			{
				this.SetValue(AnimateOnLoadProperty, value);
			}
		}

		public IEnumerable ItemsCollection
		{
			get
			{
				return (IEnumerable)this.GetValue(ItemsCollectionProperty);
			}
			set
			{
				this.SetValue(ItemsCollectionProperty, value);
			}
		}

		#endregion

		#region Methods

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The base control only ever sees the visible slice; callers set ItemsCollection
			// instead of ItemsSource.
			this.ItemsSource = this.visibleItems;

			this.scrollbar = this.GetTemplateChild("scrollbar") as ScrollBar;

			if (this.scrollbar != null)
			{
				// The scrollbar stays hidden until ComputeViewport finds that the content is wider
				// than the presenter.
				this.scrollbar.Visibility = Visibility.Collapsed;
			}

			this.itemsPresenter = this.GetTemplateChild("itemsPresenter") as ItemsPresenter;
			this.itemsPresenter.SizeChanged += this.itemsPresenter_SizeChanged;

			this.ComputeWidth();
			if (this.scrollbar != null)
			{
				this.scrollbar.ValueChanged += this.scrollbar_ValueChanged;
			}

			if (this.ItemsCollection != null)
			{
				this.SetItemsPositions();
			}
		}

		/// <summary>
		/// A released container is queued for reuse and detached from SizeChanged, so it no longer
		/// reports widths for its old item. Dropping the mapping stops SetItemsPositions from
		/// moving it.
		/// </summary>
		protected override void ClearContainerForItemOverride(DependencyObject element, Object item)
		{
			var contentCtrl = element as ContentControl;
			if (contentCtrl != null)
			{
				this.recyclingQueue.Enqueue(contentCtrl);
				this.UnsubscribeItem(contentCtrl);

				if (this.objectToItemsDictionary.ContainsKey(item))
				{
					this.objectToItemsDictionary.Remove(item);
				}
			}

			base.ClearContainerForItemOverride(element, item);
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			// Reuses a released container when one is queued and creates a new one otherwise.
			return this.recyclingQueue.Any() ? this.recyclingQueue.Dequeue() : new ContentControl();
		}

		protected override bool IsItemItsOwnContainerOverride(Object item)
		{
			return item is ContentControl;
		}

		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.PageDown:
					// PageDown and PageUp scroll by one presenter width, and the result is clamped
					// by AssignScrollBarValue.
					this.AssignScrollBarValue(this.itemsPresenter.ActualWidth);
					e.Handled = true;
					break;
				case Key.PageUp:
					this.AssignScrollBarValue(-this.itemsPresenter.ActualWidth);
					e.Handled = true;
					break;
				case Key.Down:
					this.AssignScrollBarValue(increment);
					e.Handled = true;
					break;
				case Key.Up:
					this.AssignScrollBarValue(-increment);
					e.Handled = true;
					break;
			}

			base.OnKeyDown(e);
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);

			if (this.scrollbar == null)
			{
				return;
			}

			// A negative delta scrolls right by 50 and a positive one scrolls left by 50.
			this.AssignScrollBarValue(e.Delta < 0 ? increment : -increment);
		}

		protected override void PrepareContainerForItemOverride(DependencyObject element, Object item)
		{
			base.PrepareContainerForItemOverride(element, item);

			var contentCtrl = element as ContentControl;
			// Only items present in itemsList get a mapping and a position.
			if (contentCtrl != null && this.itemsList.Contains(item))
			{
				this.objectToItemsDictionary.Add(item, contentCtrl);

				var index = this.itemsList.IndexOf(item);
				// For example, with widths [120, 120, 120], index 2 and a scroll value of 100, X
				// becomes 240 − 100 = 140.
				var width = this.itemsWidths.Take(index).Sum();
				var translate = contentCtrl.RenderTransform as TranslateTransform;

				if (translate == null)
				{
					translate = new TranslateTransform();
					contentCtrl.RenderTransform = translate;
				}

				translate.X = width - this.scrollbar.Value;
				// Width tracking is hooked later through the dispatcher, by which point the
				// container may already have a measured ActualWidth.
				this.Dispatcher.BeginInvoke(() => this.SubscribeItem(contentCtrl));

				// Starts invisible and waits in the queue so its fade runs in turn.
				contentCtrl.Opacity = 0;
				this.animationQueue.Enqueue(contentCtrl);
				this.AnimateNext();
			}
		}

		#endregion

		/// <summary>
		/// Starts one queued storyboard and schedules itself again after 30 ms, so five queued
		/// containers begin at 0, 30, 60, 90 and 120 ms. When the queue is empty it clears the
		/// active flag and turns off sliding, so containers created later only fade.
		/// </summary>
		private void ActivateAnimationQueue()
		{
			if (!this.animationQueue.Any())
			{
				this.isAnimatingQueueActive = false;
				this.animateTranslationsOnCreation = false;
				return;
			}
			this.isAnimatingQueueActive = true;

			var sb = this.GenerateItemSB(this.animationQueue.Dequeue());
			// GenerateItemSB always returns a storyboard, so this branch only matters if
			// that method changes.
			if (sb == null)
			{
				this.isAnimatingQueueActive = false;
				this.AnimateNext();
				return;
			}

			this.activeStoryboards.Add(sb);

			sb.Completed += this.sbCompleted;

			sb.Begin();
			ActionExtensions.Delay(this.ActivateAnimationQueue, timeBetweenAnimations);
		}

		private void AnimateNext()
		{
			// Prevents a second timed chain from starting while one is already running.
			if (this.isAnimatingQueueActive || !this.animationQueue.Any())
			{
				return;
			}
			this.ActivateAnimationQueue();
		}

		private void AssignScrollBarValue(Double delta)
		{
			// Clamps the value to the range 0 to Maximum; for example, with Maximum 400 and value
			// 380, adding 50 gives 400.
			this.scrollbar.Value = Math.Max(0, Math.Min(this.scrollbar.Maximum, this.scrollbar.Value + delta));
		}

		/// <summary>
		/// Grows the presenter's height to the tallest measured item. It also records the item's
		/// width and then recomputes the scroll range and the positions.
		/// </summary>
		private void CheckItemWidth(ContentControl contentCtrl)
		{
			if (contentCtrl == null)
			{
				return;
			}

			var dataContext = contentCtrl.DataContext;
			if (dataContext == null || !this.itemsList.Contains(dataContext))
			{
				return;
			}

			if (contentCtrl.ActualHeight > this.itemsPresenter.ActualHeight)
			{
				this.itemsPresenter.Height = contentCtrl.ActualHeight;
			}

			// The first nonzero width measured is used as the estimate for every item, including
			// unmeasured ones. After that, each item stores its own width.
			if (!this.actualItemWidth.HasValue && contentCtrl.ActualWidth != 0)
			{
				this.actualItemWidth = contentCtrl.ActualWidth;
				for (var i = 0; i < this.itemsWidths.Count; i++)
				{
					this.itemsWidths[i] = this.actualItemWidth.Value;
				}
			}
			else
			{
				var index = this.itemsList.IndexOf(dataContext);
				// Returns early when the width is unchanged, which avoids repositioning on every
				// size event.
				if (this.itemsWidths[index] == contentCtrl.ActualWidth)
				{
					return;
				}
				this.itemsWidths[index] = contentCtrl.ActualWidth;
			}

			this.ComputeViewport();
			this.SetItemsPositions();
		}

		private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				// Old items are removed by their index in the previous list, so this has to run
				// before itemsList is rebuilt. IndexOf matches the first equal entry when an item
				// appears more than once.
				foreach (var item in e.OldItems)
				{
					this.itemsWidths.RemoveAt(this.itemsList.IndexOf(item));
				}
			}

			this.itemsList = this.ItemsCollection.Cast<Object>().ToList();

			// A Reset carries no old or new items, so the widths start over for the whole list.
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				this.itemsWidths = this.itemsList.Select(_ => this.actualItemWidth.HasValue ? this.actualItemWidth.Value : 0).ToList();
			}

			if (e.NewItems != null)
			{
				foreach (var item in e.NewItems)
				{
					// New items get a width of 0 at their new index until their containers are
					// measured.
					this.itemsWidths.Insert(this.itemsList.IndexOf(item), 0);
				}
			}

			this.ComputeViewport();
			this.SetItemsPositions();
		}

		private void ComputeViewport()
		{
			if (this.scrollbar == null || !this.canRefreshPositions)
			{
				return;
			}
			// For example, ten items of 120 give 1200, and with a 500-wide presenter Maximum
			// becomes 700, LargeChange 70 and ViewportSize 500.
			var totalWidth = this.itemsWidths.Sum();
			if (totalWidth < this.itemsPresenter.ActualWidth)
			{
				this.scrollbar.Maximum = 0;
				this.scrollbar.ViewportSize = 0;
				this.scrollbar.Visibility = Visibility.Collapsed;
				return;
			}
			this.scrollbar.Maximum = totalWidth - this.itemsPresenter.ActualWidth;
			this.scrollbar.LargeChange = this.scrollbar.Maximum / 10;
			this.scrollbar.ViewportSize = this.itemsPresenter.ActualWidth;
			this.scrollbar.Visibility = Visibility.Visible;
		}

		private void ComputeWidth()
		{
			// Size changes can arrive before the template has supplied the presenter.
			if (this.itemsPresenter == null)
			{
				return;
			}
			this.ComputeViewport();
			this.SetItemsPositions();
		}


		/// <summary>
		/// Builds a fade to opacity 1 for the container. When sliding is on, it also animates the
		/// inner element's own transform X from 100 to 0, which keeps the slide separate from the
		/// container's positioning transform.
		/// </summary>
		private Storyboard GenerateItemSB(ContentControl contentCtrl)
		{
			var animation = new DoubleAnimation
			{
				Duration = this.animateTranslationsOnCreation ? translationAnimationDuration : opacityAnimationDuration,
				To = 1
			};

			Storyboard.SetTarget(animation, contentCtrl);
			Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));

			var sb = new Storyboard();
			sb.Children.Add(animation);

			// Uses the content itself when it is a UIElement and otherwise the first UIElement
			// that FirstChildOfType finds inside the container.
			var element = contentCtrl.Content as UIElement ?? contentCtrl.FirstChildOfType<UIElement>(false);
			if (element != null && this.animateTranslationsOnCreation)
			{
				var transform = element.RenderTransform as TranslateTransform;
				if (transform == null)
				{
					transform = new TranslateTransform();
					element.RenderTransform = transform;
				}
				var translateAnimation = new DoubleAnimation
				{
					From = 100,
					To = 0,
					Duration = translationAnimationDuration,
					EasingFunction = new QuinticEase { EasingMode = EasingMode.EaseOut }
				};
				Storyboard.SetTarget(translateAnimation, transform);
				Storyboard.SetTargetProperty(translateAnimation, new PropertyPath(System.Windows.Media.TranslateTransform.XProperty));
				sb.Children.Add(translateAnimation);
			}

			return sb;
		}

		/// <summary>
		/// Enables positioning and recomputes the layout. If no animation chain is running, it
		/// replays the sliding entrance for the existing containers in list order.
		/// </summary>
		private void HorizontalListBox_Loaded(Object sender, RoutedEventArgs e)
		{
			this.canRefreshPositions = true;

			this.ComputeViewport();
			this.SetItemsPositions();

			if (!this.isAnimatingQueueActive)
			{
				this.animateTranslationsOnCreation = true;

				var current = this.objectToItemsDictionary.OrderBy(a => this.itemsList.IndexOf(a.Key)).Select(a => a.Value);
				foreach (var contentControl in current)
				{
					contentControl.Opacity = 0;
					this.animationQueue.Enqueue(contentControl);
					this.AnimateNext();
				}
			}

			if (this.itemsPresenter != null)
			{
				// Reverses the hiding applied in Unloaded.
				this.itemsPresenter.Opacity = 1.0;
			}
		}

		/// <summary>
		/// Stops all running and pending animations and restores full opacity, so no container is
		/// left invisible. Positioning stays off until the next Loaded.
		/// </summary>
		private void HorizontalListBox_Unloaded(Object sender, RoutedEventArgs e)
		{
			this.animationQueue.Clear();
			this.activeStoryboards.ForEach(sb =>
			{
				sb.Completed -= this.sbCompleted;
				sb.Stop();
			});
			this.activeStoryboards.Clear();
			foreach (var contentControl in this.objectToItemsDictionary.Values)
			{
				contentControl.Opacity = 1.0;
			}
			this.canRefreshPositions = false;
			
			if (this.itemsPresenter != null)
			{
				this.itemsPresenter.Opacity = 0.0; 
			}
		}

		private void itemSizeChanged(Object sender, SizeChangedEventArgs e)
		{
			var contentCtrl = sender as ContentControl;
			this.CheckItemWidth(contentCtrl);
		}

		private void itemsPresenter_SizeChanged(Object sender, SizeChangedEventArgs e)
		{
			this.ComputeWidth();
		}

		private void OnItemsCollectionChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			this.animateTranslationsOnCreation = this.AnimateOnLoad;
			// Emptying the visible slice releases the current containers before the new list is
			// sliced.
			this.visibleItems.Clear();
			this.itemsList = newValue == null ? new List<Object>() : newValue.Cast<Object>().ToList();
			this.itemsWidths = this.itemsList.Select(_ => this.actualItemWidth.HasValue ? this.actualItemWidth.Value : 0).ToList();
			var oldCollection = oldValue as INotifyCollectionChanged;
			if (oldCollection != null)
			{
				oldCollection.CollectionChanged -= this.CollectionChanged;
			}
			var newCollection = newValue as INotifyCollectionChanged;
			if (newCollection != null)
			{
				newCollection.CollectionChanged += this.CollectionChanged;
			}

			// The recompute runs later through the dispatcher instead of inside the property
			// change.
			this.Dispatcher.BeginInvoke(() =>
			{
				this.ComputeViewport();
				this.SetItemsPositions();
			});
		}

		private void sbCompleted(Object sender, EventArgs e)
		{
			// Removes finished storyboards from the active list and detaches the handler so they
			// can be released.
			var sb = sender as Storyboard;
			if (sb == null)
			{
				return;
			}
			this.activeStoryboards.Remove(sb);
			sb.Completed -= this.sbCompleted;
		}

		private void scrollbar_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
		{
			this.SetItemsPositions();
		}

		/// <summary>
		/// Picks the slice of items to realize and places each one. The first scan finds one item
		/// before the one at the scroll offset. For example, with five widths of 100, a scroll
		/// value of 250 and a 200-wide presenter, the running sums 100 and 200 are below 250, so
		/// posIndex is 2 − 1 = 1.
		/// </summary>
		private void SetItemsPositions()
		{
			if (this.scrollbar == null || !this.canRefreshPositions)
			{
				return;
			}

			if (!this.itemsList.Any())
			{
				this.visibleItems.Clear();
				return;
			}

			var tmpWidth = 0.0;
			var posIndex = Math.Max(0, this.itemsWidths.TakeWhile(a => (tmpWidth += a) < this.scrollbar.Value).Count() - 1);
			// The next line sets tmpWidth to where item posIndex starts, and the second scan adds
			// each width as it walks the items in view.
			tmpWidth = this.itemsWidths.Take(posIndex).Sum();
			// Counts the items whose start lies before the right edge of the view and adds two. It
			// then caps the result at the items that remain. In the example the scan from item 1
			// counts 4, 4 + 2 gives 6, and the cap of 5 − 1 gives 4, so items 1 to 4 are shown.
			var count = Math.Max(0, Math.Min(this.itemsWidths.Count - posIndex, 2 + this.itemsWidths.Skip(posIndex).TakeWhile(a => (tmpWidth += a) - a < this.scrollbar.Value + this.itemsPresenter.ActualWidth).Count()));

			var newVisibleItems = this.itemsList.GetRange(posIndex, count).ToArray();
			var removedItems = this.visibleItems.Where(a => !newVisibleItems.Contains(a));

			// Removes stale items first and then appends new ones, so visibleItems is not kept in
			// list order. Screen order comes only from the transforms.
			foreach (var removedItem in removedItems.ToArray())
			{
				this.visibleItems.Remove(removedItem);
			}

			var addedItems = newVisibleItems.Where(a => !this.visibleItems.Contains(a));

			foreach (var addedItem in addedItems.ToArray())
			{
				this.visibleItems.Add(addedItem);
			}

			var width = this.itemsWidths.Take(posIndex).Sum();

			for (var i = posIndex; i < count + posIndex; i++)
			{
				var item = this.itemsList[i];
				ContentControl currentCtrl;
				if (this.objectToItemsDictionary.TryGetValue(item, out currentCtrl))
				{
					var translate = currentCtrl.RenderTransform as TranslateTransform;
					if (translate == null)
					{
						translate = new TranslateTransform();
						currentCtrl.RenderTransform = translate;
					}
					// In the example, items 1 to 4 get X values of −150, −50, 50 and 150.
					translate.X = width - this.scrollbar.Value;
					width += this.itemsWidths[i];
				}
			}
		}

		private void SubscribeItem(ContentControl item)
		{
			// Detaching first keeps repeated calls from attaching the handler twice. A container
			// that is already measured is checked at once because its SizeChanged may have fired
			// already.
			this.UnsubscribeItem(item);
			if (item.ActualWidth != 0)
			{
				this.CheckItemWidth(item);
			}
			item.SizeChanged += this.itemSizeChanged;
		}

		private void UnsubscribeItem(ContentControl item)
		{
			item.SizeChanged -= this.itemSizeChanged;
		}

		#region Fields

		private readonly List<Storyboard> activeStoryboards = new List<Storyboard>();

		private readonly Queue<ContentControl> animationQueue = new Queue<ContentControl>();
		/// <summary>
		/// Remains null until some container reports a nonzero width, and then serves as the
		/// default width.
		/// </summary>
		private Double? actualItemWidth;

		private Boolean animateTranslationsOnCreation;
		/// <summary>
		/// True between Loaded and Unloaded; ComputeViewport and SetItemsPositions do nothing while
		/// it is false.
		/// </summary>
		private Boolean canRefreshPositions;
		private Boolean isAnimatingQueueActive;
		private List<Object> itemsList = new List<Object>();
		/// <summary>
		/// Kept parallel to itemsList, with one width per item at the same index.
		/// </summary>
		private List<Double> itemsWidths = new List<Double>();
		private ItemsPresenter itemsPresenter;
		/// <summary>
		/// Maps each item to its realized container and is used to move containers when the view
		/// scrolls.
		/// </summary>
		private Dictionary<Object, ContentControl> objectToItemsDictionary = new Dictionary<Object, ContentControl>();

		private readonly Queue<ContentControl> recyclingQueue = new Queue<ContentControl>();
		private ScrollBar scrollbar;

		private readonly ObservableCollection<Object> visibleItems = new ObservableCollection<Object>();

		#endregion
	}
}
