/*
 * Shows a form for requesting a client transfer, prefilled with the signed-in user's name and a
 * message naming the client. On confirmation it posts the form data, plus user and client
 * identifiers, as JSON to the service. The constructor builds the form in transferencia_grid from
 * transferencia_fields before FillMessage writes into it. Inside the try block, every outcome
 * calls Globals.Unload to pair with Globals.Load.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalsaVio.app.Core;
using CalsaVio.app.Models;
using System;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Transferencia : ContentPage
    {
        ClienteFull cliente;

        public FormField[] transferencia_fields = new FormField[]
        {
            new FormField { field_name = "nome", name = "Nome", type = "text" },
            new FormField { field_name = "mensagem", name = "Mensagem", type = "textarea" }
        };

        public CalsaVio.app.Core.Forms transferencia_form = new Core.Forms();

        public Transferencia(ClienteFull cliente)
        {
            InitializeComponent();

            // The page binds to itself, so XAML bindings resolve against its public members.
            this.BindingContext = this;
            this.cliente = cliente;
            this.Title = "Solicitação de Transferência de Cliente";

            transferencia_form.CreateForm(transferencia_grid, transferencia_fields);
            FillMessage();
        }

        public void FillMessage()
        {
            transferencia_form.SetEntryValue("nome", Globals.Auth.Nome);
            // For a client with nome "Ana", cidadeTxt "Recife" and uf "PE", the editor reads
            // "Solicitação de Transferência do Cliente: Ana Recife-PE".
            transferencia_form.SetEditorValue("mensagem", "Solicitação de Transferência do Cliente: " + cliente.nome + " " + cliente.cidadeTxt + "-" + cliente.uf);
        }

        public async void Salvar_Clicked(object sender, EventArgs e)
        {
            if (!await this.DisplayAlert("Confirmar", "Deseja enviar a solicitação?", "Sim", "Não"))
                return;

            string result = "";
            JObject json = transferencia_form.Json();
            // The request sends an empty id alongside the user's Cargo as code, the user's Bid,
            // and the client id.
            json.Add("id", "");
            json.Add("code", Globals.Auth.Cargo);
            json.Add("bid", Globals.Auth.Bid);
            json.Add("cid", cliente.id);

            result = JsonConvert.SerializeObject(json);

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    Globals.Load();

                    StringContent contentApiObj = new StringContent(result, Encoding.UTF8, "application/json");
                    HttpResponseMessage responseApiObj = await client.PostAsync(Globals.UrlService + "CalsaVioCliente/Transferencia/0/0/0/0", contentApiObj);
                    string json_response = await responseApiObj.Content.ReadAsStringAsync();

                    // The body must be a JSON string; any value other than "error" counts as
                    // success. A non-string or null body throws and lands in the catch as a server
                    // error.
                    if (JsonConvert.DeserializeObject<string>(json_response).ToString() != "error")
                    {
                        await this.DisplayAlert("Sucesso", "Solicitação Enviada!", "Fechar");
                        // The page is popped before Unload runs; if PopAsync throws, the catch
                        // still calls Unload.
                        await this.Navigation.PopAsync();

                        Globals.Unload();
                    }
                    else
                    {
                        await this.DisplayAlert("Erro", "Dados Incorretos!", "Fechar");
                        Globals.Unload();
                    }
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
