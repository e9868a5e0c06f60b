// Stand-in for Tin.Core's resource manager (Tin.Core.Services): loads images packed into the
// application by their relative path, e.g. "Resources/Icons/Logo48.png".
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Tin.Core.Services
{
    public interface IResourceManager
    {
        ImageSource GetBitmap(string path);
    }

    public class ResourceManager : IResourceManager
    {
        public ImageSource GetBitmap(string path)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/" + path.TrimStart('/'), UriKind.Absolute);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
