/*
 * Shows a client's equipment list from a web service in pages of `interval` items, with a search
 * box that reloads from page zero and infinite scrolling that fetches the next page.
 * LoadEquipamentos posts the user's auth values, the client id and the search text to the list
 * endpoint. On page 0 it replaces the shared `trends` collection; on later pages it appends to it.
 * The `page` and `isLoading` fields are shared by the loader, the search handler and the scroll
 * handler. Selecting an item opens a Manutencao page for it.
 */
using CalsaVio.app.Models;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp.Views.Forms;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using System.Linq;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Equipamentos : ContentPage
    {

        public int cliente_id = 0;
        public int page = 0;
        private ObservableCollection<EquipamentoItem> _trends;
        /// <summary>
        /// Created on first access, so the list binding and the loader never see a null collection.
        /// </summary>
        public ObservableCollection<EquipamentoItem> trends => _trends ?? (_trends = new ObservableCollection<EquipamentoItem>());
        private bool isLoading;
        public int interval = 50;

        public Equipamentos(int cliente_id)
        {
            InitializeComponent();

            this.cliente_id = cliente_id;
            BindingContext = this;

            LoadEquipamentos();

            Title = "Equipamentos";

            EquipamentosListView.ItemSelected += ListView_ItemSelected;
        }

        public async void LoadEquipamentos()
        {
            using (var client = new HttpClient())
            {

                Globals.Load();
                // JsonConvert.ToString quotes and escapes the search text, so a name containing a
                // double quote still yields valid JSON; null text is sent as an empty query.
                var jsonData = "{\"uid\":\"" + Globals.Auth.Id + "\", \"cid\":\"" + cliente_id.ToString() + "\", \"query\":" + JsonConvert.ToString(EquipamentoNome.Text ?? "") + ", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";
                isLoading = true;

                // The path carries the page index and page size; for example, page 2 with interval
                // 50 gives .../List/2/50/0/0.
                string url = Globals.UrlService + "/CalsaVioEquipamento/List/" + page.ToString() + "/" + interval.ToString() + "/0/0";

                var contentData = new StringContent(jsonData, Encoding.UTF8, "application/json");

                List<EquipamentoItem> response;
                try
                {
                    HttpResponseMessage respostaData = await client.PostAsync(url, contentData);
                    // EnsureSuccessStatusCode throws on a non-success status, so server errors
                    // reach the same catch as network and JSON failures.
                    var responsestring = await respostaData.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    response = JsonConvert.DeserializeObject<List<EquipamentoItem>>(responsestring);
                }
                catch (Exception)
                {
                    // Clears the flag so the scroll handler can request again, and pairs with the
                    // Globals.Load call above.
                    isLoading = false;
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }

                // Page 0 means a fresh search, so old results are removed first; other pages are
                // appended.
                if (page == 0)
                {
                    try
                    {
                        trends.Clear();
                    }
                    catch (Exception)
                    {
                    }

                    var oc = new ObservableCollection<EquipamentoItem>(response);
                    if (oc.Count > 0)
                    {
                        foreach (var p in oc)
                        {
                            trends.Add(p);
                        }
                    }
                }
                else
                {
                    ObservableCollection<EquipamentoItem> oc = new ObservableCollection<EquipamentoItem>(response);

                    if (oc.Count > 0)
                    {
                        foreach (var p in oc)
                        {
                            trends.Add(p);
                        }
                    }

                }

                isLoading = false;

                Globals.Unload();
            }

            //Add infinite scrolling
            EquipamentosListView.ItemAppearing += (sender, e) =>
            {
                // Skips paging while a request is running, or when fewer than `interval` items
                // exist. For example, 30 items with interval 50 means there is no further page.
                if (isLoading || trends.Count == 0 || trends.Count < interval)
                {
                    return;
                }
                else
                    if (e.Item == trends[trends.Count - 1])
                {
                    // The next page is requested only when the last loaded item scrolls into view.
                    page++;
                    LoadEquipamentos();
                }
            };
        }

        public void OnTextChanged1(object sender, EventArgs e)
        {
            // Reloads only when the box is cleared or the text is longer than 4 characters.
            // Queries of 1 to 4 characters send no request.
            if (String.IsNullOrEmpty(EquipamentoNome.Text) || EquipamentoNome.Text.Length > 4)
            {
                page = 0;

                LoadEquipamentos();
            }
        }

        public void Buscar1_Clicked(object sender, EventArgs e)
        {
            // Only toggles visibility; the current text and its filter stay in effect.
            EquipamentoNome.IsVisible = !EquipamentoNome.IsVisible;
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {


            var item = e.SelectedItem as EquipamentoItem;
            // Clearing the selection below raises this event again with null, which this check
            // ignores.
            if (item == null)
                return;

            // The selection is cleared after the push, so the same row can be tapped again on
            // return.
            var itemsPage = new Manutencao(item, cliente_id);
            await Navigation.PushAsync(itemsPage);

            // Manually deselect item.
            ((ListView)sender).SelectedItem = null;
        }

        public async void CloseChild()
        {
            // Removes the top page from this page's navigation stack.
            await Navigation.PopAsync();
        }

    }
}
