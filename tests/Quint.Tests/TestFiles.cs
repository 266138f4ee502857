using System;
using System.IO;
using FileIO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quint.Tests
{
    /// <summary>A fresh folder per test, and a ProjectReader on settings text the test writes.</summary>
    static class TestFiles
    {
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "quint-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir + Path.DirectorySeparatorChar;
        }

        /// <summary>The working copy that ProjectReader reads.</summary>
        public static string WorkingCopy
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BelneTia\Anatomy3D", "QuintSettings.xml"); }
        }

        public static ProjectReader Reader(string settingsXml)
        {
            string file = NewDir() + "QuintSettings.xml";
            File.WriteAllText(file, settingsXml);
            return ReaderFor(file);
        }

        /// <summary>A ProjectReader whose working copy is taken fresh from the given file.</summary>
        public static ProjectReader ReaderFor(string file)
        {
            // A working copy written in the same clock tick as the file would not be replaced.
            if (File.Exists(WorkingCopy)) File.Delete(WorkingCopy);
            return new ProjectReader(file);
        }
    }
}
