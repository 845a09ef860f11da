/*
 * Captures a finger-drawn signature on a SkiaSharp canvas and uploads it as a JPEG. OnTouch builds
 * one path per touch id and moves finished strokes into a permanent list, and OnPainting redraws
 * every stroke on white and keeps a snapshot in image. Salvar_Clicked encodes that snapshot,
 * writes it to the DCIM folder, posts the bytes as multipart form data and stores the response
 * text in Globals.Signature. Saving relies on at least one paint having set image.
 */
using FileUtils;
using CalsaVio.app.Interfaces;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Models.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssinaturaManutencao : ContentPage
    {
		public OsItem _oi;

		/// <summary>
		/// Strokes still being drawn, keyed by touch id so several fingers can draw at once.
		/// </summary>
		readonly Dictionary<long, SKPath> temporaryPaths = new Dictionary<long, SKPath>();
		readonly List<SKPath> paths = new List<SKPath>();
		public SKSurface surface;
		public SKImage image;

		public AssinaturaManutencao()
        {
            InitializeComponent();
			// Clears the shared signature so no earlier value remains until an upload succeeds.
			Globals.Signature = "";
        }


		void OnPainting(object sender, SKPaintSurfaceEventArgs e)
		{
			surface = e.Surface;

			SKCanvas canvas = surface.Canvas;
			canvas.Clear(SKColors.White);

			using SKPaint paint = new SKPaint
			{
				IsAntialias = true,
				Style = SKPaintStyle.Stroke,
				Color = SKColors.Purple,
				StrokeWidth = 5
			};


			// In-progress strokes are drawn too, so the line follows the finger before release.
			foreach (SKPath path in temporaryPaths.Values)
			{
				canvas.DrawPath(path, paint);
			}


			foreach (SKPath path in paths)
			{
				canvas.DrawPath(path, paint);
			}

			// The previous snapshot is disposed before replacement, so only the latest frame is
			// held.
			image?.Dispose();
			image = surface.Snapshot();

		}


		void OnTouch(object sender, SKTouchEventArgs e)
		{

			switch (e.ActionType)
			{
				case SKTouchAction.Pressed:
					SKPath touchPath = new SKPath();
					touchPath.MoveTo(e.Location);
					temporaryPaths[e.Id] = touchPath;
					break;

				case SKTouchAction.Moved:
					// Moves without contact are ignored.
					if (e.InContact && temporaryPaths.TryGetValue(e.Id, out SKPath path))
					{
						path.LineTo(e.Location);
					}
					break;

				case SKTouchAction.Released:
					if (temporaryPaths.TryGetValue(e.Id, out SKPath completedPath))
					{
						paths.Add(completedPath);
					}
					// The id stops being tracked whether or not its stroke was kept.
					temporaryPaths.Remove(e.Id);
					break;

				case SKTouchAction.Cancelled:
					// A cancelled stroke is discarded rather than added to paths.
					temporaryPaths.Remove(e.Id);
					break;
			}


			if (e.InContact)
			{
				((SKCanvasView)sender).InvalidateSurface();
			}


			// Marking the event handled keeps the view sending Moved and Released events for this
			// touch.
			e.Handled = true;

		}

		public async void Btn_Close(object sender, System.EventArgs e)
		{
			await Navigation.PopModalAsync();
		}

		public async void Salvar_Clicked(object sender, System.EventArgs e)
		{
			try
			{
				// Load is paired with Unload on the error, success and exception paths.
				Globals.Load();

				var sname = Guid.NewGuid().ToString() + ".jpg";
				Java.IO.File path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim);
				string pictures = path.AbsolutePath;
				using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 80))
				using (var stream = File.OpenWrite(Path.Combine(pictures, sname)))
				{
					data.SaveTo(stream);
				}

				byte[] bytes = File.ReadAllBytes(Path.Combine(pictures, sname));

				using var client = new HttpClient();
				using var form = new MultipartFormDataContent();
				var content = new ByteArrayContent(bytes);
				// The query string carries the Bid and Cargo values from Globals.Auth.
				string url = Globals.Url + "/services/manutencao_signature.ashx?bid=" + Globals.Auth.Bid + "&code=" + Globals.Auth.Cargo + "&w=700&h=700";
				form.Add(content, "File", sname);

				var message = client.PostAsync(url, form);
				using HttpResponseMessage response_manut = await message;
				// A non-success status throws and lands in the catch block, while a body of
				// "error" is the server's failure signal.
				Globals.Signature = response_manut.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;

				if (Globals.Signature == "error")
				{
					Globals.Unload();
					await DisplayAlert("Erro", "Não foi possível enviar a imagem", "Fechar");
					return;
				}
				Thread.Sleep(500);
				// The local copy is deleted only after a successful upload.
				FileUtils.IO.Delete(Path.Combine(pictures, sname));
				Globals.Unload();
				await DisplayAlert("Sucesso", "Imagem enviada!", "Fechar");
				await Navigation.PopModalAsync();
			}
			catch (Exception ex)
			{
				Globals.Unload();
				await DisplayAlert("Erro", "Ocorreu um erro: " + ex.Message , "Fechar");
				await Navigation.PopModalAsync();
			}

		}




		/// <summary>
		/// Each path goes through the platform ICompressImages service, and results keep the input
		/// order.
		/// </summary>
		private List<string> CompressAllImages(List<string> totalImages)
		{

			List<string> newGalleryData = new List<string>();

			foreach (string item in totalImages)
			{
				var imageCompress = DependencyService.Get<ICompressImages>().CompressImage(item);


				newGalleryData.Add(imageCompress);
			}

			return newGalleryData;

		}

	}
}
