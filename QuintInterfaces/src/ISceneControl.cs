/*
 * Passes view commands (zoom, scale, rotation, pan, the perspective toggle and view reset) to the
 * scene of the engine that IQuintEngine hands in. Most commands call Invalidate after changing the
 * scene so the view redraws. The Zoom setter, ResetView and MouseStop do not invalidate here.
 */
using System;
using QuintEngine;

namespace QuintInterfaces
{
    /// <summary>
    ///  Interface for Quint scene, for managing scene controls, like Zoom, Pan, etc.
    /// </summary>
    public class ISceneControl : IDisposable
    {
        #region /// Variables ///
        private QuintEngine.QuintEngine engine3D;
        #endregion /// Variables ///

        public ISceneControl(ref QuintEngine.QuintEngine engine) { LinkScene(ref engine); }

        /// <summary>
        /// Can rebind this wrapper to another engine after construction.
        /// </summary>
        public void LinkScene(ref QuintEngine.QuintEngine engine)
        {
            this.engine3D = engine;
        }

        public float Zoom
        {
            get { return this.engine3D.EScene.Zoom; }
            set
            {
                this.engine3D.EScene.Zoom = value;
            }
        }

        /// <summary>
        /// Steps GlobalScale by 1; ScaleIn subtracts 1. No limit is applied here.
        /// </summary>
        public void ScaleOut()
        {
            this.engine3D.EScene.GlobalScale += 1;
            this.engine3D.Invalidate();
        }

        public void ScaleIn()
        {
            this.engine3D.EScene.GlobalScale -= 1;
            this.engine3D.Invalidate();
        }

        public void ZoomIn()
        {
            this.engine3D.EScene.ZoomIn();
            this.engine3D.Invalidate();
        }

        public void ZoomOut()
        {
            this.engine3D.EScene.ZoomOut();
            this.engine3D.Invalidate();
        }

        /// <summary>
        /// Resets through the scene, passing the engine, and then redraws. ResetView further down
        /// calls the engine's own reset instead.
        /// </summary>
        public void ResetView_OLD()
        {
            this.engine3D.EScene.ResetView(this.engine3D);
            this.engine3D.Invalidate();
        }

        #region /// Rotations Left, Right, Up, Down ///

        /// <summary>
        /// The overloads without an argument use the scene's default step; the float overloads pass
        /// the step on.
        /// </summary>
        public void RotateLeft()
        {
            this.engine3D.EScene.RotateLeft();
            this.engine3D.Invalidate();
        }
        public void RotateLeft(float degree)
        {
            this.engine3D.EScene.RotateLeft(degree);
            this.engine3D.Invalidate();
        }

        public void RotateRight()
        {
            this.engine3D.EScene.RotateRight();
            this.engine3D.Invalidate();
        }
        public void RotateRight(float degree)
        {
            this.engine3D.EScene.RotateRight(degree);
            this.engine3D.Invalidate();
        }

        public void RotateDown() { this.engine3D.EScene.RotateDown(); this.engine3D.Invalidate(); }
        public void RotateDown(float degree) { this.engine3D.EScene.RotateDown(degree); this.engine3D.Invalidate(); }


        public void RotateUp() { this.engine3D.EScene.RotateUp(); this.engine3D.Invalidate(); }
        public void RotateUp(float degree) { this.engine3D.EScene.RotateUp(degree); this.engine3D.Invalidate(); }
        #endregion /// Rotations Left, Right, Up, Down ///

        #region /// Pans Left, Right, Up, Down ///

        public void PanLeft() { this.engine3D.EScene.PanLeft(); this.engine3D.Invalidate(); }
        public void PanRight() { this.engine3D.EScene.PanRight(); this.engine3D.Invalidate(); }


        public void PanDown() { this.engine3D.EScene.PanDown(); this.engine3D.Invalidate(); }
        public void PanUp() { this.engine3D.EScene.PanUp(); this.engine3D.Invalidate(); }

        public void PanLeft(float value) { this.engine3D.EScene.PanLeft(value); this.engine3D.Invalidate(); }
        public void PanRight(float value) { this.engine3D.EScene.PanRight(value); this.engine3D.Invalidate(); }


        public void PanDown(float value) { this.engine3D.EScene.PanDown(value); this.engine3D.Invalidate(); }
        public void PanUp(float value) { this.engine3D.EScene.PanUp(value); this.engine3D.Invalidate(); }
        #endregion /// Pans Left, Right, Up, Down ///

        /// <summary>
        /// Each call flips the projection, so two calls restore the previous mode.
        /// </summary>
        public void Perspective() { this.engine3D.EScene.Perspective = !this.engine3D.EScene.Perspective; this.engine3D.Invalidate(); }
        public void ResetView() { this.engine3D.ResetView(); }

        /// <summary>
        /// Reads and writes the engine's mouseStop field directly. Flicker_AddID sets it to false.
        /// </summary>
        public bool MouseStop { get { return this.engine3D.mouseStop; } set { this.engine3D.mouseStop = value; } }


        #region ///IDisposable Members///
        /// <summary>
        /// Only suppresses finalization. The engine is not disposed here, because IQuintEngine
        /// disposes it.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        #endregion ///IDisposable Members///

    }
}
