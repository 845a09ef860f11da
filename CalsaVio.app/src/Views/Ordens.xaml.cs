/*
 * Shows a paged list of service orders fetched from a remote service and opens a detail page for a
 * tapped order. The constructor binds the page to itself and loads page 0. LoadOrdens posts the
 * user's identifiers, then appends the returned items to trends, clearing it first for page 0.
 * Once the last row appears, the page number is increased and LoadOrdens runs again. The isLoading
 * flag is shared between loading and scrolling so only one request runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using CalsaVio.app.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ordens : ContentPage
    {
        public int page;
        ObservableCollection<OsItem> _trends;
        /// <summary>
        /// Created on first access, so the list binding and LoadOrdens always work on the same
        /// non-null collection.
        /// </summary>
        public ObservableCollection<OsItem> trends
        {
            get
            {
                if (this._trends == null)
                    _trends = new ObservableCollection<OsItem>();
                return this._trends;
            }
        }
        /// <summary>
        /// Page size sent to the service, and also the threshold that decides whether scrolling
        /// asks for another page.
        /// </summary>
        public int interval = 50;
        private Boolean isLoading;
        

        public Ordens()
        {
            InitializeComponent();

            // The page is its own binding context, so the XAML can bind directly to trends.
            BindingContext = this;
            LoadOrdens();

            this.Title = "Ordens de Serviço";
            OrdensListView.ItemSelected += ListView_ItemSelected;

        }
        public async void LoadOrdens()
        {
            using (HttpClient client = new HttpClient())
            {
                // The request body carries the user id, bid and Cargo (sent as "code"), with an
                // empty query.
                string jsonData = "{\"uid\":\"" + Globals.Auth.Id + "\", \"query\":\"\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";

                isLoading = true;
                StringContent content = new StringContent(jsonData, System.Text.Encoding.UTF8, "application/json");

                List<OsItem> list;
                try
                {
                    // With page 2 and interval 50 the path ends in /List/2/50/0/0.
                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioOs/List/" + page.ToString() + "/" + interval.ToString() + "/0/0", content);

                    // A non-success status throws here, as do network and JSON errors; the catch
                    // leaves trends untouched.
                    var sqlResult = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    list = JsonConvert.DeserializeObject<List<OsItem>>(sqlResult);
                }
                catch (Exception)
                {
                    isLoading = false;
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }
                // Page 0 is a fresh load, so old rows are removed; later pages only append.
                if (page == 0)
                {
                    try { trends.Clear(); } 
                    catch (Exception ex) { }

                    ObservableCollection<OsItem> oitems = new ObservableCollection<OsItem>(list);
                    if (oitems.Count > 0)
                        foreach (OsItem line in oitems)
                        {
                            line.PropertyChanged += Item_PropertyChanged;
                            trends.Add(line);
                        }
                }
                else
                {
                    ObservableCollection<OsItem> oitems = new ObservableCollection<OsItem>(list);
                    if (oitems.Count > 0)
                        foreach (OsItem line in oitems)
                        {
                            line.PropertyChanged += Item_PropertyChanged;
                            trends.Add(line);
                        }
                }
                isLoading = false;
                Globals.Unload();
            }
            OrdensListView.ItemAppearing += (sender, e) =>
            {
                // If the first page returns 30 items, 30 < 50 and no further page is requested.
                if (isLoading || trends.Count == 0 || trends.Count < interval) return;
                // Matches by reference against the last loaded item.
                if (e.Item == trends[trends.Count - 1])
                {
                    page++;
                    LoadOrdens();
                }
            };
        }
        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The cast gives null when the selection is cleared, including by the reset below.
            var item = e.SelectedItem as OsItem;
            if (item == null)
                return;

            var detailsPage = new OsInfo(item);
            // Clearing the selection after navigation lets the same row be tapped again.
            await Navigation.PushAsync(detailsPage);

            //deselect
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Removes the top page from the navigation stack; the method is async void, so callers
        /// cannot wait for it.
        /// </summary>
        public async void CloseChild()
        {
            await Navigation.PopAsync();
        }
    }
}
