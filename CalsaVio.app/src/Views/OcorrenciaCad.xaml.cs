/*
 * Builds an occurrence form into form_grid with three fields: equipment tag, category dropdown and
 * description. When Save is pressed and the user confirms, it posts the form's JSON together with
 * the id, Cargo and Bid from Globals.Auth to the CalsaVioOcorrencias/Save endpoint. On success it
 * pops the page; otherwise it shows an error alert. Globals.Load and Globals.Unload bracket the
 * request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalsaVio.app.Models;
using System;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OcorrenciaCad : ContentPage
    {
        /// <summary>
        /// The Source and SourcePost strings are built from Globals.UrlService and Globals.Auth.Bid
        /// when the page instance is created, so Globals.Auth must already be set by then, and
        /// later changes to either value do not reach this form.
        /// </summary>
        public FormField[] ocorrencia_fields = new FormField[]
        {
            new FormField { field_name = "tag", name = "Tag do Equipamento", type = "text" },
            new FormField { field_name = "categoria_id", name = "Categoria", type = "dropdown", Source = Globals.UrlService + "CalsaVioOcorrencias/Categorias/0/0/0/0", SourcePost = "{bid:\"" + Globals.Auth.Bid + "\"}" },
            new FormField { field_name = "descricao", name = "Descrição", type = "textarea" }
        };

        public CalsaVio.app.Core.Forms ocorrencia_form = new Core.Forms();

        public OcorrenciaCad()
        {
            InitializeComponent();
            // Runs after InitializeComponent because form_grid is the grid declared in the page's
            // XAML.
            ocorrencia_form.CreateForm(form_grid, ocorrencia_fields);
        }

        public async void Salvar_Clicked(object sender, EventArgs e)
        {
            if (!await this.DisplayAlert("Confirmar", "Deseja Salvar essa ocorrência?", "Sim", "Não"))
                return;

            // The form's values come keyed by each field_name. JObject.Add throws if a key is
            // already present, so no form field may be named uid, code or bid.
            JObject json = ocorrencia_form.Json();
            json.Add("uid", Globals.Auth.Id);
            json.Add("code", Globals.Auth.Cargo);
            json.Add("bid", Globals.Auth.Bid);

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    Globals.Load();
                    StringContent content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(Globals.UrlService + "CalsaVioOcorrencias/Save/0/0/0/0", content);
                    string json_response = await response.Content.ReadAsStringAsync();

                    // The body is read as a JSON string. Any value other than "error" counts as
                    // success. A reply that is not a JSON string fails to deserialize and ends in
                    // the catch block with the server error alert.
                    if (JsonConvert.DeserializeObject<string>(json_response) != "error")
                    {
                        await this.DisplayAlert("Sucesso", "Ocorrência Cadastrada!", "Fechar");
                        await this.Navigation.PopAsync();
                    }
                    else
                        await this.DisplayAlert("Erro", "Dados Incorretos!", "Fechar");
                    Globals.Unload();
                }
                catch (Exception)
                {
                    // Unload is called on both the normal path and the failure path, so each Load
                    // is matched by exactly one Unload.
                    Globals.Unload();
                    await this.DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                }
            }
        }
    }
}
