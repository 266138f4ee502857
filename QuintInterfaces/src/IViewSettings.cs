/*
 * Sets the engine's background colour, either from a given Color or from a colour dialog. The
 * dialog's custom colours are kept between calls on the same instance.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using QuintEngine;

namespace QuintInterfaces
{
    public class IViewSettings : IDisposable
    {
        private QuintEngine.QuintEngine engine3D;

        /// <summary>
        /// Null until the first dialog closed with OK; it then feeds the dialog's custom swatches
        /// back in.
        /// </summary>
        private int[] customColors;

        public IViewSettings(ref QuintEngine.QuintEngine engine)
        {
            Link(ref engine);
        }

        public void Link(ref QuintEngine.QuintEngine engine)
        {
            this.engine3D = engine;
        }

        public void ChangeBGColor(Color color)
        {
            // Converts to the engine's ColorOGL type. No redraw is requested here.
            this.engine3D.ESettings.BackColor = new ColorOGL(color);
        }

        public void OpenColorPickDialog()
        {
            ColorDialog dlg = new ColorDialog();
            if (customColors != null) dlg.CustomColors = customColors;
            dlg.FullOpen = true;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                ChangeBGColor(dlg.Color);
                // Custom colours are saved only on OK, so edits made before Cancel are discarded.
                customColors = dlg.CustomColors;
            }
            dlg.Dispose();
        }

        #region /// IDisposable Interface ///
        /// <summary>
        /// Drops the saved colours; the engine itself is left for IQuintEngine to dispose.
        /// </summary>
        public void Dispose()
        {
            customColors = null;
            GC.SuppressFinalize(this);
        }
        #endregion /// IDisposable Interface ///
    }
}
