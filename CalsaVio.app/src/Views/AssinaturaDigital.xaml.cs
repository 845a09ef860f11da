/*
 * Captures a hand-drawn signature on a SkiaSharp canvas and uploads it as a JPEG for the service
 * order item passed to the constructor. OnTouch builds one SKPath per touch id in temporaryPaths
 * and moves each finished stroke into paths. OnPainting redraws both collections on a white
 * background and stores a snapshot in image. Salvar_Clicked encodes that snapshot to a file in the
 * DCIM folder, reads the file back, posts it as a multipart form, and deletes the file after a
 * non-error reply. Saving needs at least one paint to have run first, because image is only
 * assigned in OnPainting.
 */
using CalsaVio.app.Interfaces;
using CalsaVio.app.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssinaturaDigital : ContentPage
    {
        /// <summary>
        /// Strokes still being drawn, keyed by touch id so several fingers can draw at once; each
        /// one moves to paths when that touch is released.
        /// </summary>
        private readonly Dictionary<long, SKPath> temporaryPaths = new Dictionary<long, SKPath>();
        /// <summary>
        /// Completed strokes, kept for the life of the page and redrawn on every paint.
        /// </summary>
        private readonly List<SKPath> paths = new List<SKPath>();
        public OsItem _oi;
        public SKSurface surface;
        /// <summary>
        /// Snapshot of the last painted frame; Salvar_Clicked encodes this rather than the path
        /// lists.
        /// </summary>
        public SKImage image;

        public AssinaturaDigital(OsItem oi)
        {
            InitializeComponent();
            _oi = oi;
        }


        void OnPainting(object sender, SKPaintSurfaceEventArgs e)
        {
            surface = e.Surface;

            SKCanvas canvas = surface.Canvas;
            // Clearing to white gives the saved JPEG an opaque background behind the strokes.
            canvas.Clear(SKColors.White);
            using SKPaint brush = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Purple,
                StrokeWidth = 5
            };

            foreach (var path in temporaryPaths)
            {
                canvas.DrawPath(path.Value, brush);
            }

            foreach (var path in paths)
            {
                canvas.DrawPath(path, brush);
            }
            // The previous snapshot is disposed before it is replaced, so only one snapshot is
            // held at a time.
            image?.Dispose();
            image = surface.Snapshot();
        }

        void OnTouch(object sender, SKTouchEventArgs e)
        {
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    SKPath path = new SKPath();
                    path.MoveTo(e.Location);
                    // Assigning through the indexer replaces any path already stored under this id
                    // instead of throwing on a duplicate key.
                    temporaryPaths[e.Id] = path;
                    break;

                case SKTouchAction.Moved:
                    // Moves without contact, or for ids that never had a Pressed event, are
                    // ignored.
                    if (e.InContact && temporaryPaths.TryGetValue(e.Id, out path))
                    {
                        path.LineTo(e.Location);
                    }
                    break;

                case SKTouchAction.Released:
                    if (temporaryPaths.TryGetValue(e.Id, out path))
                    {
                        paths.Add(path);
                    }
                    // The id is removed whether or not a path was found for it.
                    temporaryPaths.Remove(e.Id);
                    break;

                case SKTouchAction.Cancelled:
                    // A cancelled stroke is discarded rather than kept in paths.
                    temporaryPaths.Remove(e.Id);
                    break;
            }
            // A repaint is requested only while the finger is down; the released stroke was
            // already drawn while it was temporary.
            if (e.InContact)
            {
                ((SKCanvasView)sender).InvalidateSurface();
            }
            // Marking the event handled lets SkiaSharp keep delivering the Moved and Released
            // events for this touch.
            e.Handled = true;
        }

        public async void Btn_Close(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        public async void Salvar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Every exit below, including the error reply and the catch block, calls
                // Globals.Unload to match this call.
                Globals.Load();
                // image name
                string sname = Guid.NewGuid().ToString() + ".jpg";
                // getting dir of DCIM path
                var pathOfDCIM = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim);
                var pictures = pathOfDCIM.AbsolutePath;

                // JPEG quality 80 on SkiaSharp's 0–100 scale.
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 80))
                {
                    // save the file to disk
                    using (var stream = File.OpenWrite(Path.Combine(pictures, sname)))
                    {
                        data.SaveTo(stream);
                    }
                }


                byte[] imageBytes = File.ReadAllBytes(Path.Combine(pictures, sname));

                using HttpClient httpClient = new HttpClient();
                using MultipartFormDataContent form = new MultipartFormDataContent();
                ByteArrayContent fileContent = new ByteArrayContent(imageBytes);


                // The query string carries bid, code and the order item id, with a fixed 700 by
                // 700 size.
                string path = Globals.Url + "/services/os_signature.ashx?bid=" + Globals.Auth.Bid + "&code=" + Globals.Auth.Cargo + "&os_id=" + _oi.id + "&w=700&h=700";
                form.Add(fileContent, "File", sname);

                //pega o retorno do envio
                using var message = await httpClient.PostAsync(path, form);

                // A non-success status throws and lands in the catch block; the body is read by
                // blocking on Result.
                string resultado = message.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;

                // A body of exactly "error" reports a failed upload; on that path the local file
                // is not deleted.
                if (resultado == "error")
                {
                    Globals.Unload();

                    await DisplayAlert("Erro", "Não foi possível enviar a imagem", "Fechar");
                    return;
                }

                Thread.Sleep(500);
                FileUtils.IO.Delete(Path.Combine(pictures, sname));

                Globals.Unload();

                await DisplayAlert("Sucesso", "Imagem enviada!", "Fechar");
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Globals.Unload();

                await DisplayAlert("Erro", "Ocorreu um erro: " + ex.Message, "Fechar");
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Runs each path through the platform ICompressImages service and returns the results in
        /// the same order as the input.
        /// </summary>
        private List<string> CompressAllImages(List<string> totalImages)
        {
            List<string> listCompressImages = new List<string>();
            foreach (string image in totalImages)
            {
                listCompressImages.Add(DependencyService.Get<ICompressImages>().CompressImage(image));
            }

            return listCompressImages;
        }

    }
}
