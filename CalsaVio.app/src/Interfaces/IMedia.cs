/*
 * Declares platform calls to open the gallery and clear a file directory.
 */
namespace CalsaVio.app.Interfaces
{
    public interface IMediaService
    {
        void OpenGallery();
        void ClearFileDirectory();
    }
}
