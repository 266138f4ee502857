/*
 * Holds property changes for one mesh. IChangedParams is read by IQuintEngine.SendObject, where -1
 * marks a field as unchanged, and its equality compares the arrays element by element.
 * IChangedObject is a plain holder that uses int arrays.
 */
using System;
using System.Collections;

namespace QuintInterfaces
{
    public struct IChangedParams
    {
        public float[] ambient;
        /// <summary>
        /// SendObject does not read description, but Equals compares it.
        /// </summary>
        public float[] specular; public string description;
        public float transparency;
        /// <summary>
        /// -1 keeps the current visibility, 1 shows the mesh, and any other value hides it.
        /// </summary>
        public int visible;

        public override bool Equals(object obj)
        {
            if (obj is IChangedParams)
            {
                IChangedParams other = (IChangedParams)obj;
                // The arrays are compared element by element, and a null array or description
                // equals only another null, so two structs with the same values are equal.
                if (StructuralComparisons.StructuralEqualityComparer.Equals(this.ambient, other.ambient)
                    && StructuralComparisons.StructuralEqualityComparer.Equals(this.specular, other.specular)
                    && string.Equals(this.description, other.description)
                    && this.transparency.Equals(other.transparency)
                    &&this.visible.Equals(other.visible)) return true;
                else return false;
            }
            else return false;
        }

        public override int GetHashCode()
        {
            // Hashing only ambient stays consistent with Equals, because equal structs have
            // element-wise equal ambient arrays. A null ambient hashes to 0.
            return StructuralComparisons.StructuralEqualityComparer.GetHashCode(this.ambient);
        }
    }

    public class IChangedObject
    {
        public string ObjectId;
        public string Description;
        public float Transparency;
        public int Visible;

        /// <summary>
        /// Int arrays here, unlike the float arrays in IChangedParams.
        /// </summary>
        public int[] Ambient;
        public int[] Specular;
    }
}
