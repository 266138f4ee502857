using QuintEngine;
using QuintEngine.Objects;

namespace FileIO
{
    /// <summary>
    /// Interface languages the program declares as supported.
    /// </summary>
    public enum Language
    {
        English,
        German,
        Netherland
    }
}
