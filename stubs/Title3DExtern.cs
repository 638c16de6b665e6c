// Stand-in for the background video decoder (Title3DExtern), which is outside code and not rebuilt
// here. It decodes nothing: each call writes one line to Console.Out with its arguments, and
// RenderToImage leaves the image as it is.
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Title3DExtern
{
    // size, source file and offset of the background
    public class BgRenderParam
    {
        public BgRenderParam(int width, int height, string source, double offset)
        {
            Width = width;
            Height = height;
            Source = source;
            Offset = offset;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public string Source { get; private set; }
        public double Offset { get; private set; }
    }

    public class BackgroundRender
    {
        public void Init()
        {
            Console.WriteLine("BackgroundRender: init");
        }
        public void ShutDown()
        {
            Console.WriteLine("BackgroundRender: shut down");
        }
        public void SetParam(BgRenderParam param)
        {
            Console.WriteLine(String.Format(CultureInfo.InvariantCulture, "BackgroundRender: param {0}x{1} {2} offset {3}",
                param.Width, param.Height, param.Source, param.Offset));
        }
        public void Seek(double time)
        {
            Console.WriteLine("BackgroundRender: seek " + time.ToString(CultureInfo.InvariantCulture));
        }
        public void Play(double from, double to)
        {
            Console.WriteLine(String.Format(CultureInfo.InvariantCulture, "BackgroundRender: play {0} to {1}", from, to));
        }
        // no frame is decoded, so the image's Source stays as it is
        public void RenderToImage(Image image)
        {
        }
    }
}
