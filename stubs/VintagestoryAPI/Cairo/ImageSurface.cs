// Stand-in for the Cairo graphics library (not Cairo): a surface that records what is drawn on it.
using System;
using System.Collections.Generic;

namespace Cairo
{
    public enum Format
    {
        Argb32
    }

    public class ImageSurface : IDisposable
    {
        public Format Format { get; }
        public int Width { get; }
        public int Height { get; }

        /// <summary>One line per thing drawn, in the order drawn.</summary>
        public List<string> Drawn { get; } = new List<string>();

        public ImageSurface(Format format, int width, int height)
        {
            Format = format;
            Width = width;
            Height = height;
        }

        public void Dispose()
        {
        }
    }
}
