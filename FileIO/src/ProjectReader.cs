/*
 * Loads and saves an XML settings file holding general flags, a language choice, and a list of
 * geometry objects and groups. The constructor copies a source file into a working copy under the
 * common application data folder when that copy is missing or older, and later reads use the
 * working copy. ReadSettings walks the GeneralSettings and Geometry sections and passes each
 * Object and Group element to ParseNode or ParseGroupNode, which number them with static counters
 * that are reset on each read. WriteXml writes the same layout from in-memory lists, and
 * ApplyLanguage replaces names and descriptions with entries from a language pack, matched by ID.
 * Language and override settings live in static fields, so every instance and the static writer
 * share them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using QuintEngine.Objects;
using System.IO;

namespace FileIO
{
    public class ProjectReader : IDisposable
    {
        /// <summary>
        /// Culture used by every Convert call in the parsers. The constructor sets it to the
        /// invariant culture, so numbers and booleans are read the same way whatever the machine's
        /// locale.
        /// </summary>
        public IFormatProvider CI;
        /// <summary>
        /// Static, so it is shared by all instances. Each ReadSettings call replaces it with the
        /// newly loaded document. ReadSettings_OLD loads into its own local document instead.
        /// </summary>
        public static XmlDocument doc;

        /// <summary>
        /// -1 means the value comes from the file, and any other value replaces it. For
        /// transparency any nonzero value means true, so 2 gives true. OverrideUseTextures counts
        /// only 1 as true, so 2 gives false there.
        /// </summary>
        public static int OverrideUseTransparency = -1;
        public static int OverrideUseTextures = -1;

        /// <summary>
        /// Static language state that ReadSettings sets and WriteXml writes back. langStr keeps the
        /// raw file text even when it matches none of the known names; in that case language keeps
        /// its previous value.
        /// </summary>
        public static Language language = Language.English;
        public static string langStr = "English";

        /// <summary>
        /// Path of the working copy, fixed by the constructor. Every read goes to this copy, not to
        /// the path passed in.
        /// </summary>
        protected string _xmlFileLocation = "";
        /// <summary>
        /// Running indexes handed out as position values to objects and groups, in document order.
        /// ReadSettings resets both to 0, so positions start at 0 on every read.
        /// </summary>
        private static int PositionCounter = 0;

        private static int groupPositionCounter = 0;

        /// <summary>
        /// Checks that the source exists, makes sure the settings folder exists, then refreshes the
        /// working copy. File.Exists returns false for a null or empty path, so the first test
        /// already throws FileNotFoundException for those.
        /// </summary>
        public ProjectReader(string path)
        {
            if (!File.Exists(path) || String.IsNullOrEmpty(path)) throw new FileNotFoundException("Can't find resource file at ", path);

            // CreateDirectory also creates any missing parent folders, so both levels of the
            // subfolder appear in one call.
            if (!Directory.Exists(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BelneTia\Anatomy3D"))) Directory.CreateDirectory(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BelneTia\Anatomy3D"));

            _xmlFileLocation = Path.Combine(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BelneTia\Anatomy3D"), "QuintSettings.xml");

            //Copy Settings
            bool needcopy = false;

            // GetLastWriteTime does not throw for a missing file; it returns a fixed early date. A
            // missing working copy therefore always looks older than the source, and needcopy
            // becomes true.
            DateTime xmlmodified = System.IO.File.GetLastWriteTime(_xmlFileLocation);
            DateTime sourceModified = System.IO.File.GetLastWriteTime(path);

            needcopy = sourceModified > xmlmodified;

            // Copies when the working copy is missing or the source is newer. The old copy is
            // deleted first because File.Copy without the overwrite flag throws when the target
            // exists. A working copy newer than the source is left as it is.
            if (!File.Exists(Path.Combine(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BelneTia\Anatomy3D"), "QuintSettings.xml")) || needcopy)
            {
                if (File.Exists(Path.Combine(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BelneTia\Anatomy3D"), "QuintSettings.xml")))
                    File.Delete(Path.Combine(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BelneTia\Anatomy3D"), "QuintSettings.xml"));

                File.Copy(path, _xmlFileLocation);
            }

            try
            {
                // An empty culture name gives the invariant culture.
                CI = new CultureInfo("");
            }
            catch
            {
                throw new ArgumentException("Cannot Create specified CultureInfo");
            }
        }

        /// <summary>
        /// Fills nodeList and groupNodes from the working copy and sets the two flags through their
        /// ref parameters. Returns false without reading when the working copy is missing or
        /// nodeList already holds items. groupNodes is not checked, so groups are appended to
        /// whatever it already holds. Returns true after a full read and throws on a parse error.
        /// </summary>
        public bool ReadSettings(ref List<IExternNode> nodeList, ref List<IGroupNode> groupNodes, ref bool UseDefaultT, ref bool UseTextures)
        {
            // Reset before the read so that positions for this document count from 0.
            PositionCounter = 0;
            groupPositionCounter = 0;

            if (!File.Exists(_xmlFileLocation))
            {
                return false;
            }

            if (nodeList.Count != 0) return false;

            XmlNode node;

            try
            {
                doc = new XmlDocument();
                // With whitespace preserved, the whitespace between elements appears as child
                // nodes. The loops below pass over these through their default cases, but the
                // section indexes found here count them too.
                doc.PreserveWhitespace = true;

                //load the xml File
                doc.Load(_xmlFileLocation);

                // Indexes of the two sections among the root's children. If a section is absent
                // its index stays 0, so the root's first child is read in its place. If a section
                // appears twice, the later one wins.
                int geo = 0;
                int gen = 0;

                //find the right part
                // geometry node
                for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; i++)
                {
                    node = doc.DocumentElement.ChildNodes[i];

                    switch (node.Name)
                    {
                        case "GeneralSettings":
                            gen = i;
                            break;
                        case "Geometry":
                            geo = i;
                            break;
                        default:
                            break;
                    }
                }

                // Each known setting is applied when it is met, so a repeated element overrides an
                // earlier one. A setting that is absent leaves the caller's ref value unchanged.
                node = doc.DocumentElement.ChildNodes[gen];
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode cnode = node.ChildNodes[i];

                    switch (cnode.Name)
                    {
                        case "UseDefaultTransparency":
                            // With an override set, Convert.ToBoolean(int) gives true for any
                            // nonzero value, so 1 and 2 both turn the flag on.
                            if (ProjectReader.OverrideUseTransparency == -1)
                                UseDefaultT = System.Convert.ToBoolean(cnode.InnerText, CI);
                            else UseDefaultT = System.Convert.ToBoolean(OverrideUseTransparency);

                            break;
                        case "UseTextures":
                            // Only the value 1 turns textures on here; 0, 2, or any other value
                            // except -1 turns them off.
                            if (OverrideUseTextures == -1)
                            {
                                UseTextures = System.Convert.ToBoolean(cnode.InnerText, CI);
                            }
                            else
                            {
                                if (OverrideUseTextures == 1)
                                {
                                    UseTextures = true;
                                }
                                else
                                {
                                    UseTextures = false;
                                }
                            }
                            break;
                        case "Language":
                            // langStr takes the raw text first. The switch below sets language
                            // only for the three known names, so an unknown name such as French
                            // keeps the previous language, yet WriteXml still writes the unknown
                            // name back unchanged.
                            langStr = cnode.InnerText;

                            switch (cnode.InnerText)
                            {
                                case "English":
                                    language = Language.English;
                                    langStr = "English";
                                    break;
                                case "German":
                                    language = Language.German;
                                    langStr = "German";
                                    break;
                                case "Netherland":
                                    language = Language.Netherland;
                                    langStr = "Netherland";
                                    break;
                            }

                            break;
                        default:
                            break;
                    }
                }

                //add objects to list
                if (nodeList == null) nodeList = new List<IExternNode>();

                // Objects and groups are collected in document order. GeneralSettings is read
                // before this loop, so the resolved UseTextures passed to each object can switch
                // off textures for every object.
                node = doc.DocumentElement.ChildNodes[geo];
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode cnode = node.ChildNodes[i];

                    switch (cnode.Name)
                    {
                        case "Object":
                            nodeList.Add(ParseNode(cnode, UseTextures));
                            break;
                        case "Group":
                            groupNodes.Add(ParseGroupNode(cnode));
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (XmlException xmle)
            {
                throw new XmlException(xmle.ToString());
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }

            return true;
        }

        /// <summary>
        /// Builds one group from its child elements and skips unknown elements. The Locked element
        /// sets Collapsed. Each Description element is appended, so a group can collect several
        /// descriptions.
        /// </summary>
        private IGroupNode ParseGroupNode(XmlNode node)
        {
            IGroupNode newnode;

            try
            {
                newnode = new IGroupNode();

                // The position is the group's index among the Group elements read since
                // ReadSettings reset the counter, so the third Group gets 2.
                newnode.position = groupPositionCounter;
                groupPositionCounter++;

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode cnode = node.ChildNodes[i];

                    switch (cnode.Name)
                    {
                        case "ID":
                            newnode.ID = cnode.InnerText;
                            break;
                        case "VisibleName":
                            newnode.VisibleName = cnode.InnerText;
                            break;
                        case "Locked":
                            newnode.Collapsed = System.Convert.ToBoolean(cnode.InnerText, CI);
                            break;
                        case "Description":
                            newnode.descriptions.Add(cnode.InnerText);
                            break;
                        case "ShowDescription":
                            // A value that is not a boolean leaves showDescription at its default
                            // instead of failing the read.
                            try
                            {
                                newnode.showDescription = System.Convert.ToBoolean(cnode.InnerText, CI);
                            }
                            catch
                            {
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Parse object node exception" + "\n" + exc.ToString());
            }

            return newnode;
        }

        /// <summary>
        /// Builds one object from its child elements. Positions are counted as for groups, but with
        /// a separate counter. The UseTextures argument is the global flag: when it is false, every
        /// object gets useTextures false whatever its own element says.
        /// </summary>
        private IExternNode ParseNode(XmlNode node, bool UseTextures)
        {
            IExternNode newnode;

            try
            {
                newnode = new IExternNode();
                newnode.position = PositionCounter;
                PositionCounter++;

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode cnode = node.ChildNodes[i];
                    switch (cnode.Name)
                    {
                        case "ID":
                            newnode.ID = cnode.InnerText;
                            break;
                        case "VisibleName":
                            newnode.VisibleName = cnode.InnerText;
                            break;
                        case "Group":
                            newnode.GroupName = cnode.InnerText;
                            break;
                        case "Description":
                            newnode.descriptions.Add(cnode.InnerText);
                            break;
                        case "UseTextures":
                            // When the global flag is true, the element text must be a boolean, or
                            // the whole read fails through the outer catch.
                            if (UseTextures) newnode.useTextures = System.Convert.ToBoolean(cnode.InnerText, CI);
                            else newnode.useTextures = false;
                            break;
                        case "ShowDescription":
                            try
                            {
                                newnode.showDescription = System.Convert.ToBoolean(cnode.InnerText, CI);
                            }
                            catch
                            {
                            }
                            break;

                        case "Hidden":
                            try
                            {
                                newnode.hidden = System.Convert.ToBoolean(cnode.InnerText, CI);
                            }
                            catch
                            {
                            }
                            break;

                        // Read as a whole number with the invariant culture. Text such as 0.5
                        // fails ToInt32 and is ignored, so the default is kept.
                        case "Transparency":
                            try
                            {
                                newnode.transparency = System.Convert.ToInt32(cnode.InnerText, CI);
                            }
                            catch
                            {
                            }
                            break;
                        case "OverridesDefaultMaterial":
                            // This field is not guarded like the ones above, so any text other
                            // than a boolean fails the whole object.
                            newnode.overrideMaterial = System.Convert.ToBoolean(cnode.InnerText, CI);
                            break;
                        // Each channel is an integer from 0 to 255, mapped to the range 0 to 1.
                        // Text that TryParse rejects gives 0, and out-of-range values are clamped.
                        // For example, 300 becomes 255 and so 1.0, -5 becomes 0, and 128 gives
                        // about 0.502. A channel that is missing keeps its prior value.
                        case "Ambient":
                            foreach (XmlNode cnodeC in cnode.ChildNodes)
                            {
                                switch (cnodeC.Name)
                                {
                                    case "R":
                                        int.TryParse(cnodeC.InnerText, out int AR);
                                        if (AR < 0) AR = 0;
                                        if (AR > 255) AR = 255;
                                        newnode.ambient[0] = AR / 255f;
                                        break;
                                    case "G":
                                        int.TryParse(cnodeC.InnerText, out int AG);
                                        if (AG < 0) AG = 0;
                                        if (AG > 255) AG = 255;
                                        newnode.ambient[1] = AG / 255f;
                                        break;
                                    case "B":
                                        int.TryParse(cnodeC.InnerText, out int AB);
                                        if (AB < 0) AB = 0;
                                        if (AB > 255) AB = 255;
                                        newnode.ambient[2] = AB / 255f;
                                        break;
                                }
                            }
                            break;
                        // Same parsing, clamping and scaling as Ambient, stored in specular.
                        case "Specular":
                            foreach (XmlNode cnodeC in cnode.ChildNodes)
                            {
                                switch (cnodeC.Name)
                                {
                                    case "R":
                                        int.TryParse(cnodeC.InnerText, out int AR);
                                        if (AR < 0) AR = 0;
                                        if (AR > 255) AR = 255;
                                        newnode.specular[0] = AR / 255f;
                                        break;
                                    case "G":
                                        int.TryParse(cnodeC.InnerText, out int AG);
                                        if (AG < 0) AG = 0;
                                        if (AG > 255) AG = 255;
                                        newnode.specular[1] = AG / 255f;
                                        break;
                                    case "B":
                                        int.TryParse(cnodeC.InnerText, out int AB);
                                        if (AB < 0) AB = 0;
                                        if (AB > 255) AB = 255;
                                        newnode.specular[2] = AB / 255f;
                                        break;
                                }
                            }
                            break;
                        case "RL":
                            // Text that TryParse rejects gives 0, and the value is not
                            // range-checked.
                            int.TryParse(cnode.InnerText, out int rL);
                            newnode.rLayer = rL;
                            break;



                        default:
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Parse object node exception" + "\n" + exc.ToString());
            }

            return newnode;
        }

        /// <summary>
        /// Writes the file that ReadSettings reads, with groups before objects. Names and
        /// descriptions are escaped, so '&lt;' or '&amp;' in them read back as written. Both loops
        /// need descriptions[0] on every node; the file is closed when one is missing.
        /// </summary>
        public static void WriteXml(string path, List<IExternNode> nodeList, List<IGroupNode> groupNodes, bool UseDefaultT, bool UseTextures)
        {
            // StreamWriter creates the file, or overwrites an existing one, at path. The using
            // block closes it even when a write throws.
            using (StreamWriter sw = new StreamWriter(path))
            {
                // Element names and nesting match what ReadSettings looks for. Booleans are
                // written by ToString as True or False, which Convert.ToBoolean reads back.
                sw.WriteLine(@"<QuintSystemSettings>");
                sw.WriteLine(@"<GeneralSettings>");
                sw.Write(@"  <UseDefaultTransparency>");
                sw.Write(UseDefaultT.ToString());
                sw.WriteLine(@"</UseDefaultTransparency>");
                sw.Write(@"  <UseTextures>");
                sw.Write(UseTextures.ToString());
                sw.WriteLine(@"</UseTextures>");
                sw.Write(@"  <Language>");
                // The static langStr is written exactly as it was read, so an unrecognised
                // language name survives a read and write.
                sw.Write(ProjectReader.langStr);
                sw.WriteLine(@"</Language>");
                sw.WriteLine(@"</GeneralSettings>");
                sw.WriteLine(@"<Geometry>");

                foreach (IGroupNode gn in groupNodes)
                {
                    sw.WriteLine(@"<Group>");
                    sw.Write(@"  <ID>");
                    // ID is written without escaping, unlike VisibleName and Description.
                    sw.Write(gn.ID);
                    sw.WriteLine(@"</ID>");
                    sw.Write(@"  <VisibleName>");
                    sw.Write(System.Security.SecurityElement.Escape(gn.VisibleName));
                    sw.WriteLine(@"</VisibleName>");
                    sw.Write(@"  <Locked>");
                    // Collapsed is written to the Locked element, which is where ParseGroupNode
                    // reads it from.
                    sw.Write(gn.Collapsed);
                    sw.WriteLine(@"</Locked>");
                    sw.Write(@"  <Description>");
                    // Only descriptions[0] is written, so a group that held several descriptions
                    // reads back with one.
                    sw.Write(System.Security.SecurityElement.Escape(gn.descriptions[0]));
                    sw.WriteLine(@"</Description>");
                    sw.Write(@"  <ShowDescription>");
                    sw.Write(gn.showDescription);
                    sw.WriteLine(@"</ShowDescription>");
                    sw.WriteLine(@"</Group>");
                }
                foreach (IExternNode node in nodeList)
                {
                    sw.WriteLine(@"<Object>");
                    sw.Write(@"  <ID>");
                    sw.Write(node.ID);
                    sw.WriteLine(@"</ID>");
                    sw.Write(@"  <VisibleName>");
                    sw.Write(System.Security.SecurityElement.Escape(node.VisibleName));
                    sw.WriteLine(@"</VisibleName>");
                    sw.Write(@"  <Group>");
                    // GroupName is written without escaping, as is ID.
                    sw.Write(node.GroupName);
                    sw.WriteLine(@"</Group>");
                    sw.Write(@"  <Description>");
                    sw.Write(System.Security.SecurityElement.Escape(node.descriptions[0]));
                    sw.WriteLine(@"</Description>");
                    sw.Write(@"  <ShowDescription>");
                    sw.Write(node.showDescription);
                    sw.WriteLine(@"</ShowDescription>");
                    sw.Write(@"  <Hidden>");
                    sw.Write(node.hidden);
                    sw.WriteLine(@"</Hidden>");
                    sw.Write(@"  <Transparency>");
                    // ParseNode reads this element back with ToInt32.
                    sw.Write(node.transparency);
                    sw.WriteLine(@"</Transparency>");
                    sw.Write(@"  <OverridesDefaultMaterial>");
                    sw.Write(node.overrideMaterial);
                    sw.WriteLine(@"</OverridesDefaultMaterial>");
                    sw.Write(@"  <UseTextures>");
                    sw.Write(node.useTextures);
                    sw.WriteLine(@"</UseTextures>");
                    sw.WriteLine(@"  <Ambient>");
                    sw.Write(@"	<R>");
                    // Rounded, so a value read as 128/255 is written back as 128.
                    sw.Write((int)Math.Round(node.ambient[0] * 255));
                    sw.WriteLine(@"</R>");
                    sw.Write(@"	<G>");
                    sw.Write((int)Math.Round(node.ambient[1] * 255));
                    sw.WriteLine(@"</G>");
                    sw.Write(@"	<B>");
                    sw.Write((int)Math.Round(node.ambient[2] * 255));
                    sw.WriteLine(@"</B>");
                    sw.WriteLine(@"  </Ambient>");
                    sw.WriteLine(@"  <Specular>");
                    sw.Write(@"	<R>");
                    sw.Write((int)Math.Round(node.specular[0] * 255));
                    sw.WriteLine(@"</R>");
                    sw.Write(@"	<G>");
                    sw.Write((int)Math.Round(node.specular[1] * 255));
                    sw.WriteLine(@"</G>");
                    sw.Write(@"	<B>");
                    sw.Write((int)Math.Round(node.specular[2] * 255));
                    sw.WriteLine(@"</B>");
                    sw.WriteLine(@"  </Specular>");
                    // Read back by the RL case in ParseNode.
                    sw.Write(@"  <RL>");
                    sw.Write(node.rLayer);
                    sw.WriteLine(@"</RL>");
                    sw.WriteLine(@"</Object>");
                }
                sw.WriteLine(@"</Geometry>");
                sw.WriteLine(@"</QuintSystemSettings>");

            }
        }

        /// <summary>
        /// Replaces names and descriptions with those from a language pack, matched by ID. For each
        /// matched node, the description list is cleared and left with the single description from
        /// the pack. Nodes without a matching entry keep their current text. When several entries
        /// share an ID, Find returns the first one.
        /// </summary>
        public static void ApplyLanguage(List<IExternNode> nodeList, List<IGroupNode> groupNodes, LangPack pack)
        {
            foreach (IExternNode onode in nodeList)
            {
                if (pack.LanguageObjects.Exists(O => O.ID == onode.ID))
                {
                    LangNodeO lang = pack.LanguageObjects.Find(O => O.ID == onode.ID);
                    onode.VisibleName = lang.VisibleName;
                    onode.descriptions.Clear();
                    onode.descriptions.Add(lang.Description);
                }
            }

            // Groups are handled the same way, matched against the pack's group list.
            foreach (IGroupNode gnode in groupNodes)
            {
                if (pack.LanguageGroups.Exists(G => G.ID == gnode.ID))
                {
                    LangNodeG lang = pack.LanguageGroups.Find(G => G.ID == gnode.ID);
                    gnode.VisibleName = lang.VisibleName;
                    gnode.descriptions.Clear();
                    gnode.descriptions.Add(lang.Description);
                }
            }
        }

        #region old

        /// <summary>
        /// Reads the older file layout: only Object elements in the Geometry section, with no
        /// general settings. Reports through error instead of throwing: 0 for success, -1 when the
        /// working copy is missing, -2 when nodeList is not empty, -3 for an XML error and +1 for
        /// any other failure. Every failure returns false.
        /// </summary>
        public bool ReadSettings_OLD(ref List<IExternNodeOLD> nodeList, out int error)
        {
            error = 0;
            if (!File.Exists(_xmlFileLocation))
            {
                error = -1;
                return false;
            }

            if (nodeList.Count != 0)
            {
                error = -2;
                return false;
            }
            try
            {
                // A local document, so the static doc used by ReadSettings is not replaced.
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;

                //load the xml File
                doc.Load(_xmlFileLocation);

                // As in ReadSettings, a missing Geometry section leaves the index at 0.
                int geo = 0;

                //find the right part
                // geometry node
                for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; i++)
                {
                    XmlNode node = doc.DocumentElement.ChildNodes[i];

                    switch (node.Name)
                    {
                        case "Geometry":
                            geo = i;
                            break;
                        default:
                            break;
                    }
                }

                if (nodeList == null) nodeList = new List<IExternNodeOLD>();

                XmlNode xN = doc.DocumentElement.ChildNodes[geo];
                for (int i = 0; i < xN.ChildNodes.Count; i++)
                {
                    XmlNode node = xN.ChildNodes[i];

                    switch (node.Name)
                    {
                        case "Object":
                            nodeList.Add(ParseNode_OLD(node));
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (XmlException)
            {
                error = -3;
                return false;
            }
            catch (Exception)
            {
                error = +1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds an old-style object. Unlike ParseNode, it assigns no position and has no outer
        /// catch, so any exception raised here reaches ReadSettings_OLD and becomes error +1.
        /// </summary>
        private IExternNodeOLD ParseNode_OLD(XmlNode node)
        {
            IExternNodeOLD newnode = new IExternNodeOLD();

            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode cnode = node.ChildNodes[i];
                switch (cnode.Name)
                {
                    case "ID":
                        newnode.ID = cnode.InnerText;
                        break;
                    case "FileName":
                        newnode.objPath = cnode.InnerText;
                        break;
                    // FileFormat is recognised but its value is ignored.
                    case "FileFormat":
                        break;
                    case "Description":
                        newnode.descriptions.Add(cnode.InnerText);
                        break;
                    case "ShowDescription":
                        try
                        {
                            newnode.showDescription = System.Convert.ToBoolean(cnode.InnerText, CI);
                        }
                        catch
                        {
                        }
                        break;

                    case "Hidden":
                        try
                        {
                            newnode.hidden = System.Convert.ToBoolean(cnode.InnerText, CI);
                        }
                        catch
                        {
                        }
                        break;

                    // Numeric fields are parsed as floats with the invariant culture, so 1.5 reads
                    // as 1.5 on any locale. Text that fails to parse leaves the field at its
                    // default.
                    case "Transparency":
                        try
                        {
                            newnode.transparency = System.Convert.ToSingle(cnode.InnerText, CI);
                        }
                        catch
                        {
                        }
                        break;
                    case "TranslateX":
                        try
                        {
                            newnode.translateX = System.Convert.ToSingle(cnode.InnerText, CI);
                        }
                        catch
                        {
                        }
                        break;
                    case "TranslateY":
                        try
                        {
                            newnode.translateY = System.Convert.ToSingle(cnode.InnerText, CI);
                        }
                        catch
                        {
                        }
                        break;
                    case "TranslateZ":
                        try
                        {
                            newnode.translateZ = System.Convert.ToSingle(cnode.InnerText, CI);
                        }
                        catch
                        {
                        }
                        break;
                    case "RotateX":
                        try
                        {
                            newnode.rotateX = System.Convert.ToSingle(cnode.InnerText, CI);
                        }
                        catch
                        {
                        }
                        break;
                    case "RotateY":
                        try
                        {
                            newnode.rotateY = System.Convert.ToSingle(cnode.InnerText, CI);
                        }
                        catch
                        {
                        }
                        break;
                    case "RotateZ":
                        try
                        {
                            newnode.rotateZ = System.Convert.ToSingle(cnode.InnerText, CI);
                        }
                        catch
                        {
                        }
                        break;
                    case "Scale":
                        try
                        {
                            newnode.scale = System.Convert.ToSingle(cnode.InnerText, CI);
                        }
                        catch
                        {
                        }
                        break;

                    default:
                        break;
                }
            }
            return newnode;
        }

        #endregion old

        #region IDisposable Members

        /// <summary>
        /// Holds nothing to release; Dispose only calls GC.SuppressFinalize.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }
}
