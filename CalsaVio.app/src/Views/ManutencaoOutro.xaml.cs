/*
 * Presents a maintenance report form for one equipment item, loads an existing report into it when
 * an id is given, and posts the filled form to the service. The constructor builds the controls
 * from the _fields table through the shared Forms helper, routes speech-recognition messages into
 * that helper, and listens for checkbox changes that show or hide dependent fields. When editing,
 * filling waits for the form's DropdownLoad event so the saved "tipo" can be selected in a
 * populated list. Photos and the signature reach this page through Globals.Fotos and
 * Globals.Signature, which the constructor resets and Salvar_Clicked reads.
 */
using CalsaVio.app.Core;
using CalsaVio.app.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalsaVio.app.Models.Views;
using CalsaVio.app.Models.Components;

namespace CalsaVio.app.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ManutencaoOutro : ContentPage
	{
		public EquipamentoItem equipamento;
		public int cliente_id;
		private ISpeechToText _speechRecognitionInstance;
		
		/// <summary>
		/// Field table read by CreateForm; entries with IsVisible = false start hidden and are
		/// shown by ChkAction or LoadManutencao when their controlling checkbox changes. The
		/// field_name values are the keys every Set* and SetVisible call in this class uses.
		/// </summary>
		public FormField[] _fields = {
			new FormField { field_name = "tipo", name = "Tipo de manutenção", type = "dropdown", Source = Globals.Url + "json/manutencao_tipo.json", SourcePost = "" },
			new FormField { field_name = "q1", name = "Qual o problema informado pelo cliente? [Mic]", type = "textarea" },
			new FormField { field_name = "q2", name = "Houve necessidade de levar o aparelho?", type = "checkbox" },
			new FormField { field_name = "q2_txt", name = "Detalhar o porque de ter levado aparelho [Mic]", type = "textarea", IsVisible = false},

			new FormField { field_name = "q3", name = "O aparelho funcionava quando você testou? Relate: [Mic]", type = "textarea" },

			new FormField { field_name = "q4", name = "Você encontrou o problema?", type = "checkbox" },
			new FormField { field_name = "q4_txt", name = "Detalhar o porque de não ter encontrado o problema [Mic]", type = "textarea", IsVisible = false },			

			//Inicio técnico	
			new FormField { field_name = "q5", name = "Qual era o problema? [Mic]", type = "textarea" },
			new FormField { field_name = "q6", name = "Quais testes foram realizados? [Mic]", type = "textarea" },
			new FormField { field_name = "q7", name = "Qual o local do problema no aparelho? [Mic]", type = "textarea" },
			new FormField { field_name = "q8", name = "Descreva sua orientação para o cliente! [Mic]", type = "textarea" },
			//Fim técnico	
			new FormField { field_name = "q9", name = "O aparelho apresenta danos aparente?", type = "checkbox" },
			new FormField { field_name = "q9_txt", name = "Detalhar o problema encontrado [Mic]", type = "textarea", IsVisible = false },


			//serviço troca de peça
			new FormField { field_name = "q10", name = "Houve troca de peça? ", type = "checkbox" },
			new FormField { field_name = "q11", name = "Peça substituída", type = "text", IsVisible = false },
			new FormField { field_name = "q12", name = "Marca", type = "text", IsVisible = false },
			new FormField { field_name = "q13", name = "Modelo", type = "text", IsVisible = false },
			new FormField { field_name = "q14", name = "Nº Série", type = "text", IsVisible = false },
			new FormField { field_name = "q15", name = "Garantia do Serviço", type = "textarea", IsVisible = false },
			new FormField { field_name = "q16", name = "Garantia da Peça substituída", type = "textarea", IsVisible = false },
			new FormField { field_name = "q17", name = "Informações adicionais", type = "textarea" },
			new FormField { field_name = "q18", name = "Informações complementares adicionais ", type = "textarea" },
			new FormField { field_name = "q19", name = "Autorização de Remover aparelho: ", type = "checkbox" }
		};

		/// <summary>
		/// Helper that owns the generated controls; every read and write of a field here goes
		/// through it by field_name.
		/// </summary>
		public Forms _form = new Forms();

		/// <summary>
		/// An empty string means a new report; a non-empty id makes the constructor load that
		/// record and Salvar_Clicked send it back as manutencao_id.
		/// </summary>
		public string manutencao_id = "";
		public ManutencaoOutro(EquipamentoItem equipamento, int cliente_id, string manutencao_id = "")
		{
			InitializeComponent();

			// Clearing the shared Globals state keeps photos and a signature left from an earlier
			// report from being saved with this one.
			fotos.Clear();
			Globals.Fotos.Clear();
			Globals.Signature = "";

			this.equipamento = equipamento;
			this.cliente_id = cliente_id;
			this.manutencao_id = manutencao_id;

			BindingContext = this;

			Title = "Manutencão: " + equipamento.tag;

			_form.CreateForm(grid, _fields);

			try
			{
				// If the lookup throws, the exception is discarded and the page still opens with
				// the instance left null.
				_speechRecognitionInstance = DependencyService.Get<ISpeechToText>();
			}
			catch (Exception ex)
			{
				
			}

			// Recognized text can arrive from either an ISpeechToText or an IMessageSender sender
			// under the same "STT" key; both go to _form.Update.
			MessagingCenter.Subscribe<ISpeechToText, string>(this, "STT", (sender, args) => {
				SpeechToTextFinalResultReceived(args);
			});
			//Listening event Subscribtion for IOS iS Empty and We are Directly handling the final result in the ISpeechToText Interface DependencyService IOS Implementation
			MessagingCenter.Subscribe<ISpeechToText>(this, "Final", (sender) => {
			});
			//Subscribing For the Result End MEssage
			MessagingCenter.Subscribe<IMessageSender, string>(this, "STT", (sender, args) => {
				SpeechToTextFinalResultReceived(args);
			});

			// One handler serves every checkbox; ChkAction tells them apart by field_name.
			_form.CheckChange += ChkAction;

			if(!string.IsNullOrEmpty(manutencao_id))
            {
				_form.DropdownLoad += (s, e) => LoadManutencao(manutencao_id);   // fill the form once it is built (after its "tipo" list loads)
            }
		}		

		async void LoadManutencao(string manutencao_id)
        {
			try
			{
				using (var client = new HttpClient())
				{
					Globals.Load();
												
					// Request body for the record lookup, built by hand from the logged-in user's
					// Id, Bid and Cargo plus the record id; query is sent empty.
					var json = "{\"uid\":\""+Globals.Auth.Id+"\",  \"mid\":\""+ manutencao_id + "\", \"query\":\"\", \"bid\":\"" + Globals.Auth.Bid + "\", \"code\":\"" + Globals.Auth.Cargo + "\"}";

					var content = new StringContent(json, Encoding.UTF8, "application/json");

					var response = await client.PostAsync(Globals.UrlService + "/CalsaVioManutencao/GetOutro/0/0/0/0", content);

					String result = await response.Content.ReadAsStringAsync();

					JObject manutencao = JObject.Parse(result);

					// For each checkbox the stored value counts as checked only when it is 1, so 0
					// or a missing key leaves it unchecked; the dependent field is made visible
					// before its text is set.
					_form.SetPickerValue("tipo", Exists.Integer(manutencao, "tipo").Value);
					_form.SetEditorValue("q1", Exists.String(manutencao, "q1"));
					_form.SetCheckboxValue("q2", Exists.Integer(manutencao, "q2").GetValueOrDefault() == 1);
					if (Exists.Integer(manutencao, "q2").GetValueOrDefault() == 1) _form.SetVisible("q2_txt", true);
					_form.SetEditorValue("q2_txt", Exists.String(manutencao, "q2_txt"));
					_form.SetEditorValue("q3", Exists.String(manutencao, "q3"));
					_form.SetCheckboxValue("q4", Exists.Integer(manutencao, "q4").GetValueOrDefault() == 1);
					// Inverted rule: the q4 explanation belongs to "problem not found", so a
					// stored 0 or a missing q4 reveals q4_txt.
					if (Exists.Integer(manutencao, "q4").GetValueOrDefault() != 1) _form.SetVisible("q4_txt", true);
					_form.SetEditorValue("q4_txt", Exists.String(manutencao, "q4_txt"));
					_form.SetEditorValue("q5", Exists.String(manutencao, "q5"));
					_form.SetEditorValue("q6", Exists.String(manutencao, "q6"));
					_form.SetEditorValue("q7", Exists.String(manutencao, "q7"));
					_form.SetEditorValue("q8", Exists.String(manutencao, "q8"));				
					_form.SetCheckboxValue("q9", Exists.Integer(manutencao, "q9").GetValueOrDefault() == 1);
					if (Exists.Integer(manutencao, "q9").GetValueOrDefault() == 1) _form.SetVisible("q9_txt", true);
					_form.SetEditorValue("q9_txt", Exists.String(manutencao, "q9_txt"));
					_form.SetCheckboxValue("q10", Exists.Integer(manutencao, "q10").GetValueOrDefault() == 1);
					// A single SetVisible call takes the comma-separated names of the six
					// part-replacement fields.
					if (Exists.Integer(manutencao, "q10").GetValueOrDefault() == 1) _form.SetVisible("q11,q12,q13,q14,q15,q16", true);
					_form.SetEntryValue("q11", Exists.String(manutencao, "q11"));
					_form.SetEntryValue("q12", Exists.String(manutencao, "q12"));
					_form.SetEntryValue("q13", Exists.String(manutencao, "q13"));
					_form.SetEntryValue("q14", Exists.String(manutencao, "q14"));
					_form.SetEditorValue("q15", Exists.String(manutencao, "q15"));
					_form.SetEditorValue("q16", Exists.String(manutencao, "q16"));
					_form.SetEditorValue("q17", Exists.String(manutencao, "q17"));
					_form.SetEditorValue("q18", Exists.String(manutencao, "q18"));
					_form.CheckChange -= ChkAction;   // the record's signature is kept: restoring the box asks for no new one
					_form.SetCheckboxValue("q19", Exists.Integer(manutencao, "q19").GetValueOrDefault() == 1);
					_form.CheckChange += ChkAction;

					// Unload runs both here and in the catch, so the loading state set by
					// Globals.Load is cleared on success and on failure.
					Globals.Unload();
				}
			}
			catch (Exception ex)
			{
				Globals.Unload();
				// Any failure, such as an unreachable service or a body JObject.Parse cannot read,
				// ends in this generic server error.
				await DisplayAlert("Erro", "Erro no Servidor", "Fechar");

			}
		}

		/// <summary>
		/// Passes the recognized text unchanged to _form.Update; no field name is given here.
		/// </summary>
		private void SpeechToTextFinalResultReceived(string args)
		{
			_form.Update(args);
		}

		/// <summary>
		/// The sender is cast to the components CheckBox, so only that control type may raise
		/// CheckChange. q2, q9 and q10 show their dependent fields when checked, q4 shows its
		/// explanation when unchecked, and checking q19 opens the signature page while unchecking
		/// it does nothing.
		/// </summary>
		private void ChkAction(object sender, EventArgs e)
		{			
			CalsaVio.app.Models.Components.CheckBox chk = (CalsaVio.app.Models.Components.CheckBox)sender;

			if(chk.field_name == "q2")
            {
				_form.SetVisible("q2_txt", chk.IsChecked);
            }
			if (chk.field_name == "q4")
			{
				_form.SetVisible("q4_txt", !chk.IsChecked);
			}
			if (chk.field_name == "q9")
			{
				_form.SetVisible("q9_txt", chk.IsChecked);
			}
			if (chk.field_name == "q10")
			{
				_form.SetVisible("q11,q12,q13,q14,q15,q16", chk.IsChecked);
			}
			if (chk.field_name == "q19" && chk.IsChecked)
			{
				Assinatura_Clicked();
			}
		}


		/// <summary>
		/// Asks for confirmation, then merges the form's values with client, equipment, user and
		/// attachment data and posts the result to SaveOutro.
		/// </summary>
		public async void Salvar_Clicked(object sender, EventArgs e)
		{
			var confirma = await DisplayAlert("Confirmar", "Deseja Salvar essa manutenção?", "Sim", "Não");

			if (confirma == false)
			{
				return;
			}

			System.Console.WriteLine("Salvar_Clicked ----------------------------------------------");
			String json = "";

			JObject dados = _form.Json();
			// Added only when editing, so a new report is sent without manutencao_id.
			if (!string.IsNullOrEmpty(manutencao_id)) dados.Add("manutencao_id", manutencao_id);
			dados.Add("cid", cliente_id);
			dados.Add("code", Globals.Auth.Cargo);
			dados.Add("bid", Globals.Auth.Bid);
			dados.Add("eid", equipamento.id);
			// Photos go as one comma-joined string: entries "a" and "b" become "a,b", and an empty
			// list gives "".
			dados.Add("photos", String.Join(",", Globals.Fotos));
			dados.Add("assinatura", Globals.Signature);

			json = JsonConvert.SerializeObject(dados);

			System.Console.WriteLine(json);

			try
			{
				using (var client = new HttpClient())
				{

					Globals.Load();

					var content = new StringContent(json, Encoding.UTF8, "application/json");

					var response = await client.PostAsync(Globals.UrlService + "/CalsaVioManutencao/SaveOutro/0/0/0/0", content);

					String responseString = await response.Content.ReadAsStringAsync();
					// The service answers with a JSON string; only the exact value "error" counts
					// as failure, and any other value is treated as success.
					var value = JsonConvert.DeserializeObject<String>(responseString);
					if (value.ToString() != "error")
					{
						await DisplayAlert("Sucesso", "Manutenção Salva!", "Fechar");
						// On success the page is popped before Unload runs.
						await Navigation.PopAsync();
						Globals.Unload();
					}
					else
					{
						await DisplayAlert("Erro", "Dados Incorretos!", "Fechar");
						Globals.Unload();
					}
				}
			}
			catch (Exception ex)
			{
				Globals.Unload();
				await DisplayAlert("Erro", "Erro no Servidor", "Fechar");

			}

		}

		/// <summary>
		/// Opens the upload page modally; Salvar_Clicked later reads photos from Globals.Fotos, not
		/// from the fotos list on this page.
		/// </summary>
		public async void Picture1_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushModalAsync(new UploadFotosManutencao());			
		}			

		/// <summary>
		/// Called from ChkAction when q19 is checked; the signature is read from Globals.Signature
		/// at save time.
		/// </summary>
		public async void Assinatura_Clicked()
		{
			await Navigation.PushModalAsync(new AssinaturaManutencao());			
		}

		public List<String> fotos = new List<String>();

		/// <summary>
		/// Pushes the history list for the same equipment onto the regular navigation stack, not as
		/// a modal.
		/// </summary>
		public async void Historico_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new ManutencoesOutros(equipamento));
		}
	}
}
