/*
 * Shows a one-field message form for a given occurrence. On confirmed Save it posts the message
 * along with the user fields from Globals.Auth and the occurrence's chamado_id to
 * CalsaVioOcorrencias/SaveInteraction. It pops back on any reply other than "error". Network or
 * parse failures show the server error alert.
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
    public partial class OcorrenciaInteractionCad : ContentPage
    {
        /// <summary>
        /// The occurrence being answered, given by the caller; only its chamado_id is used, when
        /// saving.
        /// </summary>
        private OcorrenciaItem _oi;

        public FormField[] interacao_fields = new FormField[]
        {
            new FormField { field_name = "descricao", name = "Mensagem", type = "textarea" }
        };

        public CalsaVio.app.Core.Forms interacao_form = new Core.Forms();

        public OcorrenciaInteractionCad(OcorrenciaItem oi)
        {
            InitializeComponent();
            _oi = oi;
            interacao_form.CreateForm(form_grid, interacao_fields);
        }

        public async void Salvar_Clicked(object sender, EventArgs e)
        {
            if (!await this.DisplayAlert("Confirmar", "Deseja Salvar essa interação?", "Sim", "Não"))
                return;

            // Only descricao comes from the form; JObject.Add would throw on a repeated key, so
            // the four keys added below must not clash with it.
            JObject json = interacao_form.Json();
            json.Add("uid", Globals.Auth.Id);
            json.Add("code", Globals.Auth.Cargo);
            json.Add("bid", Globals.Auth.Bid);
            // The id is sent as text under "query". If _oi is null, this line throws before the
            // try block is reached.
            json.Add("query", _oi.chamado_id.ToString());

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    Globals.Load();
                    StringContent content = new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(Globals.UrlService + "CalsaVioOcorrencias/SaveInteraction/0/0/0/0", content);
                    string json_response = await response.Content.ReadAsStringAsync();

                    // A JSON string reply other than "error" means saved; anything that will not
                    // deserialize as a string falls to the catch block.
                    if (JsonConvert.DeserializeObject<string>(json_response) != "error")
                    {
                        await this.DisplayAlert("Sucesso", "Interação Salva!", "Fechar");
                        await this.Navigation.PopAsync();
                    }
                    else
                        await this.DisplayAlert("Erro", "Dados Incorretos!", "Fechar");
                    Globals.Unload();
                }
                catch (Exception)
                {
                    Globals.Unload();
                    await this.DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                }
            }
        }
    }
}
