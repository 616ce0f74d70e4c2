// Stand-in for the game's bitmaps (not the game): an image loaded from an asset, drawn onto a Cairo surface.
using System;
using Cairo;

namespace Vintagestory.API.Client
{
    public class BitmapRef : IDisposable
    {
        /// <summary>Where the image was loaded from.</summary>
        public string Name { get; }
        public int Width { get; }
        public int Height { get; }
        public bool Disposed { get; private set; }

        public BitmapRef(string name, int width, int height)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }

    public static class BitmapSurfaceExtensions
    {
        /// <summary>Draws the bitmap scaled into the given rectangle of the surface.</summary>
        public static void Image(this ImageSurface surface, BitmapRef bitmap, int x, int y, int width, int height)
        {
            if (bitmap.Disposed)
            {
                throw new ObjectDisposedException(bitmap.Name);
            }
            surface.Drawn.Add($"{bitmap.Name} at {x},{y} size {width}x{height}");
        }
    }
}
