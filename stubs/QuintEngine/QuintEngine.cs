// Stand-in for the QuintEngine render control. The real control draws the model with OpenGL; this
// one keeps the state its callers set and read, runs the flicker timer, keeps the therapy colours
// and draws only the background colour and the information lines.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using QuintEngine.Objects;

namespace QuintEngine
{
    public class QuintEngine : Control
    {
        /// <summary>The callback code that reports a zoom change.</summary>
        const int ZoomChanged = 11;

        public List<Mesh> Objects = new List<Mesh>();
        /// <summary>The meshes that flicker.</summary>
        public List<Mesh> current = new List<Mesh>();
        public List<string> Info = new List<string>();
        public Timer currentTTimer = new Timer();

        public Scene EScene = new Scene();
        public EngineSettings ESettings = new EngineSettings();
        public FlickerMode FlickerMode_ = FlickerMode.Hightlight;
        public int changeRotate;
        public bool mouseStop, ModelLoaded, resort;
        public string model;

        readonly Action<float, int> callback;
        Color[] therapyColors;
        int therapyStepIndex;
        float[] lightPos = new float[3];

        /// <summary>callback(value, code) reports changes the engine makes itself; code 11 is the zoom.</summary>
        public QuintEngine(Action<float, int> callback)
        {
            this.callback = callback;
            currentTTimer.Interval = 500;
            currentTTimer.Tick += FlickerTick;
        }

        /// <summary>In highlight mode each flickering mesh switches between its flicker and its own ambient.</summary>
        void FlickerTick(object sender, EventArgs e)
        {
            if (FlickerMode_ == FlickerMode.Hightlight)
                foreach (Mesh m in current)
                    m.ShowAmbient = m.ShowAmbient == m.FAmbient ? m.Ambient : m.FAmbient;
            Invalidate();
        }

        public void ResetView()
        {
            EScene.ResetView(this);
            callback(EScene.Zoom, ZoomChanged);
            Invalidate();
        }

        #region Therapy
        /// <summary>Red, green, blue and yellow.</summary>
        public void StartTherapy()
        {
            StartTherapy(1, 0, 0, 0, 1, 0, 0, 0, 1, 1, 1, 0);
        }

        /// <summary>Four colours, channels from 0 to 1, shown one after the other.</summary>
        public void StartTherapy(float R1, float G1, float B1, float R2, float G2, float B2, float R3, float G3, float B3, float R4, float G4, float B4)
        {
            therapyColors = new[] { Rgb(R1, G1, B1), Rgb(R2, G2, B2), Rgb(R3, G3, B3), Rgb(R4, G4, B4) };
            therapyStepIndex = 0;
            Invalidate();
        }

        static Color Rgb(float r, float g, float b)
        {
            return Color.FromArgb((int)(r * 255), (int)(g * 255), (int)(b * 255));
        }

        /// <summary>Moves to the next of the four colours; redraws when updatePresentation is true.</summary>
        public void therapyStep(bool updatePresentation)
        {
            if (therapyColors == null) return;
            therapyStepIndex = (therapyStepIndex + 1) % therapyColors.Length;
            if (updatePresentation) Invalidate();
        }

        public void StopTherapy()
        {
            therapyColors = null;
            Invalidate();
        }
        #endregion Therapy

        #region Drawing
        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        void Draw(Graphics g)
        {
            Color back = therapyColors != null ? therapyColors[therapyStepIndex] : ESettings.BackColor.ToColor();
            g.Clear(back);
            using (Brush text = new SolidBrush(Color.FromArgb(255 - back.R, 255 - back.G, 255 - back.B)))
                for (int i = 0; i < Info.Count; i++)
                    g.DrawString(Info[i], Font, text, 4, 4 + i * Font.Height);
        }

        /// <summary>What the control draws, at its size.</summary>
        public Bitmap Screenshot()
        {
            Bitmap bmp = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1));
            using (Graphics g = Graphics.FromImage(bmp))
                Draw(g);
            return bmp;
        }
        #endregion Drawing

        #region Renderer settings
        /// <summary>The stand-in has no blend functions; the factors are not used.</summary>
        public void SetBodyBlends(int fcta, int fctb)
        {
        }

        /// <summary>The stand-in has no blend functions; the factors are not used.</summary>
        public void SetModelBlends(int fcta, int fctb)
        {
        }

        public void LightPos_Change(float x, float y, float z)
        {
            lightPos = new[] { x, y, z };
        }

        public float[] LightPos_Get()
        {
            return lightPos;
        }

        /// <summary>The stand-in holds no rendering contexts.</summary>
        public void DestroyContexts()
        {
        }
        #endregion Renderer settings

        protected override void Dispose(bool disposing)
        {
            if (disposing) currentTTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
