/*
 * Lets the user pick images from the device gallery, shows them in a carousel and uploads each one
 * to the server, keeping each server reply in Globals.Fotos. Picking only works on Android: the
 * select handler opens the gallery through the platform IMediaService, then receives the chosen
 * file paths through the "ImagesSelectedAndroid" MessagingCenter message. The carousel's
 * ItemsSource holds the chosen paths, and the upload handler reads them back from there. Storage
 * and photo permissions are requested when the page opens, and the message subscription is removed
 * when the page disappears.
 */
using System.IO;
using System.Collections.Generic;
using Xamarin.Forms;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using CalsaVio.app.Interfaces;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadPhotos : ContentPage
    {
        public UploadPhotos()
        {
            InitializeComponent();
            // Clearing here means Globals.Fotos only holds replies from uploads made on this page.
            Globals.Fotos.Clear();

            // A constructor cannot await, so the permission request, which may show a dialog, is
            // queued on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await AskForPermissions();
            });
        }
        #region -----------------Button Handler Methods-----------------
        private async void SelectImagesButton_Clicked(object sender, EventArgs e)
        {

            await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
            if (Device.RuntimePlatform == "Android")
            {
                DependencyService.Get<IMediaService>().OpenGallery();
                // Unsubscribing before subscribing keeps only one handler registered, so pressing
                // the button again does not handle the same selection twice.
                MessagingCenter.Unsubscribe<App, List<string>>(Application.Current, "ImagesSelectedAndroid");

                MessagingCenter.Subscribe<App, List<string>>(Application.Current, "ImagesSelectedAndroid", async (s, images) =>
                {
                    // An empty selection leaves the carousel unchanged. Over ten images closes the
                    // page instead of trimming the list: 11 paths show the alert and pop the page,
                    // while 10 are displayed.
                    if (images.Count > 0)
                    {
                        if (images.Count > 10)
                        {
                            await DisplayAlert("Erro", "Limite de 10 fotos atingido!", "Fechar");

                            await Navigation.PopModalAsync();

                        }
                        else
                        {
                            ImgCarouselView.ItemsSource = images;
                        }
                    }
                });
            }
        }
        private async void UploadImagesButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The query sends Bid and Cargo from Globals.Auth, plus w=700 and h=700 size
                // parameters.
                string url = Globals.Url + "/services/mobileupload.ashx?bid=" + Globals.Auth.Bid + "&code=" + Globals.Auth.Cargo + "&w=700&h=700";


                List<string> images;

                images = ImgCarouselView.ItemsSource as List<string>;
                if (images.Count > 10)
                {
                    await DisplayAlert("Erro", "Limite de 10 fotos atingido!", "Fechar");
                    await Navigation.PopModalAsync();

                    return;
                }
                // Load is paired with Unload on both the success path and the catch path.
                Globals.Load();

                int count = 0;

                foreach (var image in images)
                {
                    // Polls every millisecond until the file reads as non-empty, then reads it
                    // once more for the upload.
                    while (File.ReadAllBytes(image).Length == 0)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    var fileBytes = File.ReadAllBytes(image);
                    using var client = new HttpClient();
                    using MultipartFormDataContent form = new MultipartFormDataContent();

                    HttpContent content = new ByteArrayContent(fileBytes);
                    // Each image is sent under a fresh GUID name ending in .jpg, whatever the
                    // source file's format.
                    string fileName = Guid.NewGuid().ToString() + ".jpg";

                    form.Add(content, "File", fileName);
                    using HttpResponseMessage response = await client.PostAsync(url, form);
                    // A non-success status throws, which stops the remaining images. Replies
                    // already added stay in Globals.Fotos, and the catch block leaves the page
                    // open.
                    response.EnsureSuccessStatusCode();
                    var result = response.Content.ReadAsStringAsync().Result;
                    Globals.Fotos.Add(result);
                    count++;

                }


                // Picks the wording from count: 1 gives "Imagem enviada!", and 3 gives "Imagens
                // enviadas!".
                await DisplayAlert("Sucesso", count > 1 ? "Imagens enviadas!" : "Imagem enviada!", "OK");

                Globals.Unload();
                await Navigation.PopModalAsync();
            }
            catch (Exception exception)
            {
                await DisplayAlert("Erro", exception.Message + " | " + exception.StackTrace, "OK");
                Globals.Unload();

            }

        }

        #endregion

        /// <summary>
        /// Passes each path through the platform ICompressImages service and returns the resulting
        /// paths in the same order.
        /// </summary>
        private List<string> CompressAllImages(List<string> totalImages)
        {
            List<String> returningImages = new List<string>();
            foreach (string image in totalImages)
            {

                string returningImage = DependencyService.Get<ICompressImages>().CompressImage(image);
                returningImages.Add(returningImage);
            }
            return returningImages;

        }

        /// <summary>
        /// Returns true only when both Storage and Photos end up Granted. If either is missing,
        /// both are requested together. An exception returns false without an alert.
        /// </summary>
        private async Task<bool> AskForPermissions()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                var storagePermissions = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                var photosPermissions = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                if (storagePermissions != PermissionStatus.Granted || photosPermissions != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage, Permission.Photos });
                    storagePermissions = results[Permission.Storage];
                    photosPermissions = results[Permission.Photos];
                }

                if (storagePermissions != PermissionStatus.Granted || photosPermissions != PermissionStatus.Granted)
                {
                    await DisplayAlert("Permissions Denied!", "Please go to your app settings and enable permissions.", "Ok");
                    return false;
                }
                else
                {
                    return true;
                }

            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removing the subscription stops later gallery selections from updating this page
            // after it has closed.
            MessagingCenter.Unsubscribe<App, List<string>>(Application.Current, "ImagesSelectedAndroid");
            GC.Collect();
        }
    }
}
