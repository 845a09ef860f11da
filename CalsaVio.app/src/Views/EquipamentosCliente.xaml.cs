/*
 * A page that lists one client's equipment from a web service and opens a maintenance list for the
 * tapped item. LoadEquipamentos posts the user, client and search text, with the page number and
 * page size in the URL, and fills the bound trends collection. Page 0 replaces the list and later
 * pages append to it. Typing in the search box resets to page 0, scrolling to the last item loads
 * the next page, and isLoading blocks scroll-triggered loads while a request is running.
 */
using Newtonsoft.Json;
using CalsaVio.app.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipamentosCliente : ContentPage
    {
        public int cliente_id;
        public int page = 0;
        private ObservableCollection<EquipamentoItem> _trends;
        /// <summary>
        /// Created on first read, so bindings and the loader share one collection that is cleared
        /// and refilled rather than replaced.
        /// </summary>
        public ObservableCollection<EquipamentoItem> trends => _trends ?? (_trends = new ObservableCollection<EquipamentoItem>());
        private bool isLoading;
        public int interval = 50;
        public EquipamentosCliente(int cliente_id)
        {
            InitializeComponent();
            this.cliente_id = cliente_id;
            // The XAML bindings resolve against this page, which is how the list reaches trends.
            BindingContext = this;
            // This is async void, so it runs only up to its first await before the constructor
            // continues.
            LoadEquipamentos();
            Title = "Equipamentos";
            EquipamentosListView.ItemSelected += ListView_ItemSelected;
        }
        public async void LoadEquipamentos()
        {
            using (HttpClient client = new HttpClient())
            {
                Globals.Load();
                String json = JsonConvert.SerializeObject(new
                {
                    uid = $"{Globals.Auth.Id}",
                    cid = cliente_id.ToString(),
                    query = EquipamentoNome.Text ?? "",
                    bid = $"{Globals.Auth.Bid}",
                    code = $"{Globals.Auth.Cargo}"
                });

                // While this is true, the ItemAppearing handler requests no further pages.
                isLoading = true;
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                List<EquipamentoItem> equipamentos;
                try
                {
                    // The URL carries page and interval, so page 2 with interval 50 asks for the
                    // third block of 50.
                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioEquipamento/List/" + page.ToString() + "/" + interval.ToString() + "/0/0", content);
                    String result = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    equipamentos = JsonConvert.DeserializeObject<List<EquipamentoItem>>(result);
                }
                catch (Exception)
                {
                    // On any failure the flag is reset and the list is left as it was, so a later
                    // load can still run.
                    isLoading = false;
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }
                // A new search starts at page 0 and replaces the list, while later pages append to
                // it.
                if (page == 0)
                {
                    try
                    {
                        trends.Clear();
                    }
                    catch (Exception)
                    {

                    }
                    ObservableCollection<EquipamentoItem> items = new ObservableCollection<EquipamentoItem>(equipamentos);
                    if (items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            trends.Add(item);
                        }
                    }
                }
                else
                {
                    ObservableCollection<EquipamentoItem> items = new ObservableCollection<EquipamentoItem>(equipamentos);
                    if (items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            trends.Add(item);
                        }
                    }
                }
                isLoading = false;
                Globals.Unload();
            }
            // The handler fetches the next page when the last loaded item scrolls into view.
            EquipamentosListView.ItemAppearing += (object sender, ItemVisibilityEventArgs e) =>
            {

                // The check uses the total count, so 50 items with interval 50 still go on to page
                // 1, while an initial 30 stop paging.
                if (isLoading || trends.Count == 0 || trends.Count < interval) return;
                // hit bottom!
                if (e.Item == trends[trends.Count - 1])
                {
                    page++;
                    LoadEquipamentos();
                }
            };
        }

        public void OnTextChanged1(object sender, System.EventArgs e)
        {
            // The list reloads for an empty box or five or more characters, so "bomba" searches
            // but "bomb" does not.
            if (EquipamentoNome.Text.Length > 4 || string.IsNullOrEmpty(EquipamentoNome.Text))
            {
                page = 0;
                LoadEquipamentos();
            }
        
        }
        public void Buscar1_Clicked(object sender, System.EventArgs e)
        {
            // Toggles the search box only and starts no load.
            EquipamentoNome.IsVisible = !EquipamentoNome.IsVisible;


        }
        private async void ListView_ItemSelected(
          object sender, SelectedItemChangedEventArgs e)
        {
            var equipamento = e.SelectedItem as EquipamentoItem;
            // Clearing the selection below raises this event again with null, which returns here.
            if (equipamento == null)
                return;
            var manutencaoListPage = new ManutencaoList(equipamento);
            await Navigation.PushAsync(manutencaoListPage);
            ((ListView)sender).SelectedItem = null;
        }
        public async void CloseChild()
        {
            await Navigation.PopAsync();
        }
    }
}
