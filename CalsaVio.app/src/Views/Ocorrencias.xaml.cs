/*
 * Shows a paged list of occurrence items fetched from a web service, and opens a detail page or a
 * creation page from it. OnAppearing resets the page index to 0 and calls LoadOcorrencias. That
 * method posts the user's identity fields as JSON to a list endpoint, with the page and batch size
 * in the URL. It then deserializes the reply into trends, the collection bound to the list. When
 * the last shown item scrolls into view, the ItemAppearing handler advances the page and loads the
 * next batch.
 */
using CalsaVio.app.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ocorrencias : ContentPage
    {
        /// <summary>
        /// Zero-based batch index placed in the request URL; reset to 0 each time the page appears.
        /// </summary>
        public int page;
        private ObservableCollection<OcorrenciaItem> _trends;
        /// <summary>
        /// Created lazily and never replaced, so the bound list always sees the same non-null
        /// collection and updates through Clear and Add.
        /// </summary>
        public ObservableCollection<OcorrenciaItem> trends { 
            get {
                if (_trends == null)
                    _trends = new ObservableCollection<OcorrenciaItem>();
                return _trends;
            }
        }        
        /// <summary>
        /// Batch size sent in the URL, also used as the minimum item count before more pages are
        /// requested.
        /// </summary>
        public int interval = 50;
        /// <summary>
        /// True while a request is running, so scrolling does not start another load meanwhile.
        /// </summary>
        bool isLoading;

        public Ocorrencias()
        {
            InitializeComponent();
            BindingContext = this;
            OcorrenciasListView.ItemSelected += ListView_ItemSelected;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            page = 0;
            LoadOcorrencias();
        }

        public async void LoadOcorrencias()
        {
            using (HttpClient client = new HttpClient())
            {
                Globals.Load();

                // Sends the user id, bid and cargo as the fields uid, bid and code.
                string json = "{\"uid\":\"" + Globals.Auth.Id + "\"," +
                          " \"query\":\"" + "" + "\"," +
                          " \"bid\":\"" + Globals.Auth.Bid + "\"," +
                          " \"code\":\"" + Globals.Auth.Cargo + "\"}";

                isLoading = true;
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                List<OcorrenciaItem> _ocorrencias;
                try
                {
                    // For page 2 and interval 50 the path ends in /List/2/50/0/0.
                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioOcorrencias/List/" + page.ToString() + "/" + interval.ToString() + "/0/0", stringContent);
                    // A non-success status throws here and goes to the error branch.
                    var result = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                    _ocorrencias = Newtonsoft.Json.JsonConvert.DeserializeObject<List<OcorrenciaItem>>(result);
                }
                catch (Exception)
                {
                    // Resets the loading flag and leaves trends unchanged before the alert.
                    isLoading = false;
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }

                // The first page replaces the list contents; later pages append to it.
                if (page == 0)
                {
                    try
                    {
                        trends.Clear();
                    }
                    catch (Exception) { }

                    ObservableCollection<OcorrenciaItem> itens = new ObservableCollection<OcorrenciaItem>(_ocorrencias);

                    if (itens.Count > 0)
                        foreach (OcorrenciaItem item in itens)
                            trends.Add(item);
                }
                else
                {
                    ObservableCollection<OcorrenciaItem> itens = new ObservableCollection<OcorrenciaItem>(_ocorrencias);

                    if (itens.Count > 0)
                        foreach (OcorrenciaItem item in itens)
                            trends.Add(item);
                }

                isLoading = false;
                Globals.Unload();
            }

            OcorrenciasListView.ItemAppearing += (sender, e) =>
            {
                // If the first batch returns 30 items with interval 50, the count stays below 50
                // and no further page is requested.
                if (isLoading || trends.Count == 0 || trends.Count < interval) return;

                if (e.Item == trends[trends.Count - 1])
                {
                    page++;
                    LoadOcorrencias();
                }
            };
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as OcorrenciaItem;
            if (item == null)
                return;

            var page = new Ocorrencia(item);
            await Navigation.PushAsync(page);
            ((ListView)sender).SelectedItem = null;
        }

        public async void CloseChild()
        {
            await Navigation.PopAsync();
        }

        private async void New_Clicked(object sender, EventArgs e)
        {
            var page = new OcorrenciaCad();
            await Navigation.PushAsync(page);
        }
    }
}
