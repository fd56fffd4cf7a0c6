/*
 * Lets dimensions serve as keys in hash-based collections. Equality goes to EqualSizes. Circles
 * hash by diameter, and any other dimension is cast to RectDimension and hashed from a tuple built
 * from its Width.
 */
using System.Collections.Generic;

namespace TalbeTra.Modules.DuctFittingsUpdating.Dimension
{
    public class DimensionComparer : IEqualityComparer<IDimension>
    {
        #region IEqualityComparer implementation
        public bool Equals(IDimension x, IDimension y)
        {
            // EqualSizes matches only instances of the same concrete type, so a circle never
            // equals a rectangle even when the numbers coincide.
            return x.EqualSizes(y);
        }

        public int GetHashCode(IDimension obj)
        {
            switch(obj)
            {
                case CircleDimension cirObj:
                    return cirObj.Diameter.GetHashCode();
                default:
                    RectDimension rectObj = obj as RectDimension;
                    return (rectObj.Width, rectObj.Width).GetHashCode();
            }
        }
        #endregion

        
    }
}
