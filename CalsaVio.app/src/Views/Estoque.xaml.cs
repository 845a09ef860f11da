/*
 * Shows one stock item's details on a page. The constructor decides from the tag whether the item
 * is a product or a supply. LoadEstoque then posts the user's identity and the tag to the stock
 * service and deserializes the reply into the matching model. It fills grid1 with label rows
 * through VField, which uses the shared counter c to pick the next row. The estoque_id taken from
 * the loaded item and the product/supply flag are handed to the photo upload page when the photo
 * button is clicked.
 */
using System;
using System.Net.Http;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;


using CalsaVio.app.Models;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Estoque : ContentPage
    {
        public EstoqueProduto produto;
        public EstoqueInsumo insumo;

        public string tag = "";
        public bool isProduto = true;

        public string foto = "";
        public string estoque_id = "";
        public int c;

        public Estoque(string tag)
        {
            this.tag = tag;
            // An empty tag counts as a product, and so does a tag whose first character is "P";
            // anything else is a supply. For example, "P12" gives a product and "I7" a supply.
            isProduto = String.IsNullOrEmpty(tag) || tag.Substring(0, 1) == "P";

            BindingContext = this;
            InitializeComponent();

            if (!String.IsNullOrEmpty(tag)) { 
                // Loading runs only when a tag is given. LoadEstoque is async void, so the
                // constructor returns without waiting for it.
                LoadEstoque();
            }
        }

        public async void LoadEstoque()
        {
            using (var client = new HttpClient())
            {
                Globals.Load();
                // The body carries the user id, the tag, Bid, and Cargo, which is sent under the
                // key "code".
                StringContent content = new StringContent("{\"uid\":\"" + Globals.Auth.Id + "\", \"tag\":\"" + this.tag + "\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}", Encoding.UTF8, "application/json");
                string json;
                try
                {
                    // The isProduto flag picks the ProdutoByTag or InsumoByTag route.
                    var response = await client.PostAsync(Globals.UrlService + "CalsaVioEstoqueV2/" + (isProduto ? "ProdutoByTag" : "InsumoByTag") + "/0/0/0/0", content);
                    // EnsureSuccessStatusCode throws on a non-success status, so server errors and
                    // network failures both reach the same catch and the same alert.
                    json = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    // Globals.Unload is called on this failure path as well as after the fields
                    // are drawn, so every path that passes Globals.Load also reaches Unload.
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                    return;
                }

                if (isProduto)
                {
                    this.produto = JsonConvert.DeserializeObject<EstoqueProduto>(json);

                    // Removes labels left from an earlier load before new ones are added.
                    grid1.Children.Clear();
                    if (!String.IsNullOrEmpty(produto.foto))
                    {
                        // The foto field is a file name appended to a fixed storage base URL. The
                        // upload button is shown only when there is no photo.
                        foto = "https://storage.googleapis.com/calrito_cdn/fotos/" + produto.foto;

                        BtnPhoto.IsVisible = false;
                        ImagePic.Source = new UriImageSource { Uri = new Uri(foto) };
                    }
                    else
                    {
                        BtnPhoto.IsVisible = true;
                    }

                    this.estoque_id = produto.estoque_id;
                    // Each field is a bold caption followed by its value. VField skips empty
                    // values, so a missing value leaves only its caption.
                    VField("Nome do Produto:", true); VField(produto.nome);
                    VField("Tag:", true); VField(produto.tag);
                    VField("Categoria:", true); VField(produto.categoria);
                    VField("Fabricante", true); VField(produto.fabricante);
                    VField("Quantidade Atual", true); VField(produto.qtd);
                    VField("Quantidade Mínima", true); VField(produto.qtd_min);
                    Globals.Unload();

                    // An empty name is treated as "not found": the alert is shown and the page is
                    // popped, after the grid has already been filled.
                    if (String.IsNullOrEmpty(produto.nome)) {
                        await DisplayAlert("Erro", "Produto não encontrado", "Fechar");
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    this.insumo = JsonConvert.DeserializeObject<EstoqueInsumo>(json);

                    grid1.Children.Clear();
                    if (!String.IsNullOrEmpty(insumo.foto))
                    {
                        foto = "https://storage.googleapis.com/calrito_cdn/fotos/" + insumo.foto;

                        ImagePic.Source = new UriImageSource { Uri = new Uri(foto) };
                        BtnPhoto.IsVisible = false;
                    }
                    else
                    {
                        BtnPhoto.IsVisible = true;
                    }

                    this.estoque_id = insumo.estoque_id;
                    VField("Nome do Insumo:", true); VField(insumo.nome);
                    VField("Tag:", true); VField(insumo.tag);
                    VField("Categoria:", true); VField(insumo.categoria);
                    VField("Quantidade Atual", true); VField(insumo.qtd);
                    VField("Quantidade Mínima", true); VField(insumo.qtd_min);
                    Globals.Unload();

                    if (String.IsNullOrEmpty(insumo.nome)) {
                        await DisplayAlert("Erro", "Insumo não encontrado", "Fechar");
                        await Navigation.PopAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Adds an 18-high row and a label in column 1, row c, then increments c; null or empty
        /// text adds nothing. For example, after three labels c is 3, so the next label goes in row
        /// 3.
        /// </summary>
        public void VField(string t, bool bold = false){
            if (!String.IsNullOrEmpty(t))
            {
                grid1.RowDefinitions.Add(new RowDefinition { Height = 18 });
                
                grid1.Children.Add(new Label {
                    Text = t,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                    FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None,
                    TextColor = Color.Black
                }, 1, c);

                c++;
            }
        }

        public async void Picture1_Clicked(object sender, EventArgs e)
        {
            // Passes "0" for a product and "1" for a supply, with the estoque_id from the last
            // load, which stays "" if nothing was loaded.
            await Navigation.PushModalAsync(new UploadFotoEstoque(this.estoque_id, this.isProduto ? "0" : "1"));
        }
    }
}
