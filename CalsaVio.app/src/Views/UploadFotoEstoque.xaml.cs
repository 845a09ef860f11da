/*
 * Lets the user pick a photo from the Android gallery, shows it in a carousel and posts each
 * chosen file to the server's stock upload handler. The constructor clears Globals.Fotos and asks
 * for storage and photo permissions. The select button opens the gallery through IMediaService and
 * listens for the "ImagesSelectedAndroid" message, whose path list becomes the carousel's
 * ItemsSource. The upload button then reads that ItemsSource back. OnDisappearing removes the
 * message subscription.
 */
using CarouselView.FormsPlugin.Abstractions;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using CalsaVio.app.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadFotoEstoque : ContentPage
    {
        /// <summary>
        /// estoque_id and isproduto are passed unchanged as the eid and isp query parameters of the
        /// upload URL.
        /// </summary>
        public string estoque_id = "";
        public string isproduto = "";
        public UploadFotoEstoque(string estoque_id, string isproduto)
        {
            this.estoque_id = estoque_id;
            this.isproduto = isproduto;
            InitializeComponent();
            Globals.Fotos.Clear();
            // The constructor cannot await, so the permission prompt is queued on the main thread
            // and its result is not used.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await AskForPermissions();
            });
        }
        private async void SelectImagesButton_Clicked(object sender, EventArgs e)
        {
            // The statuses returned here are discarded; prompting is left to AskForPermissions.
            await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);

            // On other platforms this handler does nothing.
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                DependencyService.Get<IMediaService>().OpenGallery();
                // Unsubscribing first keeps a single callback when the button is tapped several
                // times; without it one message would run the handler once per earlier tap.
                MessagingCenter.Unsubscribe<App, List<string>>(Xamarin.Forms.Application.Current, "ImagesSelectedAndroid");
                MessagingCenter.Subscribe<App, List<string>>(Xamarin.Forms.Application.Current, "ImagesSelectedAndroid", async (s, images) =>
                {
                    // An empty list leaves the carousel unchanged. Two or more paths show an alert
                    // and close the modal page. Exactly one path becomes the ItemsSource.
                    if (images.Count > 0)
                    {
                        if (images.Count > 1)
                        {
                            await DisplayAlert("Erro", "Limite de 1 foto atingido!", "Fechar"); await Navigation.PopModalAsync();
                        }
                        else
                            ImgCarouselView.ItemsSource = images;
                    }
                });
            }
        }

        private async void UploadImagesButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var uri = Globals.Url + "/services/estoqueupload.ashx?bid=" + Globals.Auth.Bid + "&code=" + Globals.Auth.Cargo + "&w=700&h=700" + "&eid=" + estoque_id + "&isp=" + isproduto;

                // If nothing was selected, ItemsSource is null and Count throws; the catch below
                // shows that message.
                var totalImages = (List<string>)this.ImgCarouselView.ItemsSource;
                // More than ten paths produce an alert and close the page without uploading
                // anything.
                if (totalImages.Count > 10)
                {
                    await DisplayAlert("Erro", "Limite de 10 fotos atingido!", "Fechar");
                    if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                    {
                        await Navigation.PopModalAsync();
                    }
                    else await Navigation.PopModalAsync();

                    return;
                }

                // Load is paired with Unload both on success and in the catch block.
                if (Xamarin.Forms.Device.RuntimePlatform == "Android") Globals.Load();
                else Globals.Load();
                var count = 0;
                foreach (var imagePath in totalImages)
                {
                    while (System.IO.File.ReadAllBytes(imagePath).Length == 0)
                    {
                        System.Threading.Thread.Sleep(1);
                    }

                    var bytes = System.IO.File.ReadAllBytes(imagePath);
                    using HttpClient client = new HttpClient();
                    using MultipartFormDataContent formData = new MultipartFormDataContent();
                    ByteArrayContent bcontent = new ByteArrayContent(bytes);
                    // Each upload gets a fresh GUID name with a .jpg suffix, so the name sent does
                    // not depend on the local path.
                    string nomeArq = Guid.NewGuid().ToString() + ".jpg";
                    formData.Add(bcontent, "File", nomeArq);
                    using var response = await client.PostAsync(uri, formData);
                    // A non-success status throws, which stops the remaining files; files already
                    // posted stay uploaded, and the catch shows the error.
                    response.EnsureSuccessStatusCode();
                    string result = response.Content.ReadAsStringAsync().Result;
                    // Only successful posts are counted: one gives the singular message and two or
                    // more give the plural.
                    count++;
                }
                await DisplayAlert("Sucesso", (count > 1) ? "Imagens enviadas!" : "Imagem enviada!", "OK");
                if (Xamarin.Forms.Device.RuntimePlatform == "Android") Globals.Unload();
                else Globals.Unload();
                if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                {
                    await Navigation.PopModalAsync();
                }
                else await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                if (Xamarin.Forms.Device.RuntimePlatform == "Android") Globals.Unload();
                else Globals.Unload();
                await DisplayAlert("Erro", ex.Message, "Fechar");
            }
        }
        /// <summary>
        /// Runs each path through the ICompressImages service in order and returns a new list of
        /// the paths it produces.
        /// </summary>
        private List<string> CompressAllImages(List<string> totalImages)
        {

            var compressedImages = new List<string>();

            foreach (var img in totalImages)
            {
                compressedImages.Add(DependencyService.Get<ICompressImages>().CompressImage(img));
            }

            return compressedImages;
        }

        async System.Threading.Tasks.Task<bool> AskForPermissions()
        {
            try
            {
                // The media plugin is initialized before the permission checks.
                await CrossMedia.Current.Initialize();
                var storagePermissions = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                var mediaPermissions = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);

                // The request is made only if either permission is missing; both must end up
                // Granted for the method to return true.
                if (storagePermissions != PermissionStatus.Granted || mediaPermissions != PermissionStatus.Granted)
                {
                    var permissions = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage, Permission.Photos });
                    storagePermissions = permissions[Permission.Storage];
                    mediaPermissions = permissions[Permission.Photos];
                }

                if (storagePermissions != PermissionStatus.Granted || mediaPermissions != PermissionStatus.Granted)
                {
                    await DisplayAlert("Permissions Denied!", "Please go to your app settings and enable permissions.", "Ok");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception yields false without showing an alert.
                return false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Drops the gallery subscription so its callback no longer touches this page after it
            // leaves the screen.
            MessagingCenter.Unsubscribe<App, List<string>>(Xamarin.Forms.Application.Current, "ImagesSelectedAndroid");

            GC.Collect();
        }
    }
}
