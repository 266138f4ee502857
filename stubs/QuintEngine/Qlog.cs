// Stand-in for the log of the QuintEngine library, which is not rebuilt.
using System.IO;

namespace QuintEngine
{
    /// <summary>
    /// One log file for the process. Messages before a Qlog exists or after Close are dropped.
    /// </summary>
    public class Qlog
    {
        static StreamWriter writer;
        static readonly object sync = new object();

        public Qlog(string path)
        {
            lock (sync)
            {
                if (writer != null) writer.Close();
                writer = new StreamWriter(path, true);
                writer.AutoFlush = true;
            }
        }

        public static void WriteMessage(string message)
        {
            lock (sync)
            {
                if (writer != null) writer.WriteLine(message);
            }
        }

        public static void Close()
        {
            lock (sync)
            {
                if (writer != null) writer.Close();
                writer = null;
            }
        }
    }
}
