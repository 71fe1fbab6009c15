/*
 * Loads three stored message texts into three entries, saves all three back, or resets the entries
 * from the loaded list. That list is the state both buttons share.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Zalsatra.Models;

namespace Zalsatra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MensagensWhatsappPage : ContentPage
    {
        /// <summary>
        /// A single popup instance, shown and removed on every save.
        /// </summary>
        LoadingPage popupPage = new LoadingPage("Atualizando dados...");
        public List<whatsMessages> whats;
        public MensagensWhatsappPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            // Blocks until the items load; indexing 0 to 2 requires at least three stored items.
            whats = App.DatabaseWhats.GetItemsAsync().Result;
            EntryMessage0.Text = whats[0].message;
            EntryMessage1.Text = whats[1].message;
            EntryMessage2.Text = whats[2].message;
            base.OnAppearing();
        }

        async void btnSalvar_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(popupPage);
            whats[0].message = EntryMessage0.Text;
            whats[1].message = EntryMessage1.Text;
            whats[2].message = EntryMessage2.Text;
            // Saves one at a time, awaiting each before the popup closes.
            for (int i = 0; i < 3; i++)
            {
                await App.DatabaseWhats.SaveItemAsync(whats[i]);
            }
            await PopupNavigation.RemovePageAsync(popupPage);
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert("Sucesso", "Mensagens alteradas com sucesso.", "Ok");
            });
        }

        /// <summary>
        /// Save updates the list, so this restores the last saved texts, not necessarily the first
        /// loaded.
        /// </summary>
        void btnCancel_Clicked(object sender, EventArgs e)
        {
            EntryMessage0.Text = whats[0].message;
            EntryMessage1.Text = whats[1].message;
            EntryMessage2.Text = whats[2].message;
        }
    }
}
