/*
 * Builds a list of meshes from OBJ-style text read from embedded assembly resources, with the
 * material library also taken from an embedded resource and handed to MTLReader. Read checks its
 * arguments, stores the texture setting in the static UseTexes that GetFace consults, and calls
 * ReadResource. ReadResource keeps shared lists of positions, texture coordinates and normals,
 * turns each g line into a new mesh and adds each f line as a face of the latest mesh. Faces take
 * entries from those lists by 1-based index, so v, vt and vn lines must come before the faces that
 * use them. Read then disposes the temporary vectors and clears the lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime;
using QuintEngine;
using QuintEngine.Objects;

namespace FileIO
{
    public class OBJReader : IDisposable
    {
        /// <summary>
        /// Split separator shared by every line parser here; with RemoveEmptyEntries, runs of
        /// spaces count as one.
        /// </summary>
        static char[] spaceSeparator = { ' ' };
        /// <summary>
        /// The CI. Culture used for parsing numbers
        /// </summary>
        public static CultureInfo CI = new CultureInfo("");
        /// <summary>
        /// The use texes. Use textures or no
        /// </summary>
        public static Boolean UseTexes;

        /// <summary>
        /// Token 0 is the keyword and tokens 1 to 3 become x, y, z, so "vn 0 1 0" gives (0, 1, 0).
        /// Numbers go through CI, the invariant culture from CultureInfo(""), so '.' is the decimal
        /// separator. Fewer than three numbers throws IndexOutOfRangeException.
        /// </summary>
        static Vector3 LineToV3(string line)
        {
            string[] readStr = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries);
            Vector3 output = new Vector3(Convert.ToSingle(readStr[1], CI),
                                         Convert.ToSingle(readStr[2], CI),
                                         Convert.ToSingle(readStr[3], CI));
            return output;
        }
        /// <summary>
        /// Like LineToV3 but keeps only tokens 1 and 2, as used for vt lines; any third coordinate
        /// is ignored.
        /// </summary>
        static Vector2 LineToV2(string line)
        {
            string[] readStr = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries);
            Vector2 output = new Vector2(Convert.ToSingle(readStr[1], CI),
                                         Convert.ToSingle(readStr[2], CI));
            return output;
        }
        /// <summary>
        /// Gets the face.
        /// </summary>
        /// <returns>
        /// The face.
        /// </returns>
        /// <param name='line'>
        /// Line.
        /// </param>
        /// <param name='m_vertices'>
        /// M_vertices.
        /// </param>
        /// <param name='m_texCoords'>
        /// M_tex coords.
        /// </param>
        /// <param name='m_normals'>
        /// M_normals.
        /// </param>
        static Face GetFace(string line, List<Vector3> m_vertices, List<Vector2> m_texCoords, List<Vector3> m_normals)
        {
            // Each corner token is split on '/' into vertex, texture and normal parts, all
            // 1-based. For "f 1/2/3 4/5/6 7/8/9" the face takes vertices 0, 3, 6, texture
            // coordinates 1, 4, 7 and normals 2, 5, 8 of the shared lists.
            Face output = new Face();
            bool flag = true;
            
            string[] readStr = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries);
            List<string[]> strings = new List<string[]>();
            for (int i = 1; i < readStr.Length; i++)
                strings.Add(readStr[i].Split('/'));

            // Texture coordinates are used only when every corner has a texture part and UseTexes
            // is set; a single "v//vn" corner turns them off for the whole face.
            foreach (string[] strs in strings)
                if (string.IsNullOrEmpty(strs[1])) flag = false;
            output.useTextures = flag && UseTexes;
            foreach (string[] strs in strings)
            {
                output.vertices.Add(m_vertices[Convert.ToInt32(strs[0], CI) - 1]);
                if (flag && UseTexes)

                    output.texCoords.Add(m_texCoords[Convert.ToInt32(strs[1], CI) - 1]);
                // The normal part is read for every corner, so each corner needs all three parts.
                output.normals.Add(m_normals[Convert.ToInt32(strs[2], CI) - 1]);
            }

            return output;
        }
        /// <summary>
        /// Reads the resource.
        /// </summary>
        /// <returns>
        /// The resource.
        /// </returns>
        /// <param name='meshes'>
        /// Meshes.
        /// </param>
        /// <param name='useTextures'>
        /// UseTextures.
        /// </param>
        /// <param name='path'>
        /// Path.
        /// </param>
        /// <param name='m_vertices'>
        /// M_vertices.
        /// </param>
        /// <param name='m_texCoords'>
        /// M_tex coords.
        /// </param>
        /// <param name='m_normals'>
        /// M_normals.
        /// </param>
        /// <param name='materials'>
        /// Materials.
        /// </param>
        int ReadResource(ref List<Mesh> meshes, bool useTextures, string path, List<Vector3> m_vertices, List<Vector2> m_texCoords, List<Vector3> m_normals, List<Material> materials, bool male)
        {
            // The model text comes from one of two embedded resources chosen by male; the path
            // argument is only passed on to MTLReader.
            Stream f = null;
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            if (male)
               f = assembly.GetManifestResourceStream("FileIO.a1.rsc");
            else
               f = assembly.GetManifestResourceStream("FileIO.a4.rsc");
            StreamReader sr = new StreamReader(f);
            while (!sr.EndOfStream)
            {
                String line = sr.ReadLine();

                try
                {
                    if (!String.IsNullOrEmpty(line))
                    {
                        // A '#' anywhere skips the whole line, not just the text after it.
                        if (line.Contains("#"))
                        {
                            continue;
                        }

                        // Dispatch is on the first character only, so "mtllib" and any other line
                        // starting with 'm' take the same branch.
                        switch (line[0])
                        {

                            case 'v':
                                // The second character separates v, vt and vn; vt lines are
                                // dropped when textures are off, and GetFace then never indexes
                                // them because Read set UseTexes from the same flag.
                                if (line[1] == ' ')
                                    m_vertices.Add(LineToV3(line));             //V line
                                else if (line[1] == 't' && useTextures)
                                    m_texCoords.Add(LineToV2(line)); // Vt line
                                else if (line[1] == 'n')
                                    m_normals.Add(LineToV3(line));             // Vn line
                                break;
                            // Faces go to the newest mesh, so a g line must come before them; with
                            // an empty list the index is out of range and the catch below rethrows
                            // it as the generic exception.
                            case 'f':
                                //f line
                                meshes[meshes.Count - 1].faces.Add(GetFace(line, m_vertices, m_texCoords, m_normals));
                                break;
                            case 'u':               // us line
                                // The material is looked up among those loaded so far, so the
                                // mtllib line must come first; with no match Find yields the
                                // type's default value, and any exception here is swallowed so the
                                // line is skipped.
                                try
                                {
                                    string mtName = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1];
                                    meshes[meshes.Count - 1].material = materials.Find(delegate(Material m) { return m.NAME == mtName; });
                                }
                                catch { }
                                break;
                            case 'm':               // mtllib line
                                int count;
                                string mtllibName = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1];
                                Stream ns;
                                // The library resource is chosen by whether the mtllib name
                                // contains "female"; MTLReader.ReadStream adds to the shared
                                // materials list through ref, and its count output is not used.
                                if (mtllibName.Contains("female"))
                                     ns = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FileIO.a3.rsc");
                                else
                                {
                                     ns = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FileIO.a2.rsc");
                                }
                                MTLReader.ReadStream(path, ns, out count, ref materials, useTextures);

                                break;
                            case 's':               // s line
                                break;
                            case 'o':
                                break;
                            case 'g':
                                // Each g line starts a new mesh named by its second token; a bare
                                // "g" with no name throws and is rethrown as the generic
                                // exception.
                                meshes.Add(new Mesh());
                                meshes[meshes.Count - 1].g = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1];
                                break;
                            // Any other first character is skipped, which here has the same effect
                            // as break.
                            default:
                                continue;
                        }
                    }
                }
                catch (OverflowException ex)
                {
                    // Overflow and format errors keep their type while anything else becomes a
                    // plain Exception; each carries the inner exception's text in its message.
                    throw new OverflowException("Overflow exception occured in OBJREADER\n" + ex.ToString());
                }
                catch (FormatException ex)
                {
                    throw new FormatException("Format exception occured in OBJREADER\n" + ex.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception("Unexpected exception occured in OBJREADER\n" + ex.ToString());
                }
            }

            
            sr.Close(); f.Close();
            
            GC.Collect(); 

            // The return value is always 0, and Read ignores it.
            return 0;
        }
        /// <summary>
        /// Read the specified path, fileName, meshes, useTextures and fromResources.
        /// </summary>
        /// <param name='path'>
        /// Path.
        /// </param>
        /// <param name='fileName'>
        /// File name.
        /// </param>
        /// <param name='meshes'>
        /// Meshes.
        /// </param>
        /// <param name='useTextures'>
        /// Use textures.
        /// </param>
        /// <param name='fromResources'>
        /// If set to <c>true</c>, the model is read from the embedded resources and no file is checked.
        /// </param>
        public int Read(string path, string fileName, ref List<Mesh> meshes, bool useTextures, bool fromResources)
        {
            List<Vector3> m_vertices = new List<Vector3>();
            List<Vector2> m_texCoords = new List<Vector2>();
            List<Vector3> m_normals = new List<Vector3>();
            List<Material> materials = new List<Material>();
            UseTexes = useTextures;
            // An empty name is logged, Qlog is closed and ArgumentNullException is raised before
            // any list is filled.
            if (String.IsNullOrEmpty(fileName))
            {
                Qlog.WriteMessage("Model resource read : Null/Empty filename received");
                Qlog.Close();
                throw new ArgumentNullException("fileName");
            }
            if (!fromResources)
            {
                // path and fileName are joined by plain concatenation, so path needs its own
                // trailing separator, e.g. "models/" plus "body.obj".
                if (!File.Exists(path + fileName))
                {
                    Qlog.WriteMessage("Model resource read : No model resource file found at " + path + fileName);
                    Qlog.Close();
                    throw new ArgumentException("Objects file not found at" + path + fileName, "fileName");
                }
            }
            bool male = false;
            // Any 'f' in fileName selects the other resource: "body.obj" sets male, while
            // "female.obj" and "figure.obj" do not.
            if (!fileName.Contains("f")) male = true;
                ReadResource(ref meshes, useTextures, path, m_vertices, m_texCoords, m_normals, materials, male);

            // The temporary vectors are disposed and the lists cleared only after ReadResource
            // returns normally; an exception from it skips this step.
            m_normals.ForEach(delegate(Vector3 N) { N.Dispose(); });
            m_normals.Clear();
            m_vertices.ForEach(delegate(Vector3 V) { V.Dispose(); });
            m_vertices.Clear();
            m_texCoords.ForEach(delegate(Vector2 T) { T.Dispose(); });
            m_texCoords.Clear();
            GC.Collect();
            Qlog.WriteMessage("Model resource read : OK");
            // Returns 1 once reading succeeds; failures surface as exceptions, not as other return
            // values.
            return 1;
        }

        /// <summary>
        /// Dispose only suppresses finalization; instances hold no fields, only the class-wide
        /// statics.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            
        }
    }

}
