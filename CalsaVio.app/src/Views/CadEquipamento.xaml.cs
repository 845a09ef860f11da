/*
 * Shows a form for registering a piece of equipment for one client, and sends it to the server.
 * The constructor defines the form's fields and passes them to a shared Forms helper, which builds
 * the form into the page's grid. Speech-to-text messages are passed to that same helper's Update.
 * When the user taps save, the page confirms, reads the helper's values as JSON, adds the client
 * and auth data, checks that a model was chosen, POSTs the data, and reports the result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalsaVio.app.Core;
using CalsaVio.app.Models;
using System;
using System.Net.Http;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadEquipamento : ContentPage
    {
        /// <summary>
        /// CreateForm builds this helper into the grid, and Json and Update later act on the same
        /// instance, so it must be the one created here.
        /// </summary>
        public Forms cad_equipamento_form = new Forms();
        public FormField[] cad_equipamento_fields;
        /// <summary>
        /// Sent to the server as "cid" on save, and embedded in the Filial dropdown's post body.
        /// </summary>
        public int cliente_id;

        /// <summary>
        /// Remains null if DependencyService.Get throws, because that exception is swallowed below.
        /// </summary>
        private ISpeechToText _speechRecognitionInstance;
        public CadEquipamento(int cliente_id)
        {
            InitializeComponent();
            this.cliente_id = cliente_id;
            // The order of this array is the order passed to CreateForm. Dropdowns carry a Source
            // URL and a SourcePost body. For example, cliente_id 42 gives the Filial body
            // {cliente_id:"42"}.
            cad_equipamento_fields = new FormField[]{
                    new FormField()
                    {
                        field_name = "modelo",
                        name = "Modelo",
                        type = "dropdown",
                        Source = Globals.Url + "json/modelos.json",
                        SourcePost = "",
                    },
                    new FormField()
                    {
                        field_name = "marca",
                        name = "Marca",
                        type = "text",
                    },

                    new FormField()
                    {
                        field_name = "capacidade",
                        name = "Capacidade",
                        type = "text",
                    },
                    new FormField()
                    {
                        field_name = "local",
                        name = "Local",
                        type = "text",
                    },
                    new FormField()
                    {
                        field_name = "modelo_evaporadora",
                        name = "Modelo Evaporadora",
                        type = "text",
                    },
                    new FormField()
                    {
                        field_name = "numero_evaporadora",
                        name = "Nº de Série Evaporadora",
                        type = "text",
                    },

                    new FormField()
                    {
                        field_name = "modelo_condensadora",
                        name = "Modelo Condensadora",
                        type = "text",
                    },
                    new FormField()
                    {
                        field_name = "numero_condensadora",
                        name = "Nº de Série Condensadora",
                        type = "text",
                    },
                    new FormField()
                    {
                        field_name = "gas_usado",
                        name = "Gas Usado",
                        type = "text",
                    },
                    new FormField()
                    {
                        field_name = "tensao",
                        name = "Tensão",
                        type = "text",
                    },
                    new FormField()
                    {
                        field_name = "endereco_id",
                        name = "Filial",
                        type = "dropdown",
                        Source = Globals.UrlService + "CalsaVioEquipamento/Filiais/0/0/0/0",
                        SourcePost = "{cliente_id:\""+cliente_id.ToString()+"\"}",
                    },
                };
            // Lets the XAML bind to this page's public fields.
            BindingContext = this;
            Title = "Cadastrar Equipamento";
            // Must run after the field array is assigned, since it receives that array.
            cad_equipamento_form.CreateForm(cad_equipamento_grid, cad_equipamento_fields);

            try
            {
                _speechRecognitionInstance = DependencyService.Get<ISpeechToText>();
            }
            catch (Exception ex)
            {

            }

            // Recognized text on "STT" reaches the form whether the sender is registered as
            // ISpeechToText or as IMessageSender. The "Final" subscription does nothing with its
            // message.
            MessagingCenter.Subscribe<ISpeechToText, string>(this, "STT", (sender, args) => {
                SpeechToTextFinalResultReceived(args);
            });
            MessagingCenter.Subscribe<ISpeechToText>(this, "Final", (sender) => {
            });
            MessagingCenter.Subscribe<IMessageSender, string>(this, "STT", (sender, args) =>
            {
                SpeechToTextFinalResultReceived(args);
            });

        }

        /// <summary>
        /// This is an async void event handler, so exceptions thrown outside the try block are not
        /// caught here.
        /// </summary>
        public async void Salvar_Clicked(object sender, EventArgs e)
        {
            var confirm = await DisplayAlert("Confirmar", "Deseja Salvar esse Equipamento?", "Sim", "Não");
            if (!confirm) return;
            string json = "";
            // JObject.Add throws if the property already exists, so the form's JSON must not
            // already contain cid, code or bid.
            JObject equipamento_json = cad_equipamento_form.Json();
            equipamento_json.Add("cid", cliente_id);
            equipamento_json.Add("code", Globals.Auth.Cargo);
            equipamento_json.Add("bid", Globals.Auth.Bid);
            json = JsonConvert.SerializeObject(equipamento_json);
            // Only the modelo value is checked, so the other fields may be sent empty.
            if (string.IsNullOrEmpty(equipamento_json["modelo"].ToString()))
            {
                await DisplayAlert("Erro", "Preencha Todos os Campos!", "Fechar");
                return;
            }
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // Load is paired with Unload on both the success path and the exception path
                    // below.
                    Globals.Load();
                    var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(Globals.UrlService + "CalsaVioCadEquipamento", stringContent);
                    // The body is read as a JSON string. Any value other than "error" counts as
                    // success, and the HTTP status code is not checked. For example, a body of
                    // "\"ok\"" shows success and closes the page.
                    if (JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync()).ToString() != "error")
                    {
                        await DisplayAlert("Sucesso", "Equipamento Salvo!", "Fechar");
                        // Returns to the previous page only after a successful save. After an
                        // error the user stays here to correct the form.
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Erro", "Dados Incorretos!", "Fechar");
                    }
                    Globals.Unload();

                }
                catch (Exception er)
                {
                    // Runs when the request, the deserialization or the navigation throws, so
                    // Unload still happens.
                    Globals.Unload();
                    await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                }
            }
        }
        void SpeechToTextFinalResultReceived(string args)
        {
            // Passes the raw recognized text to the form helper, which decides what to do with it.
            cad_equipamento_form.Update(args);
        }
    }
}
