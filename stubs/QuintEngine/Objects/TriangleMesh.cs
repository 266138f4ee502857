// Stand-in for the triangle mesh types of the QuintEngine renderer, which is not rebuilt. They hold
// what ObjParser reads and writes; the renderer's vertex buffers are not built.
using System;
using System.Collections.Generic;

namespace QuintEngine.Objects
{
    public interface IDrawableVisual
    {
    }

    public class Vector
    {
        double[] v;
        public Vector(double[] values) { v = values; }
        public double this[int i] { get { return v[i]; } }
    }

    public class Vertex
    {
        double[] pos;
        /// <summary>Null until a normal is read or computed.</summary>
        public Vector Normal;
        public Vertex(double[] position) { pos = position; }
        public double this[int i] { get { return pos[i]; } }
    }

    public class Triangle
    {
        int[] idx;
        public Triangle(int a, int b, int c) { idx = new int[] { a, b, c }; }
        public int this[int i] { get { return idx[i]; } }
    }

    public class TriangleMesh : IDrawableVisual
    {
        public List<Vertex> Vertices = new List<Vertex>();
        List<Triangle> triangles = new List<Triangle>();

        public void Add(Triangle t) { triangles.Add(t); }
        public int Count { get { return triangles.Count; } }
        public Triangle this[int i] { get { return triangles[i]; } }

        /// <summary>
        /// Gives every vertex that has no normal the normalised sum of the face normals of its
        /// triangles.
        /// </summary>
        public void Finish(bool computeMissingNormals)
        {
            if (!computeMissingNormals) return;
            double[][] sums = new double[Vertices.Count][];
            foreach (Triangle t in triangles)
            {
                double[] n = Cross(Sub(Vertices[t[1]], Vertices[t[0]]), Sub(Vertices[t[2]], Vertices[t[0]]));
                for (int k = 0; k < 3; k++)
                {
                    if (Vertices[t[k]].Normal != null) continue;
                    if (sums[t[k]] == null) sums[t[k]] = new double[3];
                    for (int a = 0; a < 3; a++) sums[t[k]][a] += n[a];
                }
            }
            for (int i = 0; i < Vertices.Count; i++)
            {
                if (sums[i] == null) continue;
                double len = Math.Sqrt(sums[i][0] * sums[i][0] + sums[i][1] * sums[i][1] + sums[i][2] * sums[i][2]);
                if (len > 0) Vertices[i].Normal = new Vector(new double[] { sums[i][0] / len, sums[i][1] / len, sums[i][2] / len });
            }
        }

        static double[] Sub(Vertex a, Vertex b) { return new double[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }

        static double[] Cross(double[] u, double[] v)
        {
            return new double[] { u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0] };
        }

        /// <summary>The renderer's vertex buffers are not built by the stand-in.</summary>
        public void SetArrays()
        {
        }
    }
}
