// Stands in for the Android MediaService: opens the phone's gallery and sends the chosen images as "ImagesSelectedAndroid".
using System.Collections.Generic;
using System.Linq;
using Android.Phone;
using CalsaVio.app;
using CalsaVio.app.Interfaces;
using Xamarin.Forms;

namespace CalsaVio.Droid
{
    public class MediaService : IMediaService
    {
        public async void OpenGallery()
        {
            string[] chosen = await Hardware.PickFromGallery();
            if (chosen.Length == 0) return; // the user went back: no result, as on Android
            List<string> paths = chosen.ToList();
            // Subscribers update the UI, so the message goes out on the main thread, with the
            // running App as sender.
            Device.BeginInvokeOnMainThread(() =>
                MessagingCenter.Send<App, List<string>>((App)Application.Current, "ImagesSelectedAndroid", paths));
        }

        public void ClearFileDirectory()
        {
            // The gallery's files are handed over as they are; nothing was copied, so nothing to clear.
        }
    }
}
