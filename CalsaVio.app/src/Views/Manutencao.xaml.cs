/*
 * Lets a user record one of four maintenance reports for one equipment item and client:
 * preventive, corrective, washing or damage, one per tab. The constructor builds each tab's
 * controls from a FormField array through its own Forms instance. It also routes speech-to-text
 * messages into the form of the visible tab and watches the corrective form's checkboxes.
 * Salvar_Clicked picks the form by the current tab's title, adds client, equipment and
 * Globals.Auth values to that form's JSON, and posts it to one of three endpoints. Photo uploads
 * collect server responses in fotos and Globals.Fotos, and the latter is sent with the preventive
 * and corrective reports.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using CalsaVio.app.Core;
using CalsaVio.app.Models;
using CalsaVio.app.Models.Components;
using CalsaVio.app.Models.Views;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Manutencao : TabbedPage
    {
        /// <summary>
        /// Its id is sent as "eid" in every saved payload.
        /// </summary>
        public EquipamentoItem equipamento;
        /// <summary>
        /// Sent as "cid" in every saved payload.
        /// </summary>
        public int cliente_id;
        /// <summary>
        /// Passed to preventiva_form.CreateForm in the constructor. Entries of type "title" have an
        /// empty field_name, while each input has a short field_name. ChkAction identifies a
        /// control by comparing that same property, so field_name values must stay unique within an
        /// array.
        /// </summary>
        public FormField[] preventiva_fields = new FormField[]
        {
            new FormField{ field_name = "", name = "Sepentina - Condição", type = "title" },
            new FormField{ field_name = "s1", name = "Limpa", type = "checkbox" },
            new FormField{ field_name = "s2", name = "Suja", type = "checkbox" },
            new FormField{ field_name = "s3", name = "Com Danos", type = "checkbox" },
            new FormField{ field_name = "s4", name = "Sem Danos", type = "checkbox" },
            new FormField{ field_name = "", name = "Turbina/Rotor - Condição", type = "title" },
            new FormField{ field_name = "t1", name = "Limpa", type = "checkbox" },
            new FormField{ field_name = "t2", name = "Suja", type = "checkbox" },
            new FormField{ field_name = "t3", name = "Fazendo Barulho", type = "checkbox" },
            new FormField{ field_name = "t4", name = "Normal", type = "checkbox" },
            new FormField{ field_name = "", name = "Bandeja - Condição", type = "title" },
            new FormField{ field_name = "b1", name = "Limpa", type = "checkbox" },
            new FormField{ field_name = "b2", name = "Suja", type = "checkbox" },
            new FormField{ field_name = "b3", name = "Nível", type = "checkbox" },
            new FormField{ field_name = "b4", name = "Dreno Entupido", type = "checkbox" },
            new FormField{ field_name = "b5", name = "Normal", type = "checkbox" },
            new FormField{ field_name = "", name = "Filtros - Condição", type = "title" },
            new FormField{ field_name = "f1", name = "Limpa", type = "checkbox" },
            new FormField{ field_name = "f2", name = "Suja", type = "checkbox" },
            new FormField{ field_name = "f3", name = "Quebrado", type = "checkbox" },
            new FormField{ field_name = "f4", name = "Precisa Substituir", type = "checkbox" },
            new FormField{ field_name = "f5", name = "Normal", type = "checkbox" },
            new FormField{ field_name = "", name = "Carenagem - Condição", type = "title" },
            new FormField{ field_name = "c1", name = "Limpa", type = "checkbox" },
            new FormField{ field_name = "c2", name = "Suja", type = "checkbox" },
            new FormField{ field_name = "c3", name = "Quebrada", type = "checkbox" },
            new FormField{ field_name = "", name = "Condensadora - Condição", type = "title" },
            new FormField{ field_name = "d1", name = "Limpa", type = "checkbox" },
            new FormField{ field_name = "d2", name = "Suja", type = "checkbox" },
            new FormField{ field_name = "d3", name = "Realizada Limpeza", type = "checkbox" },
            new FormField{ field_name = "descricao", name = "Informações Adicionais [Mic]", type = "textarea" }
        };
        /// <summary>
        /// The last entry, "have_sub", is the checkbox that ChkAction reacts to by showing or
        /// clearing the parts rows held in pecas.
        /// </summary>
        public FormField[] corretiva_fields = new FormField[]
        {
            new FormField{ field_name = "data", name = "Data", type = "datepicker" },
            new FormField{ field_name = "", name = "Local do Problema", type = "title" },
            new FormField{ field_name = "l1", name = "Serpentina", type = "checkbox" },
            new FormField{ field_name = "l2", name = "Turnina/Rotor", type = "checkbox" },
            new FormField{ field_name = "l3", name = "Bandeja", type = "checkbox" },
            new FormField{ field_name = "l4", name = "Filtros", type = "checkbox" },
            new FormField{ field_name = "l5", name = "Carenagem", type = "checkbox" },
            new FormField{ field_name = "l6", name = "Condensadora", type = "checkbox" },
            new FormField{ field_name = "descricao", name = "Descricao do problema [Mic]", type = "textarea"},
            new FormField{ field_name = "have_sub", name = "Houve substituição de peças", type = "checkbox" }
        };
        /// <summary>
        /// Source is a JSON array string for the radiogroup: two options with values "1" and "2",
        /// with the first one preselected.
        /// </summary>
        public FormField[] lavagem_fields = new FormField[]
        {
            new FormField{ field_name = "tipo", name = "Tipo", type="radiogroup", Source="[{ \"key\": \"Evaporadora\", \"value\": \"1\", \"selected\": true, \"space\": 135}, { \"key\": \"Condensadora\", \"value\": \"2\", \"selected\": false, \"space\": 50}]" },
            new FormField{ field_name = "data_lavagem", name = "Data", type="datepicker" },
            new FormField{ field_name = "info", name = "Mais informações [Mic]", type="textarea" }
        };
        /// <summary>
        /// Reuses the same two-option radiogroup Source as lavagem_fields, but has no date field.
        /// </summary>
        public FormField[] dano_fields = new FormField[]
        {
            new FormField{ field_name = "tipo", name = "Tipo", type="radiogroup", Source="[{ \"key\": \"Evaporadora\", \"value\": \"1\", \"selected\": true, \"space\": 135}, { \"key\": \"Condensadora\", \"value\": \"2\", \"selected\": false, \"space\": 50}]" },
            new FormField{ field_name = "info", name = "Mais informações [Mic]", type="textarea" }
        };

        /// <summary>
        /// There is one Forms instance per tab. Each is filled by CreateForm in the constructor,
        /// receives dictated text through Update, and is read back by Json() when saving.
        /// </summary>
        public Forms preventiva_form = new Forms();
        public Forms corretiva_form = new Forms();
        public Forms lavagem_form = new Forms();
        public Forms dano_form = new Forms();
        /// <summary>
        /// Parts rows are added to corretiva_form by Add_Clicked and ChkAction and cleared by
        /// ChkAction. Salvar_Clicked later reads them back as the "pecas" array of the corrective
        /// JSON.
        /// </summary>
        public Pecas pecas = new Pecas();
        /// <summary>
        /// Holds this page's upload responses, and its count enforces the three-photo limit. The
        /// payload itself is built from Globals.Fotos, which Picture_Clicked fills alongside it.
        /// </summary>
        public List<string> fotos = new List<string>();
        /// <summary>
        /// Stays null if the dependency lookup in the constructor throws.
        /// </summary>
        private ISpeechToText _speechRecognitionInstance;

        public Manutencao(EquipamentoItem equipamento, int cliente_id)
        {
            InitializeComponent();
            
            // Both lists are emptied so that photos uploaded on an earlier page are not joined
            // into this page's "photos" field, since Globals.Fotos outlives the page.
            this.fotos.Clear();
            Globals.Fotos.Clear();

            // Both photo buttons are shown only when PhotoPermission is exactly "1". Otherwise
            // they keep the visibility set in XAML.
            if (Globals.Auth.PhotoPermission == "1")
            {
                BtnPhoto.IsVisible = true;
            }

            if (Globals.Auth.PhotoPermission == "1")
            {
                BtnPhoto1.IsVisible = true;
            }

            // Pins BtnPhoto1 80 units from the right edge and 152 from the bottom of rlCorretiva.
            // For example, a 400 by 700 parent places it at X 320, Y 548. ChkAction re-adds it at
            // Height - 222 when the parts section opens and back at Height - 152 when it closes.
            rlCorretiva.Children.Add(
                    BtnPhoto1,
                    Constraint.RelativeToParent((parent) => {
                        return parent.Width - 80;
                    }),
                    Constraint.RelativeToParent((parent) => {
                        return parent.Height - 152;
                    }),
                    null,
                    null
                    );

            this.equipamento = equipamento;
            this.cliente_id = cliente_id;
            
            // Lets XAML bindings resolve against the page's public fields.
            BindingContext = this;
            Title = "Manutencão";

            // Each form builds its controls into the grid of the same tab declared in XAML. This
            // must happen before any Update, Json or CheckChange use.
            preventiva_form.CreateForm(preventiva_grid, preventiva_fields);
            corretiva_form.CreateForm(corretiva_grid, corretiva_fields);
            lavagem_form.CreateForm(lavagem_grid, lavagem_fields);
            dano_form.CreateForm(danos_grid, dano_fields);

            #region Inicializar Speech to Text
            try
            {
                // The lookup is wrapped so that a platform without this service still opens the
                // page.
                _speechRecognitionInstance = DependencyService.Get<ISpeechToText>();
            }catch(Exception e)
            {

            }
            // Text from "STT" messages sent by ISpeechToText or by IMessageSender goes to the same
            // handler. The "Final" subscription below takes no action.
            MessagingCenter.Subscribe<ISpeechToText, string>(this, "STT", (sender, args) =>
            {  
                SpeechToTextFinalResultReceived(args);
            });

            MessagingCenter.Subscribe<ISpeechToText>(this, "Final", (sender) =>
            {    
            });
            MessagingCenter.Subscribe<IMessageSender, string>(this, "STT", (sender, args) =>
            {  
                SpeechToTextFinalResultReceived(args);
            });
            #endregion

            // Only corrective-form checkbox changes are observed. ChkAction ignores every field
            // except "have_sub".
            corretiva_form.CheckChange += ChkAction;
        }

        /// <summary>
        /// Chooses the target form by comparing CurrentPage.Title with fixed strings, so these must
        /// match the XAML tab titles exactly. Any title that matches none of the first three,
        /// including "Corretiva", falls through to corretiva_form.
        /// </summary>
        void SpeechToTextFinalResultReceived(string args)
        {
            if (CurrentPage.Title == "Lavagem")
            {
                lavagem_form.Update(args);
            }else if(CurrentPage.Title == "Danos")
            {
                dano_form.Update(args);
            }else if(CurrentPage.Title == "Preventiv")
            {
                preventiva_form.Update(args);
            }else
            {
                corretiva_form.Update(args);
            }
        }

        /// <summary>
        /// Asks for confirmation, builds the JSON for the visible tab, then posts it and pops the
        /// page if the server does not answer "error".
        /// </summary>
        public async void Salvar_Clicked(object sender, EventArgs e)
        {
            bool res = await DisplayAlert("Confirmar", "Deseja Salvar essa manutenção?", "Sim", "Não");

            if (!res)
            {
                return; //cancela
            }
            // If the tab title matches no branch, jsonString stays empty and the final else below
            // still posts it to the general endpoint.
            string jsonString = ""; 
            if (CurrentPage.Title == "Preventiv")
            {
                JObject json = this.preventiva_form.Json();
                json.Add("id", ""); //0 pq é uma adição
                json.Add("cid", this.cliente_id);
                json.Add("code", Globals.Auth.Cargo);
                json.Add("bid", Globals.Auth.Bid);
                json.Add("eid", this.equipamento.id);
                // Preventive and corrective reports share one endpoint, so tipo 0 or 1 is what
                // tells them apart there.
                json.Add("tipo", 0);
                // The upload responses are joined with commas, so "a", "b" and "c" become "a,b,c".
                // An empty list gives "".
                json.Add("photos", String.Join(",", Globals.Fotos));
                jsonString = JsonConvert.SerializeObject(json);
            }
            else if (CurrentPage.Title == "Corretiva")
            {
                JObject json = this.corretiva_form.Json();
                json.Add("id", ""); //0 pq é uma adição
                json.Add("cid", this.cliente_id);
                json.Add("code", Globals.Auth.Cargo);
                json.Add("bid", Globals.Auth.Bid);
                json.Add("eid", this.equipamento.id);
                json.Add("tipo", 1);
                json.Add("photos", String.Join(",", Globals.Fotos));

                // Every part row must have a non-empty "peca". If "pecas" is missing or shaped
                // differently, the exception is caught and the save continues without this check.
                try
                {
                    JArray _pecas = json.GetValue("pecas").ToObject<JArray>();
                    foreach (JToken _peca in _pecas)
                    {
                        if (String.IsNullOrEmpty(_peca.ToObject<JObject>().GetValue("peca").ToObject<string>())){
                            await DisplayAlert("Erro", "O nome da peça não pode ficar em branco!", "Fechar");
                            // Returning here skips the post and leaves the page open for
                            // correction.
                            return; //cancela
                        }
                    }
                    
                }
                catch(Exception error) { }

                jsonString = JsonConvert.SerializeObject(json);
            }else if(CurrentPage.Title == "Lavagem")
            {
                // The washing and damage payloads carry neither "tipo" nor "photos", because each
                // goes to its own endpoint.
                JObject json = this.lavagem_form.Json();
                json.Add("id", ""); //0 pq é uma adição
                json.Add("cid", this.cliente_id);
                json.Add("code", Globals.Auth.Cargo);
                json.Add("bid", Globals.Auth.Bid);
                json.Add("eid", this.equipamento.id);
                jsonString = JsonConvert.SerializeObject(json);
            }else if (CurrentPage.Title == "Danos")
            {
                JObject json = this.dano_form.Json();
                json.Add("id", ""); //0 pq é uma adição
                json.Add("cid", this.cliente_id);
                json.Add("code", Globals.Auth.Cargo);
                json.Add("bid", Globals.Auth.Bid);
                json.Add("eid", this.equipamento.id);
                jsonString = JsonConvert.SerializeObject(json);
            }

            // One HttpClient is created per save and disposed when this block ends.
            using (HttpClient client = new HttpClient())
            {
                if(CurrentPage.Title == "Lavagem")
                {
                    try
                    {
                        Globals.Load();
                        var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                        // The body is read as a JSON string. The literal "error" means rejection,
                        // and any other string counts as success.
                        String serializedresult = await (await client.PostAsync(Globals.UrlService + "/CalsaVioManutencao/SaveLavagem/0/0/0/0", content)).Content.ReadAsStringAsync();
                        var result = JsonConvert.DeserializeObject<String>(serializedresult);

                        if (result.ToString() != "error")
                        {
                            await DisplayAlert("Sucesso", "Lavagem Salva!", "Fechar");
                            // The page is popped before Unload is called, and the method returns
                            // right away so no later branch runs.
                            await Navigation.PopAsync();
                            Globals.Unload();
                            return;
                        }
                        else
                        {
                            await DisplayAlert("Erro", "Dados Incorretos!", "Fechar");
                            Globals.Unload();
                            return;
                        }
                    }catch(Exception err)
                    {
                        Globals.Unload();
                        await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                        return;
                    }
                }
                else if (CurrentPage.Title == "Danos")
                {
                    try
                    {
                        Globals.Load();
                        var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                        String serializedresult = await (await client.PostAsync(Globals.UrlService + "/CalsaVioManutencao/SaveDano/0/0/0/0", content)).Content.ReadAsStringAsync();
                        var result = JsonConvert.DeserializeObject<String>(serializedresult);

                        if (result.ToString() != "error")
                        {
                            await DisplayAlert("Sucesso", "Dano Reportado!", "Fechar");
                            await Navigation.PopAsync();
                            Globals.Unload();
                            return;
                        }
                        else
                        {
                            await DisplayAlert("Erro", "Dados Incorretos!", "Fechar");
                            Globals.Unload();
                            return;
                        }
                    }
                    catch (Exception err)
                    {
                        Globals.Unload();
                        await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                        return;
                    }
                }else {
                    try
                    {
                        Globals.Load();
                        var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                        // Both preventive and corrective reports, and any unmatched tab, post to
                        // the base path.
                        String serializedresult = await (await client.PostAsync(Globals.UrlService + "/CalsaVioManutencao", content)).Content.ReadAsStringAsync();
                        var result = JsonConvert.DeserializeObject<String>(serializedresult);

                        if (result.ToString() != "error")
                        {
                            await DisplayAlert("Sucesso", "Manutenção Salva!", "Fechar");
                            await Navigation.PopAsync();
                            Globals.Unload();
                            return;
                        }
                        else
                        {
                            await DisplayAlert("Erro", "Dados Incorretos!", "Fechar");
                            Globals.Unload();
                            return;
                        }
                    }
                    catch (Exception err)
                    {
                        Globals.Unload();
                        await DisplayAlert("Erro", "Erro no Servidor", "Fechar");
                        return;
                    }
                }    
            }
        }

        /// <summary>
        /// Appends another parts row to the corrective form and scrolls so the new row is visible.
        /// </summary>
        public async void Add_Clicked(object sender, EventArgs e)
        {
            pecas.Add(corretiva_form);
            await scrollView.ScrollToAsync(corretiva_grid, ScrollToPosition.End, true);
        }

        /// <summary>
        /// Only scrolls the washing tab to its end and adds nothing.
        /// </summary>
        public async void Add_LavagemClicked(object sender, EventArgs e)
        {
            await LavagemScrollView.ScrollToAsync(lavagem_grid, ScrollToPosition.End, true);
        }
        /// <summary>
        /// Only scrolls the damage tab to its end and adds nothing.
        /// </summary>
        public async void Add_DanoClicked(object sender, EventArgs e)
        {
            await DanosScrollView.ScrollToAsync(danos_grid, ScrollToPosition.End, true);
        }

        public async void Picture1_Clicked(object sender, EventArgs e)
        {
            // Hands photo handling for the corrective tab to the UploadPhotos modal page.
            await Navigation.PushModalAsync(new UploadPhotos());
        }

        public async void Picture_Clicked(object sender, EventArgs e)
        {
            // Counts only this page's uploads, which the constructor reset.
            if(fotos.Count == 3)
            {
                await DisplayAlert("Erro", "Limite de 3 fotos atingido!", "Fechar");
                return;
            }
            // The query carries the auth bid and code plus a fixed 700 by 700 size.
            string url = Globals.Url + "/services/mobileupload.ashx?bid=" + Globals.Auth.Bid + "&code=" + Globals.Auth.Cargo + "&w=700&h=700";
            Globals.Load();
            try
            {
                // If the user cancels, file is null and the Path access below throws. The catch
                // then calls Unload.
                var file = await CrossMedia.Current.PickPhotoAsync();
                // Rereads the whole file every pass until it has at least one byte, blocking the
                // calling thread meanwhile.
                while (System.IO.File.ReadAllBytes(file.Path).Length == 0)
                {
                    System.Threading.Thread.Sleep(1);
                }

                var byteArray = System.IO.File.ReadAllBytes(file.Path);
                System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                System.Net.Http.MultipartFormDataContent form = new System.Net.Http.MultipartFormDataContent();

                System.Net.Http.ByteArrayContent content = new System.Net.Http.ByteArrayContent(byteArray);
                string ext = System.IO.Path.GetExtension(file.Path);
                // A fresh GUID name keeps the original extension, so ".jpg" becomes "<guid>.jpg".
                string Filename = Guid.NewGuid().ToString() + ext;
                form.Add(content, "File", Filename);

                // A non-success status throws here, so nothing is added to either list for a
                // failed upload.
                var response = (await httpClient.PostAsync(url, form)).EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
                // The raw response body is stored as-is in both lists, and these strings later
                // form the "photos" field.
                fotos.Add(response);
                Globals.Fotos.Add(response);
                Globals.Unload();
                await DisplayAlert("Sucesso", "Imagem enviada!", "OK");
            }
            catch (Exception err)
            {
                // A failed pick or upload closes the busy state without showing any alert.
                Globals.Unload();
            }
        }

        /// <summary>
        /// Shows the parts section when "have_sub" is checked and hides it when unchecked, moving
        /// BtnPhoto1 so it sits clear of Btn_Plus.
        /// </summary>
        void ChkAction(object sender, EventArgs e)
        {
            CalsaVio.app.Models.Components.CheckBox check = (CalsaVio.app.Models.Components.CheckBox)sender;
            // Checking "have_sub" shows Btn_Plus, raises BtnPhoto1 to Height - 222 and adds the
            // first parts row.
            if (check.IsChecked && check.field_name == "have_sub")
            {
                Btn_Plus.IsVisible = true;

                if (Globals.Auth.PhotoPermission == "1")
                {
                    rlCorretiva.Children.Add(
                            BtnPhoto1,
                            Constraint.RelativeToParent((parent) => {
                                return parent.Width - 80;
                            }),
                            Constraint.RelativeToParent((parent) => {
                                return parent.Height - 222;
                            }),
                            null,
                            null
                            );
                }

                this.pecas.Add(corretiva_form);
                // Not awaited, so the handler returns before the scroll finishes.
                scrollView.ScrollToAsync(corretiva_grid, ScrollToPosition.End, true);
            }
            else if (check.field_name == "have_sub")
            {
                // Unchecking "have_sub" hides Btn_Plus, restores BtnPhoto1 to Height - 152 and
                // removes every parts row, so none reach the saved JSON.
                Btn_Plus.IsVisible = false;

                if (Globals.Auth.PhotoPermission == "1")
                {
                    rlCorretiva.Children.Add
                   (
                       BtnPhoto1,
                       Constraint.RelativeToParent((parent) =>
                       {
                           return parent.Width - 80;
                       }),
                       Constraint.RelativeToParent((parent) =>
                       {
                           return parent.Height - 152;
                       }),
                       null,
                       null
                    );
                }

                this.pecas.Clear(corretiva_form);
            }
        }
    }
}
