/*
 * These tests check the data files shipped next to the test assembly against each other: the
 * settings file, every language pack in that folder and the male and female models. Settings
 * object IDs and group IDs must refer to each other. Every pack must hold exactly one non-empty
 * name for each ID. The binary models must hold the same meshes, in the same order, as the OBJ
 * models after Prepare. A second test checks that menu texts follow the language token and fall
 * back to English.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FileIO;
using QuintEngine.Objects;
using Xunit;

namespace Quint.Tests
{
    public class ShippedDataTests
    {
        /// <summary>
        /// Loads what the window loads from its own folder, and checks that the settings, every
        /// language pack and both models name the same parts.
        /// </summary>
        [Fact]
        public void SettingsLanguagePacksAndModelsNameTheSameParts()
        {
            // The test assembly may run from a shadow copy; its own folder is the base directory.
            string dir = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            List<IExternNode> nodes = new List<IExternNode>();
            List<IGroupNode> groups = new List<IGroupNode>();
            bool useDefaultT = false, useTextures = false;
            Assert.True(TestFiles.ReaderFor(dir + "QuintSettings.xml").ReadSettings(ref nodes, ref groups, ref useDefaultT, ref useTextures));
            string[] ids = nodes.Select(n => n.ID).ToArray();
            Assert.NotEmpty(ids);
            Assert.True(groups.Count >= 2);
            // These two checks go both ways: every object's group exists, and every group holds at
            // least one object.
            Assert.All(nodes, n => Assert.Contains(n.GroupName, groups.Select(g => g.ID)));
            Assert.All(groups, g => Assert.Contains(g.ID, nodes.Select(n => n.GroupName)));
            // Single means each description list has exactly one entry, and that entry must not be
            // empty.
            Assert.All(nodes.Select(n => n.descriptions).Concat(groups.Select(g => g.descriptions)), d => Assert.False(string.IsNullOrEmpty(d.Single())));

            List<LangPack> packs = new List<LangPack>();
            Assert.True(ResourceLanguageReader.ReadDirectory(dir, ref packs));
            Assert.Equal(new[] { "English/en", "German/de", "Netherland/nl" }, packs.Select(p => p.LanguageName + "/" + p.LanguageToken).OrderBy(n => n));
            // The language named in the shipped settings file must be one of the packs that were
            // found.
            Assert.Contains(ProjectReader.langStr, packs.Select(p => p.LanguageName));
            foreach (LangPack pack in packs)
            {
                // Single fails if a pack has no entry for an ID or more than one.
                Assert.All(ids, id => Assert.False(string.IsNullOrEmpty(pack.LanguageObjects.Single(o => o.ID == id).VisibleName)));
                Assert.All(groups, g => Assert.False(string.IsNullOrEmpty(pack.LanguageGroups.Single(o => o.ID == g.ID).VisibleName)));
            }

            foreach (string model in new[] { "male", "female" })
            {
                List<Mesh> binary = new List<Mesh>();
                BReader.ReadBinary(dir + "Geometry" + Path.DirectorySeparatorChar + model + ".bin", binary, useTextures);
                List<Mesh> obj = ModelReaderTests.ReadModel("anatomy_human_" + model + ".obj");
                // The OBJ meshes are prepared so they can be compared with the binary ones.
                obj.ForEach(m => m.Prepare());

                // Mesh names must match in order, so the vertices and ambient values can be
                // compared by index below.
                Assert.Equal(obj.Select(m => m.g), binary.Select(m => m.g));
                Assert.All(ids, id => Assert.Contains(id, binary.Select(m => m.g)));
                for (int i = 0; i < obj.Count; i++)
                {
                    Assert.Equal(obj[i].Vertices, binary[i].Vertices);
                    Assert.Equal(obj[i].Ambient, binary[i].Ambient);
                }
            }
        }

        /// <summary>
        /// The menu headers come from these texts: each language has its own, and an unknown
        /// language token gets the English ones.
        /// </summary>
        [Fact]
        public void MenuTextsFollowTheLanguage()
        {
            Assert.Equal("Settings", new QuintGUI.Language.LangRes("en").GetValue("menu_settings_root"));
            Assert.Equal("Einstellungen", new QuintGUI.Language.LangRes("de").GetValue("menu_settings_root"));
            Assert.Equal("Instellingen", new QuintGUI.Language.LangRes("nl").GetValue("menu_settings_root"));
            // "fr" has no texts of its own, so the English text is expected.
            Assert.Equal("Settings", new QuintGUI.Language.LangRes("fr").GetValue("menu_settings_root"));
        }
    }
}
