using System;

namespace QuintInterfaces
{
    /// <summary>
    /// A value of -1 in a field tells SendObject to leave that property alone.
    /// </summary>
    public struct IChangedParams
    {
        public float[] ambient;
        public float[] specular; public string description;
        public float transparency;
        public int visible;

        public override bool Equals(object obj)
        {
            if (obj is IChangedParams)
            {
                IChangedParams gg = (IChangedParams)obj;
                // The arrays and the string are compared with Equals, so two structs are equal
                // only when they share the same array instances; a null ambient, specular or
                // description throws here.
                if (this.ambient.Equals(gg.ambient)
                    && this.specular.Equals(gg.specular)
                    && this.description.Equals(gg.description)
                    && this.transparency.Equals(gg.transparency)
                    &&this.visible.Equals(gg.visible)) return true;
                else return false;
            }
            else return false;
        }

        public override int GetHashCode()
        {
            return this.ambient.GetHashCode();
        }
    }

    /// <summary>
    /// Uses int arrays for colours, while IChangedParams uses float arrays.
    /// </summary>
    public class IChangedObject
    {
        public string ObjectId;
        public string Description;
        public float Transparency;
        public int Visible;

        public int[] Ambient;
        public int[] Specular;
    }
}
