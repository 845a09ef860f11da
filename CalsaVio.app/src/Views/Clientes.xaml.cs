/*
 * Shows a paged list of clients from a web service, filtered by the search entry's text, and opens
 * detail or QR pages from it. LoadClientes posts the user's ids and the query to a list endpoint
 * with page and interval in the path. On page 0 it replaces the list, and on later pages it
 * appends. Reaching the last visible row advances page and loads again, while text changes reset
 * page to zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using CalsaVio.app.Models;
using ZXing.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Clientes : ContentPage
    {
        /// <summary>
        /// Zero-based page index sent in the request path. It is reset to 0 on a new search and
        /// incremented by the scroll handler.
        /// </summary>
        public int page = 0;
        /// <summary>
        /// Page size sent in the request path. It is also the threshold for loading more: with 30
        /// items loaded and interval 50, scrolling loads nothing further.
        /// </summary>
        public int interval = 50;
        private ObservableCollection<ClienteItem> _trends;

        public ObservableCollection<ClienteItem> trends
        {
            get
            {
                // Created lazily so the binding keeps one collection instance, and later loads
                // only change its contents.
                return _trends ?? (_trends = new ObservableCollection<ClienteItem>());
            }
        }
        /// <summary>
        /// True while a request is in flight, so the scroll handler doesn't start another page.
        /// </summary>
        bool isLoading;
        public Clientes()
        {
            InitializeComponent();
            BindingContext = this;
            LoadClientes();
            Title = "Clientes";
            ClientesListView.ItemSelected += ListView_ItemSelected;
        }

        public async void LoadClientes()
        {
            using (var client = new HttpClient())
            {
                Globals.Load();
                // JsonConvert.ToString quotes and escapes the search text, so quotes in it don't
                // break the JSON body. A null Text is sent as "".
                var json = "{\"uid\":\"" + Globals.Auth.Id + 
                    "\", \"query\":" + JsonConvert.ToString(ClienteNome.Text ?? "") +
                    ", \"bid\":\"" + Globals.Auth.Bid +
                    "\", \"code\":\"" + Globals.Auth.Cargo+"\"}";
                isLoading = true;
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                List<ClienteItem> clientes;
                try
                {
                    // For page 2 and interval 50 the path ends in /List/2/50/0/0.
                    // EnsureSuccessStatusCode throws on a non-success status, which lands in the
                    // catch.
                    var response = await (await client.PostAsync(Globals.UrlService+"/CalsaVioCliente/List/"+page.ToString()+"/"+interval.ToString()+"/0/0", content)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    // A JSON null body deserializes to null, so an empty list is used instead.
                    clientes = JsonConvert.DeserializeObject<List<ClienteItem>>(response) ?? new List<ClienteItem>();
                }
                catch (Exception)
                {
                    // Clears the loading state and pairs the earlier Globals.Load before alerting,
                    // leaving the list as it was.
                    isLoading = false;
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }
                // Page 0 means a fresh search and replaces the list; any other page appends.
                if (page == 0)
                {
                    try { trends.Clear(); } catch (Exception) { }
                    var objects = new ObservableCollection<ClienteItem>(clientes);
                    if (objects.Count > 0)
                    {
                        foreach (var item in objects)
                        {
                            trends.Add(item);
                        }
                    }
                }
                else
                {
                    var objects = new ObservableCollection<ClienteItem>(clientes);
                    if (objects.Count > 0)
                    {
                        foreach (var item in objects)
                        {
                            trends.Add(item);
                        }
                    }
                }
                isLoading = false;
                Globals.Unload();
            }
            ClientesListView.ItemAppearing += (sender, e) =>
            {
                // A list shorter than interval is treated as the last page, so no further request
                // is made.
                if (isLoading || trends.Count == 0 || trends.Count < interval)
                    return;
                // Reference comparison: only the final item's appearance triggers the next page.
                if (e.Item == trends[trends.Count - 1])
                {
                    page += 1;
                    LoadClientes();
                }
            };
        }


        public void OnTextChanged(object sender, EventArgs e)
        {
            // Reloads from page 0 only at three or more characters or when cleared, so "ab" does
            // nothing but "abc" reloads.
            if (ClienteNome.Text.Length>2 || String.IsNullOrEmpty(ClienteNome.Text))
            {
                page = 0;
                LoadClientes();
            }
        }
        public void Buscar_Clicked(object sender, EventArgs e)
        {
            ClienteNome.IsVisible = !ClienteNome.IsVisible;
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ClienteItem;
            // Clearing the selection below raises this event again with null, which returns here.
            if (item == null)
                return;
            Cliente c = new Cliente(item.id, item.nome);
            await Navigation.PushAsync(c);

            //deselect
            ((ListView)sender).SelectedItem = null;
        }
        public async void CloseChild()
        {
            await Navigation.PopAsync();
        }
        private async void QR_Open_Clicked(object sender, EventArgs e)
        {
            var scanner = new MobileBarcodeScanner();
            // When no code is read, result is null and no page opens.
            var result = await scanner.Scan();
            if (result != null)
            {
                QRCliente p = new QRCliente(result.Text);
                await Navigation.PushAsync(p);
            }
        }
    }
}
