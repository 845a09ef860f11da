/*
 * Shows one client's "other" equipment in a ListView that loads page by page from a web service
 * and can be filtered by a search field. LoadEquipamentos posts the user's auth fields, the client
 * id and the search text, then either replaces the list (page 0) or appends to it. The shared page
 * counter drives this: searching resets it to 0, and scrolling to the last item increments it.
 * Selecting an item opens a ManutencaoOutro page for that item.
 */
using CalsaVio.app.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipamentosOutros : ContentPage
    {
		public int cliente_id;
		public int page;
        /// <summary>
        /// Backing store for trends, created on first access so the getter never returns null.
        /// </summary>
        ObservableCollection<EquipamentoItem> _trends;
        public ObservableCollection<EquipamentoItem> trends
        {
            get { return this._trends ?? (this._trends = new ObservableCollection<EquipamentoItem>()); }
        }

        /// <summary>
        /// Sets how many items each request asks for, and also the minimum list size that lets
        /// scrolling fetch another page.
        /// </summary>
        public int interval = 50;
        bool isLoading;

        public EquipamentosOutros(int cliente_id)
        {
            InitializeComponent();

			this.cliente_id = cliente_id;
			// Binding to the page itself lets the XAML bind to trends.
			BindingContext = this;

            // This async void call is not awaited, so the constructor finishes before any data
            // arrives; page is 0 here, so the list is filled from scratch.
            LoadEquipamentos();
			
			Title = "Equipamentos";
            EquipamentosListView.ItemSelected += ListView_ItemSelected;
        }

        public async void LoadEquipamentos()
        {
            using (HttpClient client = new HttpClient())
            {
				Globals.Load();
				string content = JsonConvert.SerializeObject(new
				{
					uid = $"{Globals.Auth.Id}",
					cid = cliente_id.ToString(),
					query = EquipamentoNome.Text ?? "",
					bid = $"{Globals.Auth.Bid}",
					code = $"{Globals.Auth.Cargo}"
				});
                isLoading = true;
                StringContent stringContent = new StringContent(content, Encoding.UTF8, "application/json");
                List<EquipamentoItem> response;
                try
                {
                    // Page and interval become path segments, so page 2 gives
                    // ".../ListOutros/2/50/0/0"; a non-success status throws and lands in the
                    // catch below.
                    string json = await (await client.PostAsync(Globals.UrlService + "/CalsaVioEquipamento/ListOutros/" + page.ToString() + "/" + interval.ToString() + "/0/0", stringContent)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    response = JsonConvert.DeserializeObject<List<EquipamentoItem>>(json);
                }
                catch (Exception)
                {
                    // On any failure the loading flag is cleared and Globals.Unload runs before
                    // the alert, and the list keeps its current items.
                    isLoading = false;
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }

                // Page 0 replaces the list, and later pages are appended to it.
                if (page == 0)
                {
					try
                    {
						trends.Clear();
					}
					catch (Exception)
                    {

                    }
					
					ObservableCollection<EquipamentoItem> result = new ObservableCollection<EquipamentoItem>(response);

					if (result.Count > 0)
                    {
						foreach (var item in result)
                        {
							trends.Add(item);
						}
					}
					
                } else
                {
					ObservableCollection<EquipamentoItem> result = new ObservableCollection<EquipamentoItem>(response);

					if (result.Count > 0)
					{
						foreach (var item in result)
						{
							trends.Add(item);
						}
					}
				}
				
                isLoading = false;
				Globals.Unload();
			}

            EquipamentosListView.ItemAppearing += (sender, e) =>
            {
                // More pages load only once at least interval items are shown, so a first reply of
                // 30 items with interval 50 stops further paging.
                if (isLoading || trends.Count == 0 || trends.Count < interval) return;
                if (e.Item == trends[trends.Count - 1])
                {
                    page = page + 1;
                    LoadEquipamentos();
                }
            };
        }

        public void OnTextChanged1(Object sender, EventArgs e)
        {
            // Reloads from page 0 when the text is longer than 4 characters or empty, so "bomba"
            // triggers a search and "bomb" does not.
            if (EquipamentoNome.Text.Length > 4 || String.IsNullOrEmpty(EquipamentoNome.Text))
            {
				page = 0;
				LoadEquipamentos();
			}
        }

        public void Buscar1_Clicked(object sender, EventArgs e)
        {
            EquipamentoNome.IsVisible = !EquipamentoNome.IsVisible;
        }

		async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
            var item = e.SelectedItem as EquipamentoItem;

            if (item == null) return;

			// Passes the item, the client id and an empty string to the detail page.
			var manutencaoPage = new ManutencaoOutro(item, cliente_id, "");

			await Navigation.PushAsync(manutencaoPage);

            ((ListView)sender).SelectedItem = null;
		}

		public async void CloseChild()
		{
            await Navigation.PopAsync();
		}
    }
}
