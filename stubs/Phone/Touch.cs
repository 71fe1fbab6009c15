/*
 * The stand-in phone's touch screen: finds what the top page or popup shows by its text and taps
 * it, types into it or pulls it as a finger would, on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace StandIn
{
    public static partial class Phone
    {
        /// <summary>The page on top: the last popup, else the page the main page's navigation and tabs show.</summary>
        public static Page Screen()
        {
            if (Overlays.Count > 0) return Overlays[Overlays.Count - 1];
            var page = Application.Current?.MainPage;
            while (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
            return page;
        }

        /// <summary>The visible elements under an element, list rows included, in reading order.</summary>
        public static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            yield return element;
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is ListView list)
                children = new[] { list.HeaderElement as Element }.Where(h => h != null).Concat(Cells(list).Select(c => c.View));
            foreach (var child in children)
                foreach (var descendant in Visible(child)) yield return descendant;
        }

        public static T Find<T>(Func<T, bool> match = null) where T : Element =>
            Visible(Screen()).OfType<T>().FirstOrDefault(e => match == null || match(e))
            ?? throw new InvalidOperationException("Não há " + typeof(T).Name + " assim na tela " + Screen()?.GetType().Name);

        /// <summary>The first element on the screen with this text, or null.</summary>
        static Element Shown(string text) => Screen() == null ? null : Visible(Screen()).FirstOrDefault(e => TextOf(e) == text);

        /// <summary>What the user sees of an element: its text, a field's placeholder, or the file of an image or image button.</summary>
        static string TextOf(Element element) =>
            element is Label label ? label.Text
            : element is Button button ? (string.IsNullOrEmpty(button.Text) ? (button.ImageSource as FileImageSource)?.File : button.Text)
            : element is Image image ? (image.Source as FileImageSource)?.File
            : element is InputView input ? Placeholder(input) : null;

        /// <summary>Waits, as a user does, until the screen shows the text.</summary>
        public static void See(string text) => WaitFor(() => Shows(text));

        public static bool Shows(string text) => Run(() => Shown(text) != null);

        /// <summary>Waits until the screen shows the text, then taps it.</summary>
        public static void Tap(string text) => WaitFor(() => Act(text, Tap));

        static bool Act(string text, Action<Element> action)
        {
            var element = Shown(text);
            if (element != null) action(element);
            return element != null;
        }

        /// <summary>A button is clicked; anything else reaches the nearest tap gesture or list row around it.</summary>
        public static void Tap(Element element)
        {
            if (element is Button button)
            {
                ((IButtonController)button).SendClicked();
                return;
            }
            for (var e = element; e != null; e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)e);
                    return;
                }
                if (e is ViewCell cell && cell.Parent is ListView list)
                {
                    list.SelectedItem = cell.BindingContext;
                    return;
                }
            }
            throw new InvalidOperationException("Nada acontece ao tocar em " + element);
        }

        /// <summary>Waits until the page shown has a tab with this title, then taps it on the tab bar; returns the tab's page.</summary>
        public static Page TapTab(string title)
        {
            Page tab = null;
            WaitFor(() =>
            {
                var page = Application.Current.MainPage;
                while (!(page is TabbedPage) && page is IPageContainer<Page> container) page = container.CurrentPage;
                tab = (page as TabbedPage)?.Children.FirstOrDefault(c => c.Title == title);
                if (tab != null) ((TabbedPage)page).CurrentPage = tab;
                return tab != null;
            });
            return tab;
        }

        /// <summary>Taps the icon (an image of that file) shown beside the text, as on a list row.</summary>
        public static void TapIcon(string text, string icon) => WaitFor(() => Act(text, found => TapIconBeside(found, icon)));

        static void TapIconBeside(Element found, string icon)
        {
            for (var e = found; e != null; e = e.Parent)
            {
                var image = Visible(e).OfType<Image>().FirstOrDefault(i => (i.Source as FileImageSource)?.File == icon);
                if (image != null)
                {
                    Tap(image);
                    return;
                }
            }
            throw new InvalidOperationException("Não há " + icon + " junto de " + found);
        }

        /// <summary>Types into the field whose placeholder is given, or into the n-th field on the screen.</summary>
        public static void Type(string placeholder, string text) => WaitFor(() => Act(placeholder, input => SetText((InputView)input, text)));

        public static void Type(int field, string text) => Run(() => SetText(Visible(Screen()).OfType<InputView>().ElementAt(field), text));

        static void SetText(InputView input, string text)
        {
            if (input is Entry entry) entry.Text = text;
            else if (input is Editor editor) editor.Text = text;
            else if (input is SearchBar search) search.Text = text;
        }

        /// <summary>Pulls the screen's list down to refresh it.</summary>
        public static void Pull() => Run(() =>
        {
            var list = Find<ListView>();
            list.IsRefreshing = true;
            ((IListViewController)list).SendRefreshing();
        });

        /// <summary>Taps the screen's toolbar button.</summary>
        public static void Toolbar() => Run(() => ((IMenuItemController)Screen().ToolbarItems.First()).Activate());
    }
}
