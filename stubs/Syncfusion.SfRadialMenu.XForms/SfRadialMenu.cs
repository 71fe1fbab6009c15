/*
 * Stand-in for Syncfusion's SfRadialMenu: a centre button that opens and closes a ring of items.
 * A close can be cancelled through the Closing event.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfRadialMenu.XForms
{
    public class ClosingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class SfRadialMenuItem : ContentView
    {
        public double ItemHeight { get; set; }
        public double ItemWidth { get; set; }

        public View View
        {
            get => Content;
            set => Content = value;
        }
    }

    public class SfRadialMenu : StackLayout
    {
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfRadialMenu), false,
            propertyChanged: (b, o, n) => ((SfRadialMenu)b).ShowItems());

        View centerButtonView;

        public SfRadialMenu()
        {
            Items.CollectionChanged += (s, e) =>
            {
                foreach (SfRadialMenuItem item in e.NewItems) Children.Add(item);
                ShowItems();
            };
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public ObservableCollection<SfRadialMenuItem> Items { get; } = new ObservableCollection<SfRadialMenuItem>();

        /// <summary>Tapping the centre button opens the menu, or asks to close it.</summary>
        public View CenterButtonView
        {
            get => centerButtonView;
            set
            {
                centerButtonView = value;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) =>
                {
                    if (IsOpen) Close();
                    else IsOpen = true;
                };
                value.GestureRecognizers.Add(tap);
                Children.Insert(0, value);
            }
        }

        public event EventHandler<ClosingEventArgs> Closing;

        public void Close()
        {
            var args = new ClosingEventArgs();
            Closing?.Invoke(this, args);
            if (!args.Cancel) IsOpen = false;
        }

        void ShowItems()
        {
            foreach (var item in Items) item.IsVisible = IsOpen;
        }

        /// <summary>
        /// None of these look, drag or rotation settings has any effect here; items are stacked
        /// under the centre button rather than placed in a ring.
        /// </summary>
        public Color SelectionColor { get; set; }
        public bool EnableCenterButtonAnimation { get; set; }
        public double CenterButtonRadius { get; set; }
        public bool IsDragEnabled { get; set; }
        public bool EnableRotation { get; set; }
        public Color SeparatorColor { get; set; }
        public Color RimColor { get; set; }
        public double RimRadius { get; set; }
        public Color CenterButtonBackgroundColor { get; set; }
        public Color CenterButtonBorderColor { get; set; }
        public double CenterButtonBorderThickness { get; set; }
    }
}
