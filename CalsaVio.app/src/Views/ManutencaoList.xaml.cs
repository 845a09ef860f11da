/*
 * Shows the maintenance records of one equipment item in a searchable list that loads page by page
 * from a web service. The constructor stores the equipment and runs LoadList, which posts the
 * user's identity, the equipment id and the search text. LoadList replaces the list when page is 0
 * and appends to it otherwise. An ItemAppearing handler asks for the next page when the last row
 * scrolls into view, and typing in the search box restarts at page 0. Selecting a row opens a
 * modal detail page for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using CalsaVio.app.Models;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManutencaoList : ContentPage
    {
        public EquipamentoItem equipamento;
        /// <summary>
        /// Created on first read, so bindings and LoadList never see null.
        /// </summary>
        public ObservableCollection<ManutencaoItem> trends
        {
            get
            {
                if (_trends == null) _trends = new ObservableCollection<ManutencaoItem>();
                return _trends;
            }
        }
        private ObservableCollection<ManutencaoItem> _trends;
        
        /// <summary>
        /// Zero-based page number and page size, both sent in the request path, so page 2 with
        /// interval 50 requests /2/50/0/0.
        /// </summary>
        public int page = 0;
        public int interval = 50;
        /// <summary>
        /// Set while a request is in flight so scrolling cannot start another page load at the same
        /// time.
        /// </summary>
        private bool isLoading = false;

        public ManutencaoList(EquipamentoItem item)
        {
            InitializeComponent();

            equipamento = item;
        
            // Binding to the page itself exposes trends to the XAML list.
            BindingContext = this;
            LoadList();
            Title = item.tag;

            EquipamentosListView.ItemSelected += ListView_ItemSelected;
        }

        public async void LoadList()
        {
            using (var client = new HttpClient())
            {


                // Globals.Load and Globals.Unload bracket the request, and each exit path below
                // calls Unload.
                Globals.Load();

                string pSearch = JsonConvert.SerializeObject(new
                {
                    uid = $"{Globals.Auth.Id}",
                    eid = $"{equipamento.id}",
                    query = EquipamentoNome.Text ?? "",
                    bid = $"{Globals.Auth.Bid}",
                    code = $"{Globals.Auth.Cargo}"
                });
                HttpContent content = new StringContent(pSearch, Encoding.UTF8, "application/json");

                isLoading = true;

                List<ManutencaoItem> postItems;
                try
                {
                    string result = await(await client.PostAsync(Globals.UrlService + "/CalsaVioManutencao/List/" + page.ToString() + "/" + interval.ToString() + "/0/0", content)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    postItems = JsonConvert.DeserializeObject<List<ManutencaoItem>>(result);
                }
                catch (Exception)
                {
                    // Resetting the flag here keeps a failed request from blocking later page
                    // loads.
                    isLoading = false;
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }

                // Page 0 means a new search or a first load, so old rows are cleared; later pages
                // are appended to what is already shown.
                if (page == 0)
                {
                    try
                    {
                        trends.Clear();
                    }
                    catch (Exception)
                    {
                    }
                    ObservableCollection<ManutencaoItem> items = new ObservableCollection<ManutencaoItem>(postItems);

                    if (items.Count > 0)
                    {

                        foreach (ManutencaoItem i in items)
                        {
                            trends.Add(i);
                        }
                    }
                }
                else
                {
                    ObservableCollection<ManutencaoItem> items = new ObservableCollection<ManutencaoItem>(postItems);

                    if (items.Count > 0)
                    {
                        foreach (ManutencaoItem i in items)
                        {
                            trends.Add(i);
                        }
                    }
                }

                isLoading = false;

                Globals.Unload();
            }

            EquipamentosListView.ItemAppearing += (sender, e) =>
            {
                // Fewer rows than interval means the first page was not full, so there is nothing
                // more to fetch; 30 rows with interval 50 stops here.
                if (isLoading || trends.Count == 0 || trends.Count < interval)
                    return;

                // Only the last row appearing triggers the next page.
                if (e.Item == trends[trends.Count - 1])
                {
                    page++;
                    LoadList();
                }
            };
        }

        public void OnTextChanged1(object sender, EventArgs e)
        {
            

            // Reloads when the box is emptied or holds more than four characters, so "bomba"
            // searches but "bom" does not.
            if (string.IsNullOrEmpty(EquipamentoNome.Text) || EquipamentoNome.Text.Length > 4)
            {
                page = 0;
                LoadList();
            }
        }

        public void Buscar1_Clicked(object sender, EventArgs e)
        {
            // Toggles whether the search box is shown.
            EquipamentoNome.IsVisible = !EquipamentoNome.IsVisible;
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Get the selected maintenance item
            var item = e.SelectedItem as ManutencaoItem;

            // Was it really selected, or was the selected item cleared?
            if (item == null)
                return;

            // Passes both the record and its equipment to the detail page.
            await Navigation.PushModalAsync(new ManutencaoSnap(item, equipamento));
        }

        public async void CloseChild()
        {
            // simply pop current page.
            await Navigation.PopAsync();
        }

    }
}
