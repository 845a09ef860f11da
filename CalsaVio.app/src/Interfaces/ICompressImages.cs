/*
 * Declares a platform service that compresses an image file given its path.
 */
namespace CalsaVio.app.Interfaces
{
    public interface ICompressImages
    {
        string CompressImage(string path);
    }
}
