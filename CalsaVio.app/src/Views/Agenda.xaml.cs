/*
 * Shows a paged list of client agenda items. The constructor binds the page to itself and starts
 * LoadAgenda, which posts the user's Auth identifiers as JSON to the agenda service and adds the
 * returned AgendaItem list to trends, the collection the list view binds to. Page 0 replaces the
 * list and later pages append to it. Scrolling to the last item requests the next page, and
 * selecting an item opens AgendaInfo for it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using CalsaVio.app.Models;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace CalsaVio.app.Views
{
    public partial class Agenda : ContentPage
    {
        /// <summary>
        /// Zero-based page index that is sent in the request URL.
        /// </summary>
        public int page = 0;

        private ObservableCollection<AgendaItem> _trends;

        public ObservableCollection<AgendaItem> trends
        {
            // Created on first read, so callers never get null.
            get { return _trends ?? (_trends = new ObservableCollection<AgendaItem>()); }
        }

        /// <summary>
        /// Page size sent with each request, and also the minimum item count before a further page
        /// is requested.
        /// </summary>
        public int interval = 50;

        /// <summary>
        /// True while a request is in flight, so the appearing handler does not start a second
        /// load.
        /// </summary>
        private bool isLoading = false;

        public Agenda()
        {
            InitializeComponent();
            BindingContext = this;

            // Not awaited, so the constructor returns before data arrives; LoadAgenda reports its
            // own errors.
            LoadAgenda();

            Title = "Agenda / Clientes";

            AgendaListView.ItemSelected += ListView_ItemSelected;
        }

        public async void LoadAgenda()
        {

            using (var client = new HttpClient())
            {
                var json = "{\"uid\":\"" + Globals.Auth.Id + "\", \"query\":\"\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";

                isLoading = true;

                var content = new StringContent(json, Encoding.UTF8, "application/json");

                List<AgendaItem> _trends_aux;
                try
                {
                    // The URL carries page and interval; for example, page 1 with interval 50 ends
                    // in /List/1/50/0/0.
                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioAgenda/List/" + page.ToString() + "/" + interval.ToString() + "/0/0", content);

                    var _jsonContentResponse = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                    _trends_aux = JsonConvert.DeserializeObject<List<AgendaItem>>(_jsonContentResponse);
                }
                catch (Exception)
                {
                    // Any network, status or parse failure leaves trends unchanged and clears the
                    // loading flag, so a later scroll can retry.
                    isLoading = false;
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }

                // Page 0 is a fresh load and replaces the existing items; later pages append.
                if (page == 0)
                {

                    try
                    {
                        trends.Clear();
                    }
                    catch (Exception) { }
                    ObservableCollection<AgendaItem> list = new ObservableCollection<AgendaItem>(_trends_aux);
                    if (list.Count > 0)
                        foreach (var item in list)
                        {
                            trends.Add(item);
                        }
                }
                else
                {
                    ObservableCollection<AgendaItem> list = new ObservableCollection<AgendaItem>(_trends_aux);
                    if (list.Count > 0)
                        foreach (var item in list)
                        {
                            trends.Add(item);
                        }
                }
                isLoading = false;

                Globals.Unload();

                AgendaListView.ItemAppearing += (sender, e) =>
                {
                    // With interval 50, reaching the 50th item while idle sets page to 1 and loads
                    // the next batch.
                    if (!isLoading && trends.Count > 0 && trends.Count >= interval)
                    { 
                        if (e.Item == trends[trends.Count - 1])
                        {
                            page++;
                            LoadAgenda();
                        }
                    }
                };

            }


        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as AgendaItem;
            // A null item arrives when the selection is cleared below, because that raises this
            // event again.
            if (item == null)
                return;

            var childPage = new AgendaInfo(item);
            await Navigation.PushAsync(childPage);

            // Отменить выделение
            ((ListView)sender).SelectedItem = null;
        }

        public async void CloseChild()
        {
            // Removes the top page from the navigation stack, such as an AgendaInfo pushed on
            // selection.
            await Navigation.PopAsync();
        }



    }
}
