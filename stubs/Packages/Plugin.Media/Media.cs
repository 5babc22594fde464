// Stand-in for the Media plugin: picking a photo asks the phone's user (Stubs.Phone.Ask); the host
// answers with the path of an image file, or with nothing to cancel.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        public bool IsPickPhotoSupported { get; private set; }

        public Task<bool> Initialize()
        {
            IsPickPhotoSupported = true;
            return Task.FromResult(true);
        }

        public async Task<MediaFile> PickPhotoAsync()
        {
            string path = await Stubs.Phone.Ask("Galleria: scegli una foto (photo FILE)");
            return string.IsNullOrWhiteSpace(path) ? null : new MediaFile(path.Trim());
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public class MediaFile : IDisposable
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }
}
