/*
 * These tests check how ProjectReader reads settings XML into external nodes and groups: general
 * flags, static language and override switches, per-object values and how bad input is handled.
 * Most tests fill the Settings template, read it through the Read helper and assert on the lists
 * and ref flags that come back. Other tests cover writing nodes back to XML and reading them
 * again, the older settings format with its error codes, and applying a language pack loaded from
 * a directory. ProjectReader.language, langStr and the two override fields are static, so a read
 * in one test changes what later asserts see.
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
    public class SettingsTests
    {
        /// <summary>
        /// The {0} placeholder is the general UseTextures flag, filled with "True" or "False" by
        /// string.Format. The values are picked to hit edge cases: ShowDescription "yes", a
        /// fractional and a whole Transparency, colour channels above 255, below 0 and not numeric,
        /// and an RL layer.
        /// </summary>
        const string Settings =
            "<QuintSystemSettings>\n<GeneralSettings>\n  <UseDefaultTransparency>False</UseDefaultTransparency>\n" +
            "  <UseTextures>{0}</UseTextures>\n  <Language>German</Language>\n</GeneralSettings>\n<Geometry>\n" +
            "<Group><ID>head</ID><VisibleName>Head</VisibleName><Locked>True</Locked><Description>The head</Description><ShowDescription>yes</ShowDescription></Group>\n" +
            "<Object><ID>skull</ID><VisibleName>Skull</VisibleName><Group>head</Group><Description>Bone</Description>" +
            "<ShowDescription>True</ShowDescription><Hidden>True</Hidden><Transparency>0.5</Transparency><OverridesDefaultMaterial>True</OverridesDefaultMaterial>" +
            "<UseTextures>True</UseTextures><Ambient><R>255</R><G>300</G><B>-4</B></Ambient><Specular><R>51</R><G>x</G><B>0</B></Specular><RL>3</RL></Object>\n" +
            "<Object><ID>brain</ID><VisibleName>Brain</VisibleName><Group>head</Group><Description>Grey</Description><Transparency>40</Transparency></Object>\n" +
            "</Geometry>\n</QuintSystemSettings>\n";

        /// <summary>
        /// Makes new, empty lists before every read, because ReadSettings returns false when handed
        /// a list that already holds nodes, as the refusal case further down shows.
        /// </summary>
        static bool Read(ProjectReader reader, out List<IExternNode> nodes, out List<IGroupNode> groups, ref bool useDefaultT, ref bool useTextures)
        {
            nodes = new List<IExternNode>();
            groups = new List<IGroupNode>();
            return reader.ReadSettings(ref nodes, ref groups, ref useDefaultT, ref useTextures);
        }

        [Fact]
        public void ReadsGeneralSettingsObjectsAndGroups()
        {
            List<IExternNode> nodes;
            List<IGroupNode> groups;
            bool useDefaultT = true, useTextures = false;

            // Both flags start opposite to the file's values (true and false), so the asserts
            // below only pass if the read overwrote them.
            Assert.True(Read(TestFiles.Reader(string.Format(Settings, "True")), out nodes, out groups, ref useDefaultT, ref useTextures));

            Assert.False(useDefaultT);
            Assert.True(useTextures);
            Assert.Equal(Language.German, ProjectReader.language);
            IGroupNode head = Assert.Single(groups);
            Assert.Equal("Head", head.VisibleName);
            // Locked True in the file is what makes the group come back collapsed.
            Assert.True(head.Collapsed);
            // ShowDescription "yes" is not read as true, so only the literal True turns it on.
            Assert.False(head.showDescription);
            Assert.Equal(new[] { "The head" }, head.descriptions);

            Assert.Equal(new[] { "skull", "brain" }, nodes.Select(n => n.ID));
            // Positions are given in file order, starting at 0.
            Assert.Equal(new[] { 0, 1 }, nodes.Select(n => n.position));
            IExternNode skull = nodes[0];
            Assert.Equal("head", skull.GroupName);
            Assert.Equal(new[] { "Bone" }, skull.descriptions);
            Assert.True(skull.hidden && skull.showDescription && skull.overrideMaterial && skull.useTextures);
            // A transparency that is not whole keeps the default.
            Assert.Equal(0, skull.transparency);
            Assert.Equal(40, nodes[1].transparency);
            // Colour channels are clamped to 0..255 and scaled to 0..1; unreadable text is 0.
            Assert.Equal(new[] { 1f, 1f, 0f }, skull.ambient);
            // Specular 51 gives 51 / 255 = 0.2; "x" cannot be read and gives 0.
            Assert.Equal(new[] { 0.2f, 0f, 0f }, skull.specular);
            Assert.Equal(3, skull.rLayer);

            // A second read into a filled list is refused.
            List<IGroupNode> more = new List<IGroupNode>();
            // Here groups is a new empty list but nodes still holds the two objects from the first
            // read, and that alone is enough for the read to be refused.
            Assert.False(TestFiles.Reader(string.Format(Settings, "True")).ReadSettings(ref nodes, ref more, ref useDefaultT, ref useTextures));

            // Textures off in the general settings force them off on every object.
            Read(TestFiles.Reader(string.Format(Settings, "False")), out nodes, out groups, ref useDefaultT, ref useTextures);
            Assert.False(useTextures);
            Assert.False(nodes[0].useTextures);
        }

        [Fact]
        public void OverridesReplaceTheFileValues()
        {
            List<IExternNode> nodes;
            List<IGroupNode> groups;
            bool useDefaultT = false, useTextures = true;
            try
            {
                // Both statics are set to 2, and the file says UseDefaultTransparency False and
                // UseTextures True, so each assert below shows the override winning over the file.
                ProjectReader.OverrideUseTransparency = 2;
                ProjectReader.OverrideUseTextures = 2;
                Read(TestFiles.Reader(string.Format(Settings, "True")), out nodes, out groups, ref useDefaultT, ref useTextures);
                // Any non-zero transparency override is true; only 1 turns textures on.
                Assert.True(useDefaultT);
                Assert.False(useTextures);

                // The textures override of 1 turns textures on even though this file has them off.
                ProjectReader.OverrideUseTransparency = 0;
                ProjectReader.OverrideUseTextures = 1;
                Read(TestFiles.Reader(string.Format(Settings, "False")), out nodes, out groups, ref useDefaultT, ref useTextures);
                Assert.False(useDefaultT);
                Assert.True(useTextures);
            }
            finally
            {
                // Both statics go back to -1 even if an assertion fails. Without this their values
                // would carry over into reads in other tests.
                ProjectReader.OverrideUseTransparency = -1;
                ProjectReader.OverrideUseTextures = -1;
            }
        }

        [Fact]
        public void WrittenSettingsReadBackAsTheSameNodes()
        {
            List<IExternNode> nodes;
            List<IGroupNode> groups;
            bool useDefaultT = false, useTextures = false;
            Read(TestFiles.Reader(string.Format(Settings, "True")), out nodes, out groups, ref useDefaultT, ref useTextures);
            // Changing the second node's description, colour and name means the round trip is
            // checked on edited values and not only on values read from the template.
            nodes[1].descriptions.Clear();
            nodes[1].descriptions.Add("Edited");
            // 0.2, 0.4 and 0.6 are 51, 102 and 153 out of 255, so they can pass through the
            // reader's 0..255 scaling and still compare equal.
            nodes[1].ambient = new[] { 0.2f, 0.4f, 0.6f };
            // The ampersand and angle brackets check that the written XML escapes text, so it can
            // still be parsed and the name comes back unchanged.
            nodes[1].VisibleName = "Brain & <Nerves>";

            string file = TestFiles.NewDir() + "saved.xml";
            ProjectReader.WriteXml(file, nodes, groups, true, true);

            List<IExternNode> back;
            List<IGroupNode> backGroups;
            bool backT = false, backTex = false;
            Read(TestFiles.Reader(File.ReadAllText(file)), out back, out backGroups, ref backT, ref backTex);

            Assert.True(backT && backTex);
            // The language read from the template is expected to come back unchanged after
            // writing.
            Assert.Equal("German", ProjectReader.langStr);
            Assert.Equal(groups.Select(g => g.ID + g.VisibleName + g.Collapsed + g.descriptions[0]), backGroups.Select(g => g.ID + g.VisibleName + g.Collapsed + g.descriptions[0]));
            for (int i = 0; i < nodes.Count; i++)
            {
                IExternNode a = nodes[i], b = back[i];
                Assert.Equal(new object[] { a.ID, a.VisibleName, a.GroupName, a.descriptions[0], a.showDescription, a.hidden, a.transparency, a.overrideMaterial, a.useTextures, a.rLayer, a.position },
                             new object[] { b.ID, b.VisibleName, b.GroupName, b.descriptions[0], b.showDescription, b.hidden, b.transparency, b.overrideMaterial, b.useTextures, b.rLayer, b.position });
                Assert.Equal(a.ambient, b.ambient);
                Assert.Equal(a.specular, b.specular);
            }
        }

        [Fact]
        public void ReadsOldFormatAndReportsItsErrors()
        {
            // In the old format the path is given as FileName and transforms are stored per
            // object. Transparency 0.5 is kept here as a fraction, while the new format drops it,
            // and Scale "bad" is expected to read as 0.
            ProjectReader reader = TestFiles.Reader(
                "<Settings><Geometry><Object><ID>heart</ID><FileName>heart.obj</FileName><Description>Pump</Description>" +
                "<Hidden>True</Hidden><Transparency>0.5</Transparency><TranslateX>1.5</TranslateX><RotateZ>90</RotateZ><Scale>bad</Scale></Object></Geometry></Settings>");
            List<IExternNodeOLD> nodes = new List<IExternNodeOLD>();
            int error;

            Assert.True(reader.ReadSettings_OLD(ref nodes, out error));
            IExternNodeOLD heart = Assert.Single(nodes);
            Assert.Equal("heart.obj", heart.objPath);
            Assert.Equal(new[] { "Pump" }, heart.descriptions);
            Assert.True(heart.hidden);
            Assert.Equal(new[] { 0.5f, 1.5f, 90f, 0f }, new[] { heart.transparency, heart.translateX, heart.rotateZ, heart.scale });

            // Reading again into the filled list is refused with error -2.
            Assert.False(reader.ReadSettings_OLD(ref nodes, out error));
            Assert.Equal(-2, error);

            // The list is cleared first so that this case reaches the parser and is not stopped by
            // the -2 refusal. The XML is cut off, which gives -3.
            nodes.Clear();
            Assert.False(TestFiles.Reader("<Settings><Geometry>").ReadSettings_OLD(ref nodes, out error));
            Assert.Equal(-3, error);

            // Once the working copy is deleted, reading into the empty list fails with -1.
            File.Delete(TestFiles.WorkingCopy);
            Assert.False(reader.ReadSettings_OLD(ref nodes, out error));
            Assert.Equal(-1, error);
        }

        [Fact]
        public void MissingSettingsFileIsRefused()
        {
            Assert.Throws<FileNotFoundException>(() => new ProjectReader(TestFiles.NewDir() + "none.xml"));
        }

        [Fact]
        public void LanguagePackRenamesMatchedNodesOnly()
        {
            string dir = TestFiles.NewDir();
            // The file names differ in case, "resource_de" and "Resource_nl", and both packs are
            // still read. other.xml has no such prefix, and it is ignored.
            File.WriteAllText(dir + "resource_de.xml",
                "<Pack><Language><LanguageName>German</LanguageName><LanguageToken>de</LanguageToken></Language>" +
                "<Ressources><Object><ID>skull</ID><VisibleName>Schaedel</VisibleName><Description>Knochen</Description></Object>" +
                "<Group><ID>head</ID><VisibleName>Kopf</VisibleName><Description>Der Kopf</Description></Group></Ressources></Pack>");
            File.WriteAllText(dir + "Resource_nl.xml", "<Pack><Language><LanguageName>Netherland</LanguageName><LanguageToken>nl</LanguageToken></Language><Ressources/></Pack>");
            File.WriteAllText(dir + "other.xml", "<Pack/>");

            List<LangPack> packs = new List<LangPack>();
            Assert.True(ResourceLanguageReader.ReadDirectory(dir, ref packs));
            Assert.Equal(new[] { "German", "Netherland" }, packs.Select(p => p.LanguageName).OrderBy(n => n));
            // A directory that does not exist makes the read return false.
            Assert.False(ResourceLanguageReader.ReadDirectory(dir + "none", ref packs));

            List<IExternNode> nodes;
            List<IGroupNode> groups;
            bool useDefaultT = false, useTextures = false;
            Read(TestFiles.Reader(string.Format(Settings, "True")), out nodes, out groups, ref useDefaultT, ref useTextures);

            // The German pack names only skull and head. The asserts below show that those two are
            // renamed and given new descriptions, while brain keeps the values from the file.
            ProjectReader.ApplyLanguage(nodes, groups, packs.Find(p => p.LanguageToken == "de"));

            Assert.Equal("Schaedel", nodes[0].VisibleName);
            Assert.Equal(new[] { "Knochen" }, nodes[0].descriptions);
            Assert.Equal("Brain", nodes[1].VisibleName);
            Assert.Equal(new[] { "Grey" }, nodes[1].descriptions);
            Assert.Equal("Kopf", groups[0].VisibleName);
            Assert.Equal(new[] { "Der Kopf" }, groups[0].descriptions);
        }
    }
}
