/*
 * Lets the user pick up to ten gallery photos and upload them one at a time to the server's mobile
 * upload handler, keeping the names the server returns in Globals.Fotos. The constructor clears
 * that shared list and asks for storage and photo permissions on the main thread. On Android, the
 * select button opens the native gallery through IMediaService and waits for the chosen paths on
 * the "ImagesSelectedAndroid" MessagingCenter message, which fill the carousel. The upload button
 * reads the paths back from the carousel, posts each file and closes the modal page. Leaving the
 * page drops the subscription.
 */
using Plugin.Media;
using CalsaVio.app.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadFotosManutencao : ContentPage
    {
        public UploadFotosManutencao()
        {
            InitializeComponent();            
            // Globals.Fotos is shared state, so names from an earlier visit are removed before new
            // uploads append to it.
            Globals.Fotos.Clear();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await AskForPermissions();
            });
        }

        private async void SelectImagesButton_Clicked(object sender, EventArgs e)
        {
            await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
            await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Photos);

            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IMediaService>().OpenGallery();
                // Removing the old subscription first means repeated clicks keep only one handler,
                // so one selection does not run the callback several times.
                MessagingCenter.Unsubscribe<App, List<string>>(App.Current, "ImagesSelectedAndroid");
                MessagingCenter.Subscribe<App, List<string>>(App.Current, "ImagesSelectedAndroid",
                    async (s, images) =>
                    {
                        if (images.Count > 0)
                        {
                            // Eleven or more selected paths show the error and close the page
                            // without filling the carousel.
                            if (images.Count > 10)
                            {
                                await DisplayAlert("Erro", "Limite de 10 fotos atingido!", "Fechar");
                                await Navigation.PopModalAsync();
                                return;
                            }
                            ImgCarouselView.ItemsSource = images;
                        }
                    });
            }            
        }

        private async void UploadImagesButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Both width and height are sent as 700 in the query string, along with the Bid
                // and Cargo values from Globals.Auth.
                var url = Globals.Url + "/services/mobileupload.ashx?bid=" + Globals.Auth.Bid + "&code=" + Globals.Auth.Cargo + "&w=700&h=700";
                // The carousel's ItemsSource is the only place the selected paths are kept. If no
                // selection has set it, this is null, and the Count access below throws into the
                // catch block.
                var imagesList = ImgCarouselView.ItemsSource as List<string>;
                if (imagesList.Count > 10)
                {
                    await DisplayAlert("Erro", "Limite de 10 fotos atingido!", "Fechar");
                    await Navigation.PopModalAsync();
                    return;
                }
                // Globals.Load is matched by Globals.Unload on both the success path and the error
                // path.
                Globals.Load();
                int countAllFotos = 0;
                foreach (var imagePath in imagesList)
                {
                    // Waits until the file at the path reads as non-empty before it is read for
                    // upload.
                    while (System.IO.File.ReadAllBytes(imagePath).Length == 0)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    var bytearrayFromMediaFile = System.IO.File.ReadAllBytes(imagePath);
                    using HttpClient client = new HttpClient();
                    // Create the HttpContent for the form to be posted.
                    using var form = new MultipartFormDataContent();
                    HttpContent content = new ByteArrayContent(bytearrayFromMediaFile);

                    // A new GUID file name is used for each part, so uploads never share a
                    // client-side name.
                    var filename = System.Guid.NewGuid().ToString() + ".jpg";
                    form.Add(content: content, name: "File", fileName: filename);



                    // EnsureSuccessStatusCode throws on a non-success status, which stops the
                    // loop. Files already sent stay recorded in Globals.Fotos.
                    var response = (await client.PostAsync(url, form)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                    var nomeArqApi = response.Result;
                    // The response body is taken as the stored file's name and is appended in
                    // upload order.
                    Globals.Fotos.Add(nomeArqApi);

                    countAllFotos++;
                }
                // For example, three uploads show the plural message, while one upload shows the
                // singular one.
                if (countAllFotos > 1)
                {
                    await DisplayAlert("Sucesso", "Imagens enviadas!", "OK");
                }
                else
                {
                    await DisplayAlert("Sucesso", "Imagem enviada!", "OK");
                }
                
                Globals.Unload();
                await Navigation.PopModalAsync();

            }
            catch (Exception ex)
            {
                await DisplayAlert("Erro", ex.Message + " | " + ex.StackTrace, "OK");
                Globals.Unload();

            }
        }

        /// <summary>
        /// Passes each path through the platform ICompressImages service and returns the results in
        /// the same order as the input.
        /// </summary>
        private List<String> CompressAllImages(List<string> totalImages)
        {
            List<string> newList = new List<string>();
            foreach (var imageSource in totalImages)
            {
                newList.Add(DependencyService.Get<ICompressImages>().CompressImage(imageSource));
            }
            return newList;
        }

        /// <summary>
        /// Returns true only when both Storage and Photos end up granted. Missing permissions are
        /// requested together, and the statuses are checked again after that request.
        /// </summary>
        async Task<bool> AskForPermissions()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                var storagePermissions = await Plugin
                    .Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(
                    Plugin.Permissions.Abstractions.Permission.Storage);
                var photosPermissions = await Plugin
                    .Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(
                    Plugin.Permissions.Abstractions.Permission.Photos);

                if (storagePermissions != Plugin.Permissions.Abstractions.PermissionStatus.Granted
                    || photosPermissions != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(
                        new Plugin.Permissions.Abstractions.Permission[]
                        {
                            Plugin.Permissions.Abstractions.Permission.Storage,
                            Plugin.Permissions.Abstractions.Permission.Photos,
                        });
                    // The statuses from the request replace the earlier checks, so the second test
                    // below reflects the user's answer.
                    storagePermissions = results[Plugin.Permissions.Abstractions.Permission.Storage];
                    photosPermissions = results[Plugin.Permissions.Abstractions.Permission.Photos];
                }

                if (storagePermissions != Plugin.Permissions.Abstractions.PermissionStatus.Granted
                    || photosPermissions != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    await DisplayAlert("Permissions Denied!",
                        "Please go to your app settings and enable permissions.", "Ok");
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // Any exception during initialisation or the permission calls returns false
                // without showing an alert.
                return false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The handler refers to this page, so dropping it here stops a later gallery result
            // from updating a page that is no longer shown.
            MessagingCenter.Unsubscribe<App, List<string>>(App.Current, "ImagesSelectedAndroid");
            GC.Collect();
        }
    }
}
