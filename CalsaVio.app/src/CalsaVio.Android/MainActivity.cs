// Stands in for the Android project's MainActivity: points the app at its API, registers the platform services and loads App on the phone.
using System;
using System.Net;
using System.Net.Http;
using Android.Phone;
using CalsaVio.app;
using CalsaVio.app.Interfaces;
using Xamarin.Forms;

namespace CalsaVio.Droid
{
    public class MainActivity : IMessageSender
    {
        /// <summary>The running activity: sender of the speech-to-text results.</summary>
        public static MainActivity Current { get; private set; }

        public static string Start(string apiUrl)
        {
            if (!apiUrl.EndsWith("/")) apiUrl += "/";
            Globals.Url = apiUrl;
            Globals.UrlService = apiUrl + "api/";
            // The phone's network: plain-http addresses outside (data.example) are reached through the API.
            HttpClient.DefaultProxy = new WebProxy(apiUrl, BypassOnLocal: true);

            // Registered before App is loaded, because the Forms class looks up ISpeechToText in
            // its constructor.
            DependencyService.Register<ISpeechToText, SpeechToText>();
            DependencyService.Register<IMediaService, MediaService>();
            DependencyService.Register<IAppVersionAndBuild, AppVersionAndBuild>();

            // Current is set before boot so SpeechToText can use it as the sender of "STT"
            // messages.
            var activity = Current = new MainActivity();
            return Phone.Boot(activity.OnCreate);
        }

        void OnCreate()
        {
            Forms.Init(this);
            LoadApplication(new App());
        }

        void LoadApplication(Application application)
        {
            Application.Current = application;
        }

        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            // The screen goes to standard output; what the app writes to the console is the phone's log (standard error).
            var screen = Console.Out;
            Console.SetOut(Console.Error);
            Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
            Phone.RunConsole(Console.In, screen);
            // Exit code is 1 only when the phone recorded a crash.
            Environment.Exit(Phone.Crash != null ? 1 : 0);
            return 0;
        }
    }
}
