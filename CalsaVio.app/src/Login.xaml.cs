/*
 * Runs the login screen of a Xamarin.Forms app and keeps the last login in a local SQLite file.
 * The constructor styles the controls, creates the DbLoginItem and DbUserItem tables if needed and
 * refills the fields from the saved login. A click on Entrar posts the credentials and
 * Globals.Token as JSON to the auth service and reads back an Auth. A non-empty Id stores the Auth
 * in Globals, saves the user row, opens Home and saves the username. Each database method opens
 * its own connection to the same file and keeps a single row with Id 1 per table.
 */
namespace CalsaVio.app
{
    using Newtonsoft.Json;
    using CalsaVio.app.Models;
    using CalsaVio.app.Views;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        /// <summary>
        /// A new random GUID string is made each time the page is constructed.
        /// </summary>
        public string deviceID = Guid.NewGuid().ToString();
        public Login()
        {
            // Must run first, because Frame1, Entrar, Usuario, Senha and the labels are created by
            // the XAML.
            InitializeComponent();
            
            Frame1.Opacity = 0.95;
            Frame1.CornerRadius = 15;
            Frame1.BackgroundColor = Color.FromRgba(255,255,255,0.9);
            Frame1.BorderColor = Color.FromRgba(255, 255, 255, 1.0);
            Frame1.Padding = 0;

            Entrar.Opacity = 0.95;
            Entrar.CornerRadius = 15;

            string docFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "calsavio");
            // Creates the folder if it is missing and does nothing if it already exists.
            Directory.CreateDirectory(docFolder);

            using var _db = new SQLite.SQLiteConnection(Path.Combine(docFolder, "calsavio.db"));

            // Creates the tables only when they are missing, so RecoverLogin below can query
            // DbLogin on a first launch.
            _db.CreateTable<DbLoginItem>();
            _db.CreateTable<DbUserItem>();

            this.BindingContext = this;

            // Runs after the tables exist, so the SELECT cannot fail on a missing table.
            RecoverLogin();

            Entrar.Clicked += EntrarClick;

            var android_id = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            DeviceUID.Text = "ID: "+android_id.ToUpper();

            AppVersionAndBuild appVersionAndBuild = new AppVersionAndBuild();
            appversion.Text = "Versão: "+appVersionAndBuild.GetVersionNumber();

        }
        private async void EntrarClick(object sender, EventArgs e)
        {

            // Globals.Unload is called on every path below: success, rejected credentials and
            // exception.
            Globals.Load();

            using (var client = new HttpClient())
            {
                try
                {
                    // Null entry texts become "", so the JSON always carries three strings.
                    var json = JsonConvert.SerializeObject(new { login = Usuario.Text ?? "", senha = Senha.Text ?? "", token = Globals.Token ?? "" });

                    var content = new StringContent(
                         json, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Globals.UrlService + "/CalsaVioAuth", content);

                    string JsonContent = await response.Content.ReadAsStringAsync();

                    // The body is deserialized whatever the HTTP status. A null result makes the
                    // Id check throw, and the catch shows that exception's message.
                    var Auth = JsonConvert.DeserializeObject<Auth>(JsonContent);

                    if (!string.IsNullOrEmpty(Auth.Id))
                    {

                        Globals.Auth = Auth;

                        this.RecordUser(Auth);

                        // Usuario.Text can still be read afterwards, because this page object
                        // lives on after the swap.
                        Application.Current.MainPage = new Home();

                        this.RecordLogin();
                        Globals.Unload();
                    }
                    else
                    {
                        Globals.Unload();
                        await DisplayAlert("Erro", "Login e/ou Senha incorretos", "Fechar");
                    }
                }
                catch (Exception ex)
                {
                    Globals.Unload();
                    await DisplayAlert("Erro", ex.Message, "Fechar");
                }
            }

            // Runs again after the try/catch, whatever the outcome.
            Globals.Unload();
        }

        /// <summary>
        /// Keeps one row with Id 1: an empty table gets an insert, otherwise that row's Login is
        /// overwritten and its Senha set to "".
        /// </summary>
        public void RecordLogin()
        {
            string docFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "calsavio");
            Directory.CreateDirectory(docFolder);

            using var _db = new SQLite.SQLiteConnection(Path.Combine(docFolder, "calsavio.db"));

            DbLoginItem Register = new DbLoginItem();
            Register.Id = 1;
            Register.Login = Usuario.Text;
            Register.Senha = "";

            var loginCount = _db.Table<DbLoginItem>().Count();

            if (loginCount == 0)
            {
                _db.Insert(Register);
                return;
            }
            _db.Query<DbLoginItem>("UPDATE DbLogin SET Login=?, Senha=? WHERE id=?", Usuario.Text, "", 1);
        }

        public void RecoverLogin()
        {
            string docFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "calsavio");
            Directory.CreateDirectory(docFolder);

            using var _db = new SQLite.SQLiteConnection(Path.Combine(docFolder, "calsavio.db"));

            // Returns at most the row with Id 1, and when there is none the fields keep their XAML
            // values.
            List<DbLoginItem> thisLogin = _db.Query<DbLoginItem>("SELECT * FROM DbLogin WHERE id=?", 1);

            foreach (var item in thisLogin)
            {
                Usuario.Text = item.Login;
                Senha.Text = item.Senha;
            }

        }

        /// <summary>
        /// Uses the same single-row pattern as RecordLogin: an empty table gets an insert,
        /// otherwise row 1 takes the Auth's Id, Bid and Nome.
        /// </summary>
        public void RecordUser(Auth auth)
        {
            string docFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "calsavio");
            Directory.CreateDirectory(docFolder);

            using var _db = new SQLite.SQLiteConnection(Path.Combine(docFolder, "calsavio.db"));

            DbUserItem Register = new DbUserItem();

            Register.Id = 1;
            Register.Uid = auth.Id;
            Register.Bid = auth.Bid;
            Register.Nome = auth.Nome;

            var userCount = _db.Table<DbUserItem>().Count();

            if (userCount == 0)
            {
                _db.Insert(Register);
                return;
            }

            _db.Query<DbUserItem>("UPDATE DbUser SET uid=?, bid=?, nome=? WHERE id=?", Register.Uid, Register.Bid, Register.Nome, 1);
        }
    }
}
