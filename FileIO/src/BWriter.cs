/*
 * Writes a list of meshes to a binary file and reads such a file back into meshes, so the writer's
 * byte layout and the reader's offsets must stay in step. Each mesh becomes one record: a two-byte
 * '@' marker, a four-byte index, the length-prefixed g string, three Int32 counts, the vertex,
 * normal and texture floats, twelve colour floats and a length-prefixed texture name. The reader
 * walks the stream record by record until a read returns no bytes, appending each rebuilt mesh to
 * the caller's list. The .obj entry point ends in NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace FileIO
{
    /// <summary>
    /// Provides funcs to convert e.g. model to binary files.
    /// </summary>
    public class BWriter
    {
        /// <summary>
        /// Converts .Obj file to Binary fromat
        /// </summary>
        /// <param name="source_obj">
        /// Source .obj file
        /// </param>
        /// <param name="dest_bin">
        /// Output binary file
        /// </param>
        public static void ConvertObjToBinary(string source_obj, string dest_bin)
        {
            // A missing source raises a plain Exception; an existing one is opened, its reader
            // disposed, and the method then throws NotSupportedException, so no output file is
            // created.
            if (!File.Exists(source_obj))
                throw new Exception("Source file doesn't exists");
            FileStream file = File.OpenRead(source_obj);
            StreamReader sr = new StreamReader(file);
            //-+-This part of package is not supported now-+-//
            //Use ConvertMToBinary instead
            sr.Dispose();
            throw new NotSupportedException("Not supported now");          
        }
        /// <summary>
        /// Converts meshes to Binary fromat
        /// </summary>
        /// <param name="meshes">
        /// Source List{Mesh]. Set Usetextures to false
        /// </param>
        /// <param name="dest_bin">
        /// Output binary file
        /// </param>
        public static void ConvertMToBinary(List<QuintEngine.Objects.Mesh> meshes, string dest_bin)
        {
            // File.Create replaces any existing file at dest_bin; records follow the list order,
            // so mesh i becomes the i-th record.
            FileStream stream = File.Create(dest_bin);
            BinaryWriter bw = new BinaryWriter(stream);
            for(int i = 0; i < meshes.Count; i++)
            {
                // GetBytes on a char yields two bytes, which is why the reader takes exactly two
                // bytes and tests them for '@' before parsing a record.
                bw.Write(BitConverter.GetBytes('@'));
                // The four-byte index is written for each record, but the reader skips it without
                // checking it.
                bw.Write(BitConverter.GetBytes(i));
                // BinaryWriter.Write(string) adds a length prefix, and ReadString in the reader
                // relies on that prefix to find where g ends.
                bw.Write(meshes[i].g);
                // The counts are array lengths in elements, not bytes; the reader multiplies each
                // by sizeof(float). Example: 9 vertex values, 9 normal values and 6 texture values
                // give counts 9, 9, 6 and then 96 bytes of float data.
                bw.Write(BitConverter.GetBytes(meshes[i].Vertices.Length));
                bw.Write(BitConverter.GetBytes(meshes[i].Normals.Length));
                bw.Write(BitConverter.GetBytes(meshes[i].Texs.Length));

                // Order is vertices, then normals, then texture values, and the reader fills its
                // three arrays in that same order.
                for (int j = 0; j < meshes[i].Vertices.Length; j++)
                {
                    bw.Write(BitConverter.GetBytes(meshes[i].Vertices[j]));
                }
                for (int j = 0; j < meshes[i].Normals.Length; j++)
                {
                    bw.Write(BitConverter.GetBytes(meshes[i].Normals[j]));
                }
                for (int j = 0; j < meshes[i].Texs.Length; j++)
                {
                    bw.Write(BitConverter.GetBytes(meshes[i].Texs[j]));
                }
                // The twelve colour values go in a fixed order, Ambient, Diffuse, Specular, four
                // each, which the reader takes back as one 48-byte block at offsets 0 to 44.
                bw.Write(BitConverter.GetBytes(meshes[i].Ambient[0]));
                bw.Write(BitConverter.GetBytes(meshes[i].Ambient[1]));
                bw.Write(BitConverter.GetBytes(meshes[i].Ambient[2]));
                bw.Write(BitConverter.GetBytes(meshes[i].Ambient[3]));

                bw.Write(BitConverter.GetBytes(meshes[i].Diffuse[0]));
                bw.Write(BitConverter.GetBytes(meshes[i].Diffuse[1]));
                bw.Write(BitConverter.GetBytes(meshes[i].Diffuse[2]));
                bw.Write(BitConverter.GetBytes(meshes[i].Diffuse[3]));

                bw.Write(BitConverter.GetBytes(meshes[i].Specular[0]));
                bw.Write(BitConverter.GetBytes(meshes[i].Specular[1]));
                bw.Write(BitConverter.GetBytes(meshes[i].Specular[2]));
                bw.Write(BitConverter.GetBytes(meshes[i].Specular[3]));

                // An empty or null texture is stored as the text "null", so every record still
                // ends with a string for ReadString to consume.
                if (!String.IsNullOrEmpty(meshes[i].material.texture))
                    bw.Write(meshes[i].material.texture);
                else
                    bw.Write("null");
            }

            stream.Close();

        }
    }

    /// <summary>
    /// Provides funcs to read binary file
    /// </summary>
    public class BReader
    {
        /// <summary>
        /// Read binary model file
        /// </summary>
        /// <param name="src_bin">
        /// Source binary file
        /// </param>
        /// <param name="meshes">
        /// List of prepared meshes
        /// </param>
        /// <param name="UseTextures">
        /// Allow or no to use Textures
        /// </param>
        public static void ReadBinary(string src_bin, List<QuintEngine.Objects.Mesh> meshes, bool UseTextures)
        {
            // The stream is read sequentially; each loop pass either rebuilds one mesh or skips
            // two bytes that are not the '@' marker.
            FileStream stream = File.OpenRead(src_bin);
            BinaryReader br = new BinaryReader(stream);
            byte[] buff = null;
            int vertexcount = 0, normalcount = 0, texcount = 0;
            while (true)
            {
                if (br.BaseStream.Position <= br.BaseStream.Length)
                {

                    // ReadBytes returns an empty array once the stream is at its end, which is the
                    // normal way out of the loop.
                    buff = br.ReadBytes(2);
                    if (buff.Length == 0)
                        break;
                    // If the two bytes are not '@', nothing else is read, so the next pass tries
                    // the following two bytes.
                    if (BitConverter.ToChar(buff, 0) == '@')
                    {
                        QuintEngine.Objects.Mesh mesh = new QuintEngine.Objects.Mesh();
                        // The record index is consumed and discarded.
                        buff = br.ReadBytes(4);
                        mesh.g = br.ReadString();
                        // The three counts come as one 12-byte block: vertices at offset 0,
                        // normals at 4, texture values at 8.
                        buff = br.ReadBytes(12);
                        vertexcount = BitConverter.ToInt32(buff, 0);
                        normalcount = BitConverter.ToInt32(buff, 4);
                        texcount = BitConverter.ToInt32(buff, 8);
                        float[] verts = new float[vertexcount], norms = new float[normalcount], texs = new float[texcount];
                        // Each array is read as count times 4 bytes; a truncated file returns a
                        // shorter buffer and ToSingle then throws.
                        buff = br.ReadBytes(vertexcount * sizeof(float));
                        for (int j = 0; j < vertexcount; j++)
                            verts[j] = BitConverter.ToSingle(buff, j * sizeof(float));

                        buff = br.ReadBytes(normalcount * sizeof(float));
                        for (int j = 0; j < normalcount; j++)
                            norms[j] = BitConverter.ToSingle(buff, j * sizeof(float));

                        buff = br.ReadBytes(texcount * sizeof(float));
                        for (int j = 0; j < texcount; j++)
                            texs[j] = BitConverter.ToSingle(buff, j * sizeof(float));

                        // The texture values were already consumed above, so the stream stays
                        // aligned for the colour block even when they are dropped here by passing
                        // null.
                        if (UseTextures)
                            mesh.SetData(verts, norms, texs);
                        else
                            mesh.SetData(verts, norms, null);

                        // Offsets step by 4 bytes: Ambient 0 to 12, Diffuse 16 to 28, Specular 32
                        // to 44, matching the write order.
                        buff = br.ReadBytes(12 * sizeof(float));
                        mesh.Ambient[0] = BitConverter.ToSingle(buff, 0);
                        mesh.Ambient[1] = BitConverter.ToSingle(buff, 4);
                        mesh.Ambient[2] = BitConverter.ToSingle(buff, 8);
                        mesh.Ambient[3] = BitConverter.ToSingle(buff, 12);

                        mesh.Diffuse[0] = BitConverter.ToSingle(buff, 16);
                        mesh.Diffuse[1] = BitConverter.ToSingle(buff, 20);
                        mesh.Diffuse[2] = BitConverter.ToSingle(buff, 24);
                        mesh.Diffuse[3] = BitConverter.ToSingle(buff, 28);

                        mesh.Specular[0] = BitConverter.ToSingle(buff, 32);
                        mesh.Specular[1] = BitConverter.ToSingle(buff, 36);
                        mesh.Specular[2] = BitConverter.ToSingle(buff, 40);
                        mesh.Specular[3] = BitConverter.ToSingle(buff, 44);

                        // ReadString returns the stored text, so a mesh written without a texture
                        // reads back as the four-character string "null".
                        mesh.material.texture = br.ReadString();

                        if (mesh.material.texture != null)
                        {
                            // The folder is src_bin up to and including its last directory
                            // separator; with '/' as separator, "data/models/car.bin" gives
                            // "data/models/", and a bare file name gives "".
                            string[] split = src_bin.Split(Path.DirectorySeparatorChar);
                            string folder = "";
                            for (int i = 0; i < split.Length - 1; i++)
                                folder += split[i] + Path.DirectorySeparatorChar;
                            mesh.material.folderTexPath = folder;
                        }

                        // Meshes are appended to the caller's list, so any entries already there
                        // stay ahead of the new ones.
                        meshes.Add(mesh);
                    }
                }
                else
                    break;
            }
            stream.Close();
        }
    }
}
