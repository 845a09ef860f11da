// Stands in for ZXing.Net.Mobile's MobileBarcodeScanner: the phone's camera takes a picture and ZXing.Net decodes it.
using System.Threading.Tasks;
using SkiaSharp;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        /// <summary>Opens the camera; the code in the picture it sees, or null when it sees none or the user goes back.</summary>
        public async Task<Result> Scan()
        {
            string picture = await Android.Phone.Hardware.TakePicture();
            return picture == null ? null : Decode(picture);
        }

        static Result Decode(string file)
        {
            using var decoded = SKBitmap.Decode(file);
            if (decoded == null) return null;
            using var rgba = decoded.Copy(SKColorType.Rgba8888);
            var pixels = new RGBLuminanceSource(rgba.Bytes, rgba.Width, rgba.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
            var reader = new BarcodeReaderGeneric { AutoRotate = true };
            reader.Options.TryHarder = true;
            return reader.Decode(pixels);
        }
    }
}
