/*
 * Checks the model-file readers and writers: OBJReader over the two anatomy models read by file
 * name alone, MTLReader over material files and streams, ObjParser's parsing, normals and
 * write-back round trip, and the binary writer and reader. Apart from those two models, every test
 * writes its inputs into a fresh directory from TestFiles.NewDir and reads only files it created.
 * The expectations are worked geometry, so a change to parsing, index handling or normal
 * computation shows up as a specific wrong number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FileIO;
using QuintEngine.Objects;
using Xunit;

namespace Quint.Tests
{
    public class ModelReaderTests
    {
        /// <summary>
        /// Asserts that Read returns 1 and hands back the meshes it filled, without calling
        /// Prepare, so each caller prepares the meshes as it needs.
        /// </summary>
        internal static List<Mesh> ReadModel(string fileName)
        {
            List<Mesh> meshes = new List<Mesh>();
            using (OBJReader reader = new OBJReader())
                Assert.Equal(1, reader.Read("", fileName, ref meshes, false, true));
            return meshes;
        }

        [Theory]
        [InlineData("anatomy_human_male.obj", "male_", 1.25f, 0.13f)]
        [InlineData("anatomy_human_female.obj", "female_", 1.175f, 0.124f)]
        public void ReadsModelResourceWithMaterialsAndPreparesMeshes(string fileName, string material, float heartY, float heartMaxX)
        {
            List<Mesh> meshes = ReadModel(fileName);

            // The group names come back in file order, and each material name is the model's
            // prefix followed by the group name.
            Assert.Equal(new[] { "skull", "brain", "heart", "liver" }, meshes.Select(m => m.g));
            foreach (Mesh m in meshes)
            {
                Assert.Equal(material + m.g, m.material.NAME);
                m.Prepare();
                // Four triangles, three corners each, three floats per corner.
                Assert.Equal(36, m.Vertices.Length);
                Assert.Equal(36, m.Normals.Length);
                Assert.Empty(m.Texs);
                // Prepare gives the ambient colour a fourth component of 1 after the material's
                // three.
                Assert.Equal(new[] { m.material.Ambient[0], m.material.Ambient[1], m.material.Ambient[2], 1f }, m.Ambient);
                Assert.Equal(0.2f, m.Specular[0]);
            }
            Mesh heart = meshes[2];
            Assert.Equal(heartMaxX, heart.maxX, 4);
            // The heart's x extent runs from 0.03 to heartMaxX, and its centre is the midpoint:
            // (0.03 + 0.13) / 2 = 0.08 for the male model.
            Assert.Equal((0.03f + heartMaxX) / 2, heart.Center[0], 4);
            // Vertices[1] is the y of the first corner.
            Assert.Equal(heartY, heart.Vertices[1], 4);
        }

        [Fact]
        public void ReadingWithoutFileNameOrMissingFileThrows()
        {
            List<Mesh> meshes = new List<Mesh>();
            // An empty file name throws ArgumentNullException, and a file absent from the folder
            // throws exactly ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new OBJReader().Read("", "", ref meshes, false, true));
            Assert.Throws<ArgumentException>(() => new OBJReader().Read(TestFiles.NewDir(), "male.obj", ref meshes, false, false));
        }

        [Fact]
        public void ReadsMaterialFileWithAndWithoutTextures()
        {
            string dir = TestFiles.NewDir();
            // The text mixes tabs, leading spaces and doubled spaces, which the reader must all
            // skip. Ns, Ni, d and illum fill Shininess, Ior, Alpha and Illumination, and map_Kd
            // and map_d fill the two texture names.
            File.WriteAllText(dir + "m.mtl",
                "# comment\nnewmtl bone\n\tKa 0.1 0.2 0.3\n  Kd 0.4  0.5 0.6\nKs 1 1 1\nNs 32\nNi 1.5\nd 0.75\nillum 2\n  map_Kd bone.png\nmap_d alpha.png\n" +
                "newmtl skin\nKa 1 0 0\nillum x\n");

            List<Material> mats = new List<Material>();
            int error;
            MTLReader.Read(dir, "m.mtl", out error, ref mats, true);

            Assert.Equal(0, error);
            Assert.Equal(2, mats.Count);
            Material bone = mats[0];
            Assert.Equal("bone", bone.NAME);
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f }, bone.Ambient);
            Assert.Equal(new[] { 0.4f, 0.5f, 0.6f }, bone.Diffuse);
            Assert.Equal(new[] { 1f, 1f, 1f }, bone.Specular);
            Assert.Equal(32f, bone.Shininess);
            Assert.Equal(1.5f, bone.Ior);
            Assert.Equal(0.75f, bone.Alpha);
            Assert.Equal(2, bone.Illumination);
            Assert.Equal("bone.png", bone.texture);
            Assert.Equal("alpha.png", bone.textureOpacity);
            // Each material records the folder it was read from as its texture path.
            Assert.Equal(dir, bone.folderTexPath);
            // An illum value that is not a whole number leaves the default.
            Assert.Equal(0, mats[1].Illumination);

            List<Material> plain = new List<Material>();
            // With the texture flag false, the map lines are ignored and both texture names stay
            // null.
            MTLReader.Read(dir, "m.mtl", out error, ref plain, false);
            Assert.Null(plain[0].texture);
            Assert.Null(plain[0].textureOpacity);

            // A missing file sets error to -1 and leaves the list as it was, still holding its two
            // materials.
            MTLReader.Read(dir, "missing.mtl", out error, ref plain, true);
            Assert.Equal(-1, error);
            Assert.Equal(2, plain.Count);

            // A null stream also reports -1.
            MTLReader.ReadStream(dir, null, out error, ref plain, true);
            Assert.Equal(-1, error);

            // Indented property lines count in a stream too.
            List<Material> streamed = new List<Material>();
            MTLReader.ReadStream(dir, File.OpenRead(dir + "m.mtl"), out error, ref streamed, true);
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f }, streamed[0].Ambient);
            Assert.Equal("bone.png", streamed[0].texture);
        }

        [Fact]
        public void MaterialLineBeforeNewmtlIsRethrown()
        {
            string dir = TestFiles.NewDir();
            File.WriteAllText(dir + "bad.mtl", "Ka 1 1 1\n");
            List<Material> mats = new List<Material>();
            int error;
            // Assert.Throws matches the exact type. A property line before any newmtl therefore
            // raises a plain Exception, while a bad number after newmtl lets the FormatException
            // through unwrapped.
            Assert.Throws<Exception>(() => MTLReader.Read(dir, "bad.mtl", out error, ref mats, true));
            File.WriteAllText(dir + "bad2.mtl", "newmtl a\nNs x\n");
            Assert.Throws<FormatException>(() => MTLReader.Read(dir, "bad2.mtl", out error, ref mats, true));
        }

        [Fact]
        public void ParsesObjFileIntoTriangleMeshAndWritesItBack()
        {
            string dir = TestFiles.NewDir();
            // Slash faces keep the vertex index only; negative indices count back from the end.
            File.WriteAllText(dir + "t.obj",
                "o tetra\nv 0 0 0\nv 1.5 0 0\nv 0\t1 0\nv 0 0 1\n" +
                "f 1/1 3/1 2/1\nf 1 2 4\nf -4 -1 -2\nf 2 3 4\n");

            List<IDrawableVisual> visuals = new List<IDrawableVisual>();
            ObjParser.Parse(dir + "t.obj", visuals);

            TriangleMesh mesh = Assert.IsType<TriangleMesh>(Assert.Single(visuals));
            Assert.Equal(4, mesh.Vertices.Count);
            Assert.Equal(1.5, mesh.Vertices[1][0]);
            Assert.Equal(4, mesh.Count);
            // OBJ indices are 1-based and stored 0-based, so 1 3 2 becomes 0 2 1; with four
            // vertices, -4 -1 -2 becomes 0 3 2.
            Assert.Equal(new[] { 0, 2, 1 }, new[] { mesh[0][0], mesh[0][1], mesh[0][2] });
            Assert.Equal(new[] { 0, 3, 2 }, new[] { mesh[2][0], mesh[2][1], mesh[2][2] });
            // Vertex 0 lies in the three faces on the axis planes: its normal is their area-weighted
            // sum (-1, -1.5, -1.5), normalised.
            double len = Math.Sqrt(5.5);
            // Each face's share is twice its area: 1 for the face in x = 0 and 1.5 each for the
            // faces in y = 0 and z = 0, so the length is the root of 1 + 2.25 + 2.25 = 5.5.
            Assert.Equal(-1 / len, mesh.Vertices[0].Normal[0], 6);
            Assert.Equal(-1.5 / len, mesh.Vertices[0].Normal[2], 6);

            // The written file is read back into a fresh mesh. Positions and indices must match
            // exactly, and normals to six decimal places.
            ObjParser.WriteOBJ(dir + "out.obj", mesh);
            TriangleMesh back = new TriangleMesh();
            using (StreamReader sr = new StreamReader(dir + "out.obj"))
                ObjParser.Parse(sr, back);

            Assert.Equal(mesh.Count, back.Count);
            for (int i = 0; i < mesh.Count; i++)
                for (int k = 0; k < 3; k++) Assert.Equal(mesh[i][k], back[i][k]);
            for (int i = 0; i < mesh.Vertices.Count; i++)
                for (int k = 0; k < 3; k++)
                {
                    Assert.Equal(mesh.Vertices[i][k], back.Vertices[i][k]);
                    Assert.Equal(mesh.Vertices[i].Normal[k], back.Vertices[i].Normal[k], 6);
                }

            // A quad is split into two triangles, and each corner takes the normal its face names,
            // whatever the order and count of the vn lines.
            File.WriteAllText(dir + "quad.obj",
                "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvn 1 0 0\nvn 0 1 0\nvn 0 0 1\nvn 0 0 -1\nvn 0 0 -1\nf 1//3 2//3 3//3 4//3\n");
            visuals.Clear();
            ObjParser.Parse(dir + "quad.obj", visuals);
            TriangleMesh quad = (TriangleMesh)visuals[0];
            // The four corners split as 0 1 2 and 0 2 3, a fan from the first corner.
            Assert.Equal(2, quad.Count);
            Assert.Equal(new[] { 0, 2, 3 }, new[] { quad[1][0], quad[1][1], quad[1][2] });
            // Every corner names vn 3, which is (0, 0, 1); the other four vn lines go unused.
            Assert.All(quad.Vertices, v => Assert.Equal(new[] { 0.0, 0.0, 1.0 }, new[] { v.Normal[0], v.Normal[1], v.Normal[2] }));
        }

        [Fact]
        public void BinaryFileKeepsPreparedMeshes()
        {
            string dir = TestFiles.NewDir();
            List<Mesh> meshes = ReadModel("anatomy_human_male.obj");
            meshes.ForEach(m => m.Prepare());
            // Only the first mesh gets texture coordinates and a texture name, so the other meshes
            // go through the path without textures.
            meshes[0].SetData(meshes[0].Vertices, meshes[0].Normals, new float[] { 0.25f, 0.75f });
            meshes[0].material.texture = "skull.png";
            BWriter.ConvertMToBinary(meshes, dir + "male.bin");

            List<Mesh> read = new List<Mesh>();
            // Reading with textures on sets each mesh's texture folder to the directory of the
            // binary file.
            BReader.ReadBinary(dir + "male.bin", read, true);

            Assert.Equal(meshes.Select(m => m.g), read.Select(m => m.g));
            for (int i = 0; i < meshes.Count; i++)
            {
                Assert.Equal(meshes[i].Vertices, read[i].Vertices);
                Assert.Equal(meshes[i].Normals, read[i].Normals);
                Assert.Equal(meshes[i].Ambient, read[i].Ambient);
                Assert.Equal(meshes[i].Diffuse, read[i].Diffuse);
                Assert.Equal(meshes[i].Specular, read[i].Specular);
                Assert.Equal(dir, read[i].material.folderTexPath);
            }
            Assert.Equal(new[] { 0.25f, 0.75f }, read[0].Texs);
            Assert.Equal("skull.png", read[0].material.texture);
            // A mesh written without a texture reads back with the string null as its texture
            // name.
            Assert.Equal("null", read[1].material.texture);

            // Without textures the texture floats are skipped, and the records after them still line up.
            List<Mesh> plain = new List<Mesh>();
            BReader.ReadBinary(dir + "male.bin", plain, false);
            Assert.Empty(plain[0].Texs);
            Assert.Equal(meshes[0].Ambient, plain[0].Ambient);
            Assert.Equal(meshes[1].Vertices, plain[1].Vertices);

            // Given the .bin file as input, ConvertObjToBinary throws NotSupportedException; given
            // a missing .obj file, it throws exactly Exception.
            Assert.Throws<NotSupportedException>(() => BWriter.ConvertObjToBinary(dir + "male.bin", dir + "x.bin"));
            Assert.Throws<Exception>(() => BWriter.ConvertObjToBinary(dir + "none.obj", dir + "x.bin"));
        }
    }
}
