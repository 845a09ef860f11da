// Stands in for Xam.Plugin.Media (CrossMedia, IMedia, MediaFile): photos come from the phone stand-in's gallery.
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Takes no options here, unlike the plugin's PickPhotoAsync, which accepts optional
        /// PickMediaOptions.
        /// </summary>
        public async Task<MediaFile> PickPhotoAsync()
        {
            string[] files = await Android.Phone.Hardware.PickFromGallery();
            return files.Length == 0 ? null : new MediaFile(files[0]);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        Task<MediaFile> PickPhotoAsync();
    }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
    }
}
