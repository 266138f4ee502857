// Stand-in for the face and vector types of the QuintEngine renderer, which is not rebuilt.
using System;
using System.Collections.Generic;

namespace QuintEngine.Objects
{
    public class Face
    {
        public List<Vector3> vertices = new List<Vector3>();
        public List<Vector3> normals = new List<Vector3>();
        public List<Vector2> texCoords = new List<Vector2>();
        public bool useTextures;
    }

    /// <summary>Dispose leaves the values readable: faces still refer to them.</summary>
    public class Vector3 : IDisposable
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public void Dispose() { GC.SuppressFinalize(this); }
    }

    public class Vector2 : IDisposable
    {
        public float U, V;
        public Vector2(float u, float v) { U = u; V = v; }
        public void Dispose() { GC.SuppressFinalize(this); }
    }
}
