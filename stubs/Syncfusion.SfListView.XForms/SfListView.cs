/*
 * Stand-in for Syncfusion's SfListView: a list that lays out one row a item from its
 * ItemTemplate; tapping a row raises ItemTapped with that row's item.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode { None, Height, DynamicHeight }

    public enum SelectionMode { None, Single, SingleDeselect, Multiple }

    public enum TouchGesture { Tap, DoubleTap, Hold }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    public class SfListView : StackLayout
    {
        /// <summary>
        /// Rows are laid out only when ItemsSource is replaced; unlike SfListView, changes inside
        /// an observable collection or a later ItemTemplate do not redraw the list.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).LayRows());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate { get; set; }
        public AutoFitMode AutoFitMode { get; set; }
        /// <summary>
        /// Selection settings have no effect here.
        /// </summary>
        public SelectionMode SelectionMode { get; set; }
        public TouchGesture SelectionGesture { get; set; }
        public Color SelectionBackgroundColor { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>What the list does when the user taps the row of this item.</summary>
        public void TapItem(object item) => ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });

        void LayRows()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null) return;
            foreach (var item in ItemsSource)
            {
                var content = ItemTemplate.CreateContent();
                var row = content is ViewCell cell ? cell.View : (View)content;
                row.BindingContext = item;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => TapItem(item);
                row.GestureRecognizers.Add(tap);
                Children.Add(row);
            }
        }
    }
}
