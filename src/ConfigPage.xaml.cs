/*
 * Builds the settings menu from a fixed list of entries, each with a title, an icon and a page
 * type, and binds it to the list view. Choosing an entry creates a new instance of that page type
 * and pushes it onto the navigation stack.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalsatra.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfigPage : ContentPage
	{
        /// <summary>
        /// One menu row; Title and IconSource feed the XAML bindings, and TargetType must be a Page
        /// with a parameterless constructor because it is created through Activator.
        /// </summary>
        public class ItensConfig
        {
            public string Title { get; set; }
            public string IconSource { get; set; }
            public Type TargetType { get; set; }
        }

        public ConfigPage ()
		{
			InitializeComponent ();
            var masterPageItems = new ObservableCollection<ItensConfig>();

            masterPageItems.Add(new ItensConfig {
               Title = "Mensagens do WhatsApp",
               IconSource = "ic_mensagens_edit.png",
               TargetType = typeof(MensagensWhatsappPage)
            });
            masterPageItems.Add(new ItensConfig {
                Title = "Fale conosco",
                IconSource = "ic_contact.png",
                TargetType = typeof(FaleConoscoPage)
            });
            masterPageItems.Add(new ItensConfig {
                Title = "FAQ",
                IconSource = "ic_help.png",
                TargetType = typeof(faqPage)
            });
            masterPageItems.Add(new ItensConfig {
                Title = "Politica de Privacidade",
                IconSource = "ic_politica_priv.png",
                TargetType = typeof(politicaPage)
            });

            BindingContext = masterPageItems;
            listView.ItemsSource = masterPageItems;
        }

        async void OnListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ItensConfig;

            // Clearing the selection at the end raises this event again with no item, and this
            // return ends that second call.
            if (item == null) {
                return;
            }

            var page = (Page)Activator.CreateInstance(item.TargetType);
            await Navigation.PushAsync(page);
            // Cleared after the push so the same row can be chosen again later.
            listView.SelectedItem = null;
        }
    }
}
