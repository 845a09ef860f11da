/*
 * Shows a privacy page by reading the bundled Android asset privacidade.html as ISO-8859-1 text
 * and giving it to the web view as inline HTML.
 */
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalsaVio.app.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Privacidade : ContentPage
	{
		public Privacidade ()
		{
			InitializeComponent ();
			BindingContext = this;

			string textFile;
			// Decoding is fixed to ISO-8859-1, so an asset saved as UTF-8 would show its accented
			// characters garbled.
			using (StreamReader reader = new StreamReader (Android.App.Application.Context.Assets.Open ("privacidade.html"), System.Text.Encoding.GetEncoding ("iso-8859-1"))) {
				textFile = reader.ReadToEnd ();  
			}

			WebViewPrivacidade.Source = new HtmlWebViewSource {
				Html = textFile
			};
		}
	}
}
