/*
 * Keeps app-wide static state such as service addresses, the photo list, the current client,
 * agenda and auth values, and toggles one loading popup through an IsLoading flag shared by Load
 * and Unload.
 */
using System;
using System.Collections.Generic;
using CalsaVio.app.Models;

namespace CalsaVio.app
{
    public class Globals
    {
        public static string UrlService = "https://media-portal.example/api/";
        public static string Url = "https://media-portal.example/";

        public static List<string> Fotos = new List<string>();

        public static String Cliente = "";
        public static String Tag = "";
        public static String Signature = "";
        public static string Token = "";
        public static bool IsLoading = false;

        public static Auth Auth { get; set; }
        public static ClienteItem cliente = null;
        public static AgendaItem agenda = null;
        public static DateTime Today { get; set; }

        public static async void Load()
        {
            if (!Globals.IsLoading)
            {
                // The flag is set before the await, so a second Load arriving during the push sees
                // it and adds no second popup.
                Globals.IsLoading = true;
                await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(new Views.Loading(), false);
            }
        }

        public static async void Unload()
        {
            try
            {
                // The flag is cleared before popping, so a later Load can show the popup again
                // even if this pop throws.
                Globals.IsLoading = false;
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
