/*
 * Parses Wavefront .obj text into a TriangleMesh and writes a TriangleMesh back out as .obj text.
 * Parsing reads line by line, keeping v positions, vn normals and f faces, turning 1-based and
 * negative indices into 0-based vertex indices and splitting polygons into triangles; other line
 * kinds are ignored. Numbers are read and written with '.' as the decimal separator whatever the
 * current culture. After the last line, Parse calls Finish and then SetArrays on the mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime;
using QuintEngine.Objects;

namespace FileIO
{
    public static class ObjParser
    {
        /// <summary>
        /// Fills a new TriangleMesh from fileName and appends it to visuals only after parsing
        /// returns, so a parse exception leaves visuals unchanged.
        /// </summary>
        public static void Parse(string fileName, List<IDrawableVisual> visuals)
        {
            TriangleMesh mesh = new TriangleMesh();
            using (StreamReader file = new StreamReader(fileName))
                Parse(file, mesh);
            visuals.Add(mesh);
        }
        public static void Parse(StreamReader file, IDrawableVisual aMesh)
        {
            // Any IDrawableVisual that is not a TriangleMesh makes this cast throw
            // InvalidCastException before a line is read.
            TriangleMesh mesh = ((TriangleMesh)aMesh);
            string line = null;
            Vertex vert;
            Vector normal;
            string[] items;
            int vertexIndex = 0, normalIndex = 0;
            int A, B, C;
            List<Vector> normals = new List<Vector>();

            // A fresh NumberFormatInfo with '.' as decimal separator keeps "1.5" parsing as one
            // and a half on machines whose culture uses a comma.
            NumberFormatInfo provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";

            
            line = file.ReadLine();
            while (line != null)
            {
                // Tabs become spaces and empty entries are dropped, so a v line with tabs or
                // doubled spaces still yields the tokens v, x, y, z.
                line = line.Replace("\t", " ").Trim();
                items = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (items.Length > 0 && items[0] == "v")
                {
                    double[] pos = new double[3];
                    pos[0] = Double.Parse(items[1], NumberStyles.Float, provider);
                    pos[1] = Double.Parse(items[2], NumberStyles.Float, provider);
                    pos[2] = Double.Parse(items[3], NumberStyles.Float, provider);
                    vert = new Vertex(pos);
                    mesh.Vertices.Add(vert);
                    vertexIndex++;
                }
                else if (items.Length > 0 && items[0] == "vn")
                {
                    double[] pos = new double[3];
                    pos[0] = Double.Parse(items[1], NumberStyles.Float, provider);
                    pos[1] = Double.Parse(items[2], NumberStyles.Float, provider);
                    pos[2] = Double.Parse(items[3], NumberStyles.Float, provider);
                    normal = new Vector(pos);
                    normals.Add(normal);
                    // The nth vn goes to the nth v; a face that names normal indices then gives
                    // its corners the normals it names.
                    if (normalIndex < mesh.Vertices.Count) mesh.Vertices[normalIndex].Normal = normal;
                    normalIndex++;
                }
                else if (items.Length > 0 && items[0] == "f")
                {
                    // Only the first corner decides which form is parsed; the text before each
                    // corner's first '/' is its vertex index, and the normal parts are handled
                    // further down.
                    if (items[1].Contains("/"))
                    {
                        //1/9/17 2/9/17 3/9/17
                        A = int.Parse(items[1].Substring(0, items[1].IndexOf('/')), provider) - 1;
                        B = int.Parse(items[2].Substring(0, items[2].IndexOf('/')), provider) - 1;
                        C = int.Parse(items[3].Substring(0, items[3].IndexOf('/')), provider) - 1;

                    }
                    else
                    {
                        // OBJ indices start at 1, so subtracting 1 maps "f 1 2 3" to vertices 0,
                        // 1, 2.
                        A = int.Parse(items[1], provider) - 1;
                        B = int.Parse(items[2], provider) - 1;
                        C = int.Parse(items[3], provider) - 1;
                    }
                    //A-B-C

                    if (A < 0)
                    {
                        // Negative indices count back from the latest vertex, -1 being the last.
                        // With 10 vertices, "f -3 -2 -1" gives A, B, C of -4, -3, -2 and then 7,
                        // 8, 9. The sign of A alone decides whether all three are shifted.
                        A += mesh.Vertices.Count + 1;
                        B += mesh.Vertices.Count + 1;
                        C += mesh.Vertices.Count + 1;

                    }

                    mesh.Add(new Triangle(A, B, C));
                    // Corners past the third make a fan around the first one, so the quad 1 2 3 4
                    // gives the triangles 1 2 3 and 1 3 4.
                    for (int k = 4; k < items.Length; k++)
                    {
                        B = C;
                        // Each extra corner takes its index from the text before any '/', and a
                        // negative one is shifted on its own.
                        C = int.Parse(items[k].Split('/')[0], provider) - 1;
                        if (C < 0) C += mesh.Vertices.Count + 1;
                        mesh.Add(new Triangle(A, B, C));
                    }
                    // In the "v/vt/vn" and "v//vn" forms the third part picks the corner's normal.
                    for (int k = 1; k < items.Length; k++)
                    {
                        // Corners with fewer than three parts or an empty normal part keep
                        // whatever normal they already hold.
                        string[] parts = items[k].Split('/');
                        if (parts.Length < 3 || parts[2] == "") continue;
                        int v = int.Parse(parts[0], provider) - 1, n = int.Parse(parts[2], provider) - 1;
                        // The normal index is resolved like the vertex index: 0-based, or counted
                        // from the end of the normal list when negative. A vertex shared by
                        // several faces ends up with the normal of the last corner that names it.
                        mesh.Vertices[v < 0 ? v + mesh.Vertices.Count + 1 : v].Normal = normals[n < 0 ? n + normals.Count + 1 : n];
                    }

                }

                line = file.ReadLine();
            }
            if (vertexIndex == normalIndex)
            {
                mesh.Finish(true);
            }
            else
            {
                mesh.Finish(true);
            }

            // SetArrays follows Finish, and both run once, after every line has been added.
            mesh.SetArrays();
        }
        /// <summary>
        /// Writes every vertex, then normals if present, then one face line per triangle, all with
        /// 1-based indices.
        /// </summary>
        public static void WriteOBJ(string filename, TriangleMesh rMesh)
        {
            bool bWriteNormals = false;
            int a; int b; int c;

            NumberFormatInfo provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";

            // Only the first vertex is tested: if it carries a normal, a vn line is written for
            // every vertex.
            if (rMesh.Vertices[0].Normal != null) bWriteNormals = true;
            using (StreamWriter fileWriter = new StreamWriter(filename))
            {
                fileWriter.WriteLine("# ObjHeader");
                for (int i = 0; i < rMesh.Vertices.Count; i++)
                {
                    fileWriter.WriteLine("v " + rMesh.Vertices[i][0].ToString(provider) + " " + rMesh.Vertices[i][1].ToString(provider) + " " + rMesh.Vertices[i][2].ToString(provider));
                }
            
                if (bWriteNormals)
                {
                    // Normals are written in vertex order, one per vertex, so a vertex's vn index
                    // equals its v index.
                    for (int i = 0; i < rMesh.Vertices.Count; i++)
                    {
                        fileWriter.WriteLine("vn " + rMesh.Vertices[i].Normal[0].ToString(provider) + " " + rMesh.Vertices[i].Normal[1].ToString(provider) + " " + rMesh.Vertices[i].Normal[2].ToString(provider));
                    }
                }
                if (bWriteNormals)
                {
                    for (int i = 0; i < rMesh.Count; i++)
                    {
                        // Triangle corners are 0-based in memory; adding 1 gives OBJ indices, so
                        // (0, 4, 7) is written as "f 1//1 5//5 8//8".
                        a = rMesh[i][0] + 1; b = rMesh[i][1] + 1;  c = rMesh[i][2] + 1;
                        fileWriter.WriteLine("f " + a + "//" + a + " " + b + "//" + b + " " + c + "//" + c);
                    }
                
                }
                else
                {
                    for (int i = 0; i < rMesh.Count; i++)
                    {
                        a = rMesh[i][0] + 1; b = rMesh[i][1] + 1; c = rMesh[i][2] + 1;
                        // Without normals each face lists only vertex indices, e.g. "f 1 5 8".
                        fileWriter.WriteLine("f " + a + " " + b + " " + c);
                    }
                
                }
            }
        }
    }
}
