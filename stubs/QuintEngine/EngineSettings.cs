// Stand-in for the settings types of the QuintEngine renderer, which is not rebuilt.
using System.Drawing;

namespace QuintEngine
{
    public enum FlickerMode { Hightlight, Transparency }

    /// <summary>A colour as the renderer takes it: channels from 0 to 1.</summary>
    public class ColorOGL
    {
        public float R, G, B, A;

        public ColorOGL(Color color)
        {
            R = color.R / 255f;
            G = color.G / 255f;
            B = color.B / 255f;
            A = color.A / 255f;
        }

        public Color ToColor()
        {
            return Color.FromArgb((int)(A * 255), (int)(R * 255), (int)(G * 255), (int)(B * 255));
        }
    }

    public class EngineSettings
    {
        public ColorOGL BackColor = new ColorOGL(Color.Black);
    }
}
