/*
 * Parses Wavefront MTL material text line by line into Material objects appended to a
 * caller-supplied list, either from an open stream (ReadStream) or from a file named by a folder
 * path plus file name (Read). Both methods run the same dispatch on the first character of each
 * trimmed line. A line starting with 'n' (such as newmtl) adds a Material, and every later
 * property or texture line writes into the last entry of the list, so a naming line must come
 * before the properties it sets. ParseFLine turns three-number colour lines into float arrays, and
 * all numbers are parsed with the shared CI culture. Bad values stop reading with a rethrown
 * exception, while the error out value reports only a null stream or a missing file.
 */
namespace FileIO
{
    using QuintEngine;
    using QuintEngine.Objects;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Holds no state besides the two static fields; CI is public and writable, so replacing it
    /// changes number parsing for every later call of both readers.
    /// </summary>
    public static class MTLReader
    {
        #region Variables
        /// <summary>
        /// The split separator for mtl lines: a single space.
        /// </summary>
        private static char[] spaceSeparator = new char[] { ' ' };

        /// <summary>
        /// This object contains default culture information.
        /// </summary>
        public static CultureInfo CI = new CultureInfo("");
        #endregion


        /// <summary>
        /// Splits on spaces, dropping empty tokens, and converts tokens 1 to 3; for example "Kd 0.8
        /// 0.6 0.4" gives {0.8, 0.6, 0.4}. With fewer than three numbers the index throws, and the
        /// caller rewraps that as a general Exception.
        /// </summary>
        private static float[] ParseFLine(string line)
        {
            string[] lines = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries);
            return new float[3] { Convert.ToSingle(lines[1], CI), Convert.ToSingle(lines[2], CI), Convert.ToSingle(lines[3], CI) };
        }

        /// <summary>
        /// Appends to materials without clearing it, so if the list already holds entries, property
        /// lines that come before this stream's first 'n' line change the caller's last existing
        /// material. filePath is stored unchanged as folderTexPath on each new material.
        /// </summary>
        public static void ReadStream(string filePath, Stream stream, out int error, ref List<Material> materials, bool useTexs)
        {
            error = 0;
            // A null stream is the only case reported through error (-1); the reader writes a log
            // message and closes Qlog before returning, and nothing is parsed.
            if (stream == null)
            {
                Qlog.WriteMessage("Model resource read : Null/Empty mstream received");
                Qlog.Close();
                error = -1;
                return;
            }

            // The default StreamReader encoding is UTF-8, and it also detects a byte order mark.
            // Disposing the reader, also when a line throws, disposes the caller's stream too.
            StreamReader reader = new StreamReader(stream); //UTF-8 utf8WithoutBom is needed.
            using (reader)
            while (!reader.EndOfStream)
            {

                // ReadLine sits outside the try, so read errors from the stream propagate
                // unwrapped.
                string line = reader.ReadLine().Trim();
                try
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        // Dispatch uses only the first character of the trimmed line, and Material
                        // is never inspected beyond that. Any line whose first character is not
                        // listed is skipped.
                        switch (line[0])
                        {
                            case '#':
                                break;
                            case 'K':
                                // Only the second character chooses the field: "Ka", "Kd" and "Ks"
                                // set colours, other K lines are ignored, and a bare "K" throws
                                // because line[1] does not exist.
                                if (line[1] == 'a')
                                    materials[materials.Count - 1].Ambient = ParseFLine(line);
                                else if (line[1] == 'd')
                                    materials[materials.Count - 1].Diffuse = ParseFLine(line);
                                else if (line[1] == 's')
                                    materials[materials.Count - 1].Specular = ParseFLine(line);
                                break;
                            case 'N':
                                // "Ns 96" sets Shininess to 96 and "Ni 1.45" sets Ior; the value
                                // is always the second space-separated token.
                                if (line[1] == 's')
                                    materials[materials.Count - 1].Shininess = float.Parse(line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1], CI);
                                else if (line[1] == 'i')
                                    materials[materials.Count - 1].Ior = float.Parse(line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1], CI);
                                break;
                            case 'd':
                                // Any line beginning with 'd' is read as alpha, so "d 0.5" gives
                                // Alpha 0.5.
                                materials[materials.Count - 1].Alpha = Convert.ToSingle(line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1], CI);
                                break;
                            case 'b':
                            case 'm':
                                // texName is the second token or null when the line has only one,
                                // so a lone "map_Kd" leaves the texture unset; if options come
                                // between the keyword and the file, the first option is what gets
                                // stored.
                                string texName = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries).Length > 1 ? line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1] : null;

                                // The tests lowercase the whole line with CI and run in order,
                                // stopping at the first match, so "MAP_KD x.png" matches the first
                                // test. Because the filename is searched too, "map_d bump.png"
                                // sets textureOpacity and never reaches the bump test. When
                                // useTexs is false, no texture field is written at all.
                                if (line.ToLower(CI).Contains("map_kd"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].texture = texName;
                                }
                                else if (line.ToLower(CI).Contains("map_ka"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].textureAmbient = texName;
                                }
                                else if (line.ToLower(CI).Contains("map_ks"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].textureSpecular = texName;
                                }
                                else if (line.ToLower(CI).Contains("map_d"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].textureOpacity = texName;
                                }
                                else if (line.ToLower(CI).Contains("map_bump") || line.ToLower(CI).Contains("bump"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].textureBump = texName;
                                }
                                else if (line.ToLower(CI).Contains("map_ns"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].textureSpecularity = texName;
                                }

                                break;
                            case 'n':
                                // Each 'n' line starts a new material that later lines fill in;
                                // "newmtl Wood" gives NAME "Wood", and a name with no token after
                                // it throws.
                                materials.Add(new Material());
                                materials[materials.Count - 1].NAME = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1];
                                materials[materials.Count - 1].folderTexPath = filePath;
                                break;
                            case 'i':
                                int a;
                                // "illum 2" sets Illumination to 2, while a non-integer value
                                // leaves the field as it was without throwing.
                                if (int.TryParse(line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1], out a))
                                    materials[materials.Count - 1].Illumination = a;
                                break;
                            case 'c':
                                break;
                        }
                    }
                }
                catch (OverflowException ex)
                {
                    // Exceptions thrown inside a catch are not caught by its sibling catches, so
                    // each rewrapped exception leaves the loop and ends reading. The original is
                    // kept only as text in the message, and materials already added stay in the
                    // list.
                    throw new OverflowException("Overflow exception occured in MTLREADER\n" + ex.ToString());
                }
                catch (FormatException frmEx)
                {
                    throw new FormatException("Format exception occured in MTLREADER\n" + frmEx.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception("Unexpected exception occured in MTLREADER\n" + ex.ToString());
                }

            }
            // The forced collection comes before GetTotalMemory so the logged figure is the heap
            // size after this parse's temporary strings have been collected.
            GC.Collect();

            Qlog.WriteMessage("MTL READ Memory End : " + GC.GetTotalMemory(false));
        }

        /// <summary>
        /// Builds the path by plain concatenation, so filePath must end with a separator: "models/"
        /// and "crate.mtl" give "models/crate.mtl". filePath alone becomes each material's
        /// folderTexPath.
        /// </summary>
        public static void Read(string filePath, string fileName, out int error, ref List<Material> materials, bool useTexs)
        {
            // Logged before the existence check, so a missing file still produces a start entry
            // but no end entry.
            Qlog.WriteMessage("MTL READ Memory Start : " + GC.GetTotalMemory(false));

            error = 0;
            // A missing file sets error to -1 and returns without logging or throwing; on success
            // error stays 0.
            if (!File.Exists(filePath + fileName))
            {
                error = -1;
                return;
            }

            // The using statement disposes the file reader when the loop finishes or a rewrapped
            // exception leaves it.
            StreamReader reader = new StreamReader(filePath + fileName); //UTF-8 utf8WithoutBom is needed.
            using (reader)
            while (!reader.EndOfStream)
            {

                string line = reader.ReadLine().Trim();
                try
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        // The branches below match ReadStream's case for case; a change to one
                        // should be made to both so that files and streams keep parsing the same
                        // way.
                        switch (line[0])
                        {
                            case '#':
                                break;
                            case 'K':
                                if (line[1] == 'a')
                                    materials[materials.Count - 1].Ambient = ParseFLine(line);
                                else if (line[1] == 'd')
                                    materials[materials.Count - 1].Diffuse = ParseFLine(line);
                                else if (line[1] == 's')
                                    materials[materials.Count - 1].Specular = ParseFLine(line);
                                break;
                            case 'N':
                                if (line[1] == 's')
                                    materials[materials.Count - 1].Shininess = float.Parse(line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1], CI);
                                else if (line[1] == 'i')
                                    materials[materials.Count - 1].Ior = float.Parse(line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1], CI);
                                break;
                            case 'd':
                                materials[materials.Count - 1].Alpha = Convert.ToSingle(line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1], CI);
                                break;
                            case 'b':
                            case 'm':
                                string texName = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries).Length > 1 ? line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1] : null;

                                if (line.ToLower(CI).Contains("map_kd"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].texture = texName;
                                }
                                else if (line.ToLower(CI).Contains("map_ka"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].textureAmbient = texName;
                                }
                                else if (line.ToLower(CI).Contains("map_ks"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].textureSpecular = texName;
                                }
                                else if (line.ToLower(CI).Contains("map_d"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].textureOpacity = texName;
                                }
                                else if (line.ToLower(CI).Contains("map_bump") || line.ToLower(CI).Contains("bump"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].textureBump = texName;
                                }
                                else if (line.ToLower(CI).Contains("map_ns"))
                                {
                                    if (!string.IsNullOrEmpty(texName) && useTexs)
                                        materials[materials.Count - 1].textureSpecularity = texName;
                                }

                                break;
                            case 'n':
                                // A property line seen before any 'n' line, with an empty list,
                                // indexes position -1, and that error reaches the caller as the
                                // general "Unexpected exception" wrapper.
                                materials.Add(new Material());
                                materials[materials.Count - 1].NAME = line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1];
                                materials[materials.Count - 1].folderTexPath = filePath;
                                break;
                            case 'i':
                                int a;
                                if (int.TryParse(line.Split(spaceSeparator, StringSplitOptions.RemoveEmptyEntries)[1], out a))
                                    materials[materials.Count - 1].Illumination = a;
                                break;
                            case 'c':
                                break;
                        }
                    }
                }
                catch (OverflowException ex)
                {
                    throw new OverflowException("Overflow exception occured in MTLREADER\n" + ex.ToString());
                }
                catch (FormatException frmEx)
                {
                    throw new FormatException("Format exception occured in MTLREADER\n" + frmEx.ToString());
                }
                catch (Exception ex)
                {
                    // As in ReadStream, the wrapper replaces the original exception type with
                    // Exception, so callers that catch specific types, such as
                    // IndexOutOfRangeException, will not see them.
                    throw new Exception("Unexpected exception occured in MTLREADER\n" + ex.ToString());
                }

            }
            // This collection and memory log are reached only when the whole file parses; a
            // rewrapped exception skips both.
            GC.Collect();

            Qlog.WriteMessage("MTL READ Memory End : " + GC.GetTotalMemory(false));
        }
    }
}
