// Stand-in for the settings nodes of the QuintEngine library, which is not rebuilt. ProjectReader
// fills them from the settings file; the lists start empty.
using System;
using System.Collections.Generic;

namespace QuintEngine.Objects
{
    public class IExternNode : IDisposable
    {
        public int position, rLayer;
        public List<string> descriptions = new List<string>();
        public bool hidden, showDescription, useTextures, overrideMaterial;
        /// <summary>0 to 100.</summary>
        public int transparency;
        public string GroupName, VisibleName, ID;
        public float[] ambient = new float[3];
        public float[] specular = new float[3];

        public void Dispose() { GC.SuppressFinalize(this); }
    }

    public class IGroupNode : IDisposable
    {
        public int position;
        public string ID, VisibleName;
        public bool Collapsed, showDescription;
        public List<string> descriptions = new List<string>();

        public void Dispose() { GC.SuppressFinalize(this); }
    }

    public class IExternNodeOLD
    {
        public string ID, objPath;
        public List<string> descriptions = new List<string>();
        public bool showDescription, hidden;
        public float transparency, translateX, translateY, translateZ, rotateX, rotateY, rotateZ, scale;
    }
}
