// Stand-in for the Cairo graphics library (not Cairo): a drawing context on an ImageSurface.
using System;

namespace Cairo
{
    public class Context : IDisposable
    {
        public ImageSurface Target { get; }

        public Context(ImageSurface surface)
        {
            Target = surface;
        }

        public void Dispose()
        {
        }
    }
}
