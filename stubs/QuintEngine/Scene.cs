// Stand-in for the scene of the QuintEngine renderer, which is not rebuilt. It keeps the view state
// (centre, origin, zoom, rotation, scale, projection) that the renderer would draw with.
using System;
using QuintEngine.Objects;

namespace QuintEngine
{
    public class Scene
    {
        const float RotateStep = 5, PanStep = 0.1f;

        public float CenterX, CenterY, CenterZ;
        /// <summary>The pan offset of the view.</summary>
        public float[] Origin = new float[3];
        public float perspectiveDiff;
        /// <summary>0 is the farthest view; each ZoomIn step goes one closer, down to -(MaxZoom - 1).</summary>
        public float Zoom;
        public float MaxZoom = 11;
        public float GlobalScale = 1;
        public bool Perspective;
        /// <summary>Rotation about the horizontal and the vertical axis, in degrees.</summary>
        public float RotationX, RotationY;

        public void ZoomIn() { Zoom = Math.Max(Zoom - 1, -(MaxZoom - 1)); }
        public void ZoomOut() { Zoom = Math.Min(Zoom + 1, 0); }

        public void RotateLeft() { RotateLeft(RotateStep); }
        public void RotateLeft(float degree) { RotationY -= degree; }
        public void RotateRight() { RotateRight(RotateStep); }
        public void RotateRight(float degree) { RotationY += degree; }
        public void RotateUp() { RotateUp(RotateStep); }
        public void RotateUp(float degree) { RotationX -= degree; }
        public void RotateDown() { RotateDown(RotateStep); }
        public void RotateDown(float degree) { RotationX += degree; }

        public void PanLeft() { PanLeft(PanStep); }
        public void PanLeft(float value) { Origin[0] -= value; }
        public void PanRight() { PanRight(PanStep); }
        public void PanRight(float value) { Origin[0] += value; }
        public void PanUp() { PanUp(PanStep); }
        public void PanUp(float value) { Origin[1] += value; }
        public void PanDown() { PanDown(PanStep); }
        public void PanDown(float value) { Origin[1] -= value; }

        /// <summary>
        /// Zoom, rotation, origin and scale go back to their start, and the centre to the middle of
        /// the engine's objects.
        /// </summary>
        public void ResetView(QuintEngine engine)
        {
            Zoom = 0;
            RotationX = RotationY = 0;
            Origin = new float[3];
            GlobalScale = 1;

            float[] min, max;
            Mesh.Bounds(engine.Objects, out min, out max);
            CenterX = (min[0] + max[0]) / 2;
            CenterY = (min[1] + max[1]) / 2;
            CenterZ = (min[2] + max[2]) / 2;
        }
    }
}
