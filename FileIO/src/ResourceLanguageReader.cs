/*
 * Reads language pack XML files into LangPack objects that hold translated names and descriptions
 * keyed by ID. ReadDirectory picks files from one folder and hands each to ReadPack. ReadPack
 * loads the file into the pack's own XmlDocument, takes the name and token from one section, and
 * builds group and object entries from the other through the two node parsers.
 * ProjectReader.ApplyLanguage then uses the finished packs to overwrite names and descriptions on
 * the loaded geometry. ProjectReader maps the settings file's Language text onto the enum.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace FileIO
{
    /// <summary>
    /// The order matters to anything that stores these as ints. Only these three values are matched
    /// from the settings file.
    /// </summary>
    public enum Language
    {
        English,
        German,
        Netherland
    }

    #region Nodes

    /// <summary>
    /// An object entry; ApplyLanguage matches its ID against an IExternNode ID and copies
    /// VisibleName and Description onto that node.
    /// </summary>
    public class LangNodeO
    {
        public string ID;
        public string VisibleName;
        public string Description;
    }

    /// <summary>
    /// A group entry, matched the same way against an IGroupNode ID.
    /// </summary>
    public class LangNodeG
    {
        public string ID;
        public string VisibleName;
        public string Description;
    }

    #endregion Nodes

    /// <summary>
    /// One language pack: its name, its token, and translated entries for groups and objects keyed
    /// by ID.
    /// </summary>
    public class LangPack
    {
        public string LanguageName = "";
        public string LanguageToken = "";

        /// <summary>
        /// Created in the constructor so that ReadPack can call Load on it directly; the loaded
        /// document stays attached to the pack afterwards.
        /// </summary>
        public XmlDocument doc;
        public IFormatProvider CI;

        public List<LangNodeG> LanguageGroups;
        public List<LangNodeO> LanguageObjects;

        public LangPack()
        {
            LanguageGroups = new List<LangNodeG>();
            LanguageObjects = new List<LangNodeO>();

            // This has to run before ReadPack touches pack.doc, or the Load call would hit a null
            // reference.
            InitXml();
        }

        protected void InitXml()
        {
            doc = new XmlDocument();
            doc.PreserveWhitespace = true;
        }
    }

    public static class ResourceLanguageReader
    {
        /// <summary>
        /// Only files whose names start with "resource" (compared case-insensitively) are read.
        /// Returns true if packs is non-empty afterwards, including any packs it already held
        /// before the call.
        /// </summary>
        public static bool ReadDirectory(string dir, ref List<LangPack> packs)
        {
            // A null or empty dir throws from this constructor instead of returning false.
            DirectoryInfo di = new DirectoryInfo(dir);

            if (!di.Exists)
            {
                return false;
            }

            // GetFiles without options lists only the top level, so packs in subfolders are not
            // read.
            FileInfo[] fi = di.GetFiles();
            for (int i = 0; i < fi.Length; i++)
            {
                // The lowered name is tested, so "ResourceDE.xml" becomes "resourcede.xml" and
                // matches, while "lang_resource.xml" does not.
                if (fi[i].Name.ToLower().StartsWith("resource"))
                {
                    LangPack temp;

                    // The file was just listed, so ReadPack normally returns a pack. A null from a
                    // file removed in the meantime would still be added to the list.
                    ReadPack(fi[i].FullName, out temp);

                    // packs is never created here, so the caller must pass an existing list.
                    // Calling this twice on the same list adds every pack again.
                    packs.Add(temp);
                }
            }

            if (packs.Count > 0) return true;
            return false;
        }

        /// <summary>
        /// Returns false with a null pack when the file is missing. Any load or parse failure is
        /// rethrown, which stops the whole ReadDirectory loop at that file.
        /// </summary>
        private static bool ReadPack(string _xmlFileLocation, out LangPack outPack)
        {
            LangPack pack = new LangPack();

            if (!File.Exists(_xmlFileLocation))
            {
                outPack = null;
                return false;
            }

            XmlNode node;

            try
            {
                // Malformed XML throws an XmlException here, which the first catch rewraps.
                pack.doc.Load(_xmlFileLocation);

                // As in the settings reader, a missing section falls back to child 0 of the root.
                // The resources element is matched by the spelling "Ressources".
                int resources = 0;
                int language = 0;

                //find the right part
                // resources node
                for (int i = 0; i < pack.doc.DocumentElement.ChildNodes.Count; i++)
                {
                    node = pack.doc.DocumentElement.ChildNodes[i];

                    switch (node.Name)
                    {
                        case "Language":
                            language = i;
                            break;
                        case "Ressources":
                            resources = i;
                            break;
                        default:
                            break;
                    }
                }

                // If Language is absent and Ressources is child 0, this loop walks the resources
                // element, finds no LanguageName or LanguageToken, and leaves both as empty
                // strings.
                node = pack.doc.DocumentElement.ChildNodes[language];
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode cnode = node.ChildNodes[i];

                    switch (cnode.Name)
                    {
                        case "LanguageName":
                            pack.LanguageName = cnode.InnerText;
                            break;
                        case "LanguageToken":
                            pack.LanguageToken = cnode.InnerText;
                            break;
                        default:
                            break;
                    }
                }

                // Objects and groups may be interleaved. Each goes to its own list in document
                // order, and that order decides which entry ApplyLanguage finds first for a
                // repeated ID.
                node = pack.doc.DocumentElement.ChildNodes[resources];
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode cnode = node.ChildNodes[i];

                    switch (cnode.Name)
                    {
                        case "Object":
                            pack.LanguageObjects.Add(ParseObjectNode(cnode));
                            break;
                        case "Group":
                            pack.LanguageGroups.Add(ParseGroupNode(cnode));
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (XmlException xmle)
            {
                // The new exception carries the original message and stack trace as text, but it
                // has no InnerException.
                throw new XmlException(xmle.ToString());
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }

            outPack = pack;
            return true;
        }

        /// <summary>
        /// Fields left missing stay null, and ApplyLanguage copies them as they are.
        /// </summary>
        private static LangNodeG ParseGroupNode(XmlNode node)
        {
            LangNodeG newnode;

            try
            {
                newnode = new LangNodeG();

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
                        case "Description":
                            // A repeated Description child overwrites the earlier one, so the last
                            // one wins. ProjectReader instead adds each description to a list.
                            newnode.Description = cnode.InnerText;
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
        /// Mirrors ParseGroupNode field for field. Missing ID, VisibleName or Description stay
        /// null, and an entry with a null ID matches no node that has an ID.
        /// </summary>
        private static LangNodeO ParseObjectNode(XmlNode node)
        {
            LangNodeO newnode;

            try
            {
                newnode = new LangNodeO();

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
                        case "Description":
                            newnode.Description = cnode.InnerText;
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
    }
}
