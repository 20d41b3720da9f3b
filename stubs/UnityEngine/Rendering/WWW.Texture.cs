// Stand-in for the engine's WWW, its texture part: the downloaded image (PNG or JPEG, decoded by
// the StbImageSharp package) as a new texture.
using StbImageSharp;

namespace UnityEngine
{
    public partial class WWW
    {
        /// <summary>A new texture of the downloaded image; null while downloading, after an error, or when the data is no image.</summary>
        public Texture2D texture
        {
            get
            {
                if (!isDone || error != null)
                    return null;
                ImageResult image;
                try
                {
                    image = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
                }
                catch (System.Exception)
                {
                    return null;
                }
                Texture2D texture = new Texture2D(image.Width, image.Height, TextureFormat.ARGB32, false, false);
                Color32[] pixels = new Color32[image.Width * image.Height];
                // The image's rows run top down; a texture's run bottom up.
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < image.Width; x++)
                    {
                        int o = ((image.Height - 1 - y) * image.Width + x) * 4;
                        pixels[y * image.Width + x] = new Color32(image.Data[o], image.Data[o + 1], image.Data[o + 2], image.Data[o + 3]);
                    }
                }
                texture.SetPixels32(pixels);
                texture.Apply();
                return texture;
            }
        }
    }
}
