/*
 * Stand-in for Rg.Plugins.Popup, the popup pages library: PopupPage, its ScaleAnimation and
 * PopupNavigation with a real popup stack shown over the pages by the stand-in phone. Removing a
 * popup that is not on the stack fails the returned task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StandIn;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }

    public interface IPopupAnimation { }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public Easing EasingIn { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public Animations.IPopupAnimation Animation { get; set; } = new Animations.ScaleAnimation();
        public bool IsAnimating { get; set; } = true;
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        /// <summary>A tap on the dimmed background around the popup.</summary>
        public void SendBackgroundClicked()
        {
            // Only OnBackgroundClicked decides here; the library also raises a BackgroundClicked
            // event, which this stub lacks.
            if (OnBackgroundClicked()) Services.PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Pages;

    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new Stack();
        public static Task PushAsync(PopupPage page, bool animate = true) => Instance.PushAsync(page, animate);
        public static Task PopAsync(bool animate = true) => Instance.PopAsync(animate);
        public static Task RemovePageAsync(PopupPage page, bool animate = true) => Instance.RemovePageAsync(page, animate);

        /// <summary>The popups are the ones the phone shows over the pages.</summary>
        class Stack : IPopupNavigation
        {
            public IReadOnlyList<PopupPage> PopupStack => Phone.Overlays.OfType<PopupPage>().ToList();

            /// <summary>
            /// The animate argument is ignored by every method here, so popups open and close
            /// without animation.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true) => OnMain(() =>
            {
                if (!Phone.Overlays.Contains(page)) Phone.Overlay(page, true);
            });

            public Task PopAsync(bool animate = true) => OnMain(() =>
            {
                if (Phone.Overlays.Count > 0) Phone.Overlay(Phone.Overlays[Phone.Overlays.Count - 1], false);
            });

            public Task RemovePageAsync(PopupPage page, bool animate = true) => OnMain(() =>
            {
                if (!Phone.Overlays.Contains(page)) throw new System.InvalidOperationException("O popup não foi aberto ou já foi fechado");
                Phone.Overlay(page, false);
            });

            static Task OnMain(System.Action action)
            {
                var done = new TaskCompletionSource<bool>();
                Device.BeginInvokeOnMainThread(() =>
                {
                    try { action(); done.SetResult(true); }
                    catch (System.Exception ex) { done.SetException(ex); }
                });
                return done.Task;
            }
        }
    }
}
