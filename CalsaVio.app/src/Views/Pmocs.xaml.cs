/*
 * Shows PmocItem records fetched page by page from a web service, filtered by the search box text
 * and optionally by a tag read from a scanned QR code. Showing the page, changing the search text
 * or scanning a code resets page to 0 and calls LoadPmocs, which refills the bound trends
 * collection. Scrolling to the last row increments page and appends the next batch. The isLoading
 * flag is shared by LoadPmocs and the scroll handler and stops new page requests while a load
 * runs. Selecting a row opens a Pmoc page for that item.
 */
using CalsaVio.app.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pmocs : ContentPage
    {
        
        /// <summary>
        /// Zero-based page index sent in the request path; at 0 the results replace the list
        /// instead of being appended.
        /// </summary>
        public int page;
        /// <summary>
        /// Created on first access, so bindings and loads never see a null collection.
        /// </summary>
        public ObservableCollection<PmocItem> trends
        {
            get { return _trends ?? (_trends = new ObservableCollection<PmocItem>()); }
        }
        ObservableCollection<PmocItem> _trends;

        /// <summary>
        /// Page size sent to the service, and also the minimum total row count needed before
        /// scrolling to the end requests another page.
        /// </summary>
        public int interval = 50;
        bool isLoading;

        public Pmocs()
        {
            InitializeComponent();
            BindingContext = this;

            PmocListView.ItemSelected += ListView_ItemSelected;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            page = 0;
            LoadPmocs();
        }
        /// <summary>
        /// Posts the search parameters as JSON to List/{page}/{interval}/0/0; for example, page 2
        /// with interval 50 posts to .../CalsaVioPmoc/List/2/50/0/0. On a request, status or JSON
        /// failure it clears isLoading, calls Globals.Unload, shows an alert and leaves trends
        /// unchanged.
        /// </summary>
        public async void LoadPmocs(string tag = "")
        {
            using (var client = new HttpClient())
            {
                var parameters = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    uid = $"{Globals.Auth.Id}",
                    query = PmocNome.Text ?? "",
                    tag = tag ?? "",
                    bid = $"{Globals.Auth.Bid}",
                    code = $"{Globals.Auth.Cargo}"
                });

                isLoading = true;

                var content = new StringContent(parameters, Encoding.UTF8, "application/json");
                List<PmocItem> items;
                try
                {
                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioPmoc/List/" + page.ToString()
                                        + "/" + interval.ToString() + "/0/0", content);
                    // EnsureSuccessStatusCode throws on a non-success status, so those responses
                    // also reach the catch block.
                    var responseString = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PmocItem>>(responseString);
                }
                catch (Exception)
                {
                    isLoading = false;
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }
                // Page 0 is a fresh search, so the old rows are cleared before the new ones are
                // added; later pages only append.
                if (page == 0)
                {
                    try
                    { 
                        trends.Clear(); 
                    }
                    catch (Exception)
                    {

                    }

                    var list = new ObservableCollection<PmocItem>(items);

                    foreach (var item in list)
                        trends.Add(item);

                }
                else
                {

                    var list = new ObservableCollection<PmocItem>(items);

                    foreach (var item in list)
                        trends.Add(item);

                }

                isLoading = false;
                Globals.Unload();
            }
            // Loads the next page when the last row scrolls into view, unless a load is running,
            // the list is empty or it holds fewer than interval rows; for example, with 50 rows
            // and interval 50, showing row 50 sets page to 1 and appends.
            this.PmocListView.ItemAppearing += (object sender, ItemVisibilityEventArgs e) =>
            {

                if (isLoading)
                    return;

                if (trends.Count == 0)
                    return;

                if (trends.Count < interval)
                    return;

                if (e.Item == trends[trends.Count - 1])
                {
                    this.page++;
                    LoadPmocs();
                }
            };
        }
        /// <summary>
        /// ItemSelected fires only when the selection changes, so clearing it after navigation lets
        /// the same row be tapped again.
        /// </summary>
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var pmoc = e.SelectedItem as PmocItem;
            if (pmoc == null)
                return;
            await Navigation.PushAsync(new Pmoc(pmoc));
            //// manually deselect item.
            ((ListView)sender).SelectedItem = null;
        }

        public void OnTextChanged(object sender, EventArgs e)
        {
            // Reloads from page 0 only when the query is longer than two characters or has been
            // cleared, so one- and two-character queries send no request.
            if (PmocNome.Text.Length > 2 || String.IsNullOrEmpty(PmocNome.Text))
            {
                page = 0;
                LoadPmocs();
            }
        }
        public void Buscar_Clicked(object sender, EventArgs e)
        {
            // Only shows or hides the search box; the list is not reloaded.
            PmocNome.IsVisible = !PmocNome.IsVisible;
        }

        public async void CloseChild()
        {
           await Navigation.PopAsync();
        }
        async void QR_Open_Clicked(object sender, EventArgs e)
        {
            // Scan returns null when it is cancelled; otherwise its text is sent as the tag
            // filter, starting from the first page.
            var result = await new ZXing.Mobile.MobileBarcodeScanner().Scan();

            if (result != null)
            {
                page = 0;
                LoadPmocs(result.ToString());
            }
        }
    }

}
