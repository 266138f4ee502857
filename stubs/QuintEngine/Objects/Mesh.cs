// Stand-in for the mesh of the QuintEngine renderer, which is not rebuilt. It keeps the data and
// state its callers set and read; nothing is uploaded to a GPU.
using System;
using System.Collections.Generic;

namespace QuintEngine.Objects
{
    public class Mesh : IDisposable
    {
        public string g;
        public List<Face> faces = new List<Face>();
        public Material material;

        public float[] Vertices = new float[0];
        public float[] Normals = new float[0];
        public float[] Texs = new float[0];

        public float[] Ambient = new float[4];
        public float[] Diffuse = new float[4];
        public float[] Specular = new float[4];
        public float[] ShowAmbient;
        public float[] FAmbient;

        /// <summary>0 is opaque and 1 fully transparent.</summary>
        public float Transparency, FTransparency, PTransparency;
        public bool Hidden, IsFlickerState, useTextures;

        public float[] Center = new float[3];
        public float maxX, maxY, maxZ;

        float[] defAmbient, defDiffuse, defSpecular;
        float defTransparency;
        bool defHidden;

        /// <summary>
        /// The new material shares the colour arrays of the mesh, so colours that BReader writes
        /// into the mesh and overrides written into the material are one and the same.
        /// </summary>
        public Mesh()
        {
            material = new Material();
            material.Ambient = Ambient;
            material.Diffuse = Diffuse;
            material.Specular = Specular;
            ShowAmbient = Ambient;
        }

        /// <summary>
        /// For meshes read from OBJ: builds the flat arrays from the faces, one triple per corner,
        /// takes the colours from the material, then goes on as PrepareBin.
        /// </summary>
        public void Prepare()
        {
            List<float> verts = new List<float>(), norms = new List<float>(), texs = new List<float>();
            foreach (Face f in faces)
            {
                for (int i = 0; i < f.vertices.Count; i++)
                {
                    verts.AddRange(new float[] { f.vertices[i].X, f.vertices[i].Y, f.vertices[i].Z });
                    if (i < f.normals.Count) norms.AddRange(new float[] { f.normals[i].X, f.normals[i].Y, f.normals[i].Z });
                    if (f.useTextures && i < f.texCoords.Count) texs.AddRange(new float[] { f.texCoords[i].U, f.texCoords[i].V });
                }
            }
            SetData(verts.ToArray(), norms.ToArray(), texs.ToArray());
            if (material != null)
            {
                Ambient = WithAlpha(material.Ambient);
                Diffuse = WithAlpha(material.Diffuse);
                Specular = WithAlpha(material.Specular);
            }
            PrepareBin();
        }

        float[] WithAlpha(float[] c)
        {
            return new float[] { c[0], c[1], c[2], material.Alpha };
        }

        /// <summary>
        /// For meshes whose arrays were set by SetData: bounds and centre, then the current
        /// colours, transparency and visibility become the defaults.
        /// </summary>
        public void PrepareBin()
        {
            float[] min, max;
            Bounds(new[] { this }, out min, out max);
            for (int a = 0; a < 3; a++) Center[a] = (min[a] + max[a]) / 2;
            maxX = max[0]; maxY = max[1]; maxZ = max[2];

            ShowAmbient = Ambient;
            defAmbient = (float[])Ambient.Clone();
            defDiffuse = (float[])Diffuse.Clone();
            defSpecular = (float[])Specular.Clone();
            defTransparency = Transparency;
            defHidden = Hidden;
        }

        /// <summary>The smallest and largest coordinates of all vertices; zero without any.</summary>
        internal static void Bounds(IEnumerable<Mesh> meshes, out float[] min, out float[] max)
        {
            min = new[] { float.MaxValue, float.MaxValue, float.MaxValue };
            max = new[] { float.MinValue, float.MinValue, float.MinValue };
            foreach (Mesh m in meshes)
                for (int i = 0; i < m.Vertices.Length; i++)
                {
                    min[i % 3] = Math.Min(min[i % 3], m.Vertices[i]);
                    max[i % 3] = Math.Max(max[i % 3], m.Vertices[i]);
                }
            if (min[0] > max[0]) min = max = new float[3];
        }

        /// <summary>Without textures, texs may be null; Texs is then empty.</summary>
        public void SetData(float[] verts, float[] norms, float[] texs)
        {
            Vertices = verts;
            Normals = norms;
            Texs = texs ?? new float[0];
        }

        /// <summary>A channel of -1 takes the mesh's own ambient channel.</summary>
        public void SetFlickerColor(float[] amb, float transp)
        {
            float[] f = new float[amb.Length];
            for (int i = 0; i < amb.Length; i++)
                f[i] = (amb[i] == -1 && i < Ambient.Length) ? Ambient[i] : amb[i];
            FAmbient = f;
            FTransparency = transp;
        }

        public void SetDefaultProperties()
        {
            Transparency = defTransparency;
            Hidden = defHidden;
        }

        public void SetDefaultMaterials()
        {
            Ambient = (float[])defAmbient.Clone();
            Diffuse = (float[])defDiffuse.Clone();
            Specular = (float[])defSpecular.Clone();
            ShowAmbient = Ambient;
        }

        /// <summary>The stand-in keeps no GPU textures.</summary>
        public void GenerateTextures()
        {
        }

        public void Dispose()
        {
            faces.Clear();
            GC.SuppressFinalize(this);
        }
    }
}
