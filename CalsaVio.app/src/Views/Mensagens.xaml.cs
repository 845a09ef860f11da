/*
 * A Xamarin.Forms page that pulls messages from a web service in slices and shows them in a list,
 * loading the next slice when the last item scrolls into view. The constructor binds the page to
 * itself and starts the first load. LoadMensagens posts the Android device ID and Globals.Auth
 * fields as JSON and fills trends with the results. It also hooks ItemAppearing for paging, and
 * the page and interval fields decide which slice each request asks for.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using CalsaVio.app.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Mensagens : ContentPage
    {
        /// <summary>
        /// Zero-based slice index sent in the URL. At 0 the list is replaced, and above 0 results
        /// are appended.
        /// </summary>
        public int page;
        ObservableCollection<MensagemItem> _trends;

        /// <summary>
        /// Created lazily on first read, so the XAML bindings and LoadMensagens share one
        /// collection.
        /// </summary>
        public ObservableCollection<MensagemItem> trends
            => _trends ?? (_trends = new ObservableCollection<MensagemItem>());
        
        /// <summary>
        /// True while a request is in flight, so ItemAppearing does not start another load.
        /// </summary>
        bool isLoading;
        /// <summary>
        /// Slice size sent in the URL. It is also the count below which no further slice is
        /// requested.
        /// </summary>
        public int interval = 50;
        /// <summary>
        /// Overwritten with the upper-cased Android ID at the start of each load.
        /// </summary>
        String deviceID = Guid.NewGuid().ToString();

        public Mensagens()
        {
            InitializeComponent();
            // Binding to the page itself lets the XAML bind directly to trends.
            BindingContext = this;
            LoadMensagens();
        }

        public async void LoadMensagens()
        {
            using (HttpClient client = new HttpClient())
            {
                string android_id = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                deviceID = android_id.ToUpper();
                var json = "{\"uid\":\"" + Globals.Auth.Id + "\", \"query\":\"" + deviceID + "\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";
                isLoading = true;
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                // With page 2 and interval 50, the path ends in /List/2/50/0/0.
                var response = await client.PostAsync(Globals.UrlService + "/CalsaVioMensagens/List/"+page.ToString()+"/"+interval.ToString()+"/0/0",content);
                var responseString = await response.Content.ReadAsStringAsync();
                var mensagens = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MensagemItem>>(responseString);

                // The first slice clears existing items so a reload does not duplicate entries.
                if (page == 0)
                {
                    try
                    {
                        trends.Clear();
                    }
                    catch (Exception e) { }
                    ObservableCollection<MensagemItem> items = new ObservableCollection<MensagemItem>(mensagens);

                    if (items.Count > 0)
                    {
                        foreach (MensagemItem item in items) { trends.Add(item); }
                    }
                }
                else
                {
                    ObservableCollection<MensagemItem> items = new ObservableCollection<MensagemItem>(mensagens);

                    if (items.Count > 0)
                    {
                        foreach (MensagemItem item in items) { trends.Add(item); }
                    }
                }
                isLoading = false;
                Globals.Unload();
            }

            MensagensListView.ItemAppearing += (sender, e) =>
            {
                // With interval 50, a first slice of only 30 items stops paging here.
                if (isLoading || trends.Count == 0 || trends.Count < interval)
                {
                    return;
                }

                // Only the last item's appearance advances page, and the next slice is then
                // appended because page is no longer 0.
                if (e.Item == trends[trends.Count - 1])
                {
                    page++;
                    LoadMensagens();
                }
            };
        }
    }
}
