using System;
using System.Collections.Generic;

namespace TalbeTra.Modules.DuctFittingsUpdating.DimensionParams
{
    /// <summary>
    /// A style with one section: its shape and its diameter, or its height and width. Each subclass
    /// maps its own parameter names onto these fields.
    /// </summary>
    internal abstract class OnePortObjectDimensionParams : IDimensionParams
    {
        public (Guid, string) ShapeParam;
        public (Guid, double) DiameterParam;
        public (Guid, double) HeightParam;
        public (Guid, double) WidthParam;

        public override HashSet<Guid> AllGuids()
        {
            return new HashSet<Guid> { ShapeParam.Item1, DiameterParam.Item1, HeightParam.Item1, WidthParam.Item1 };
        }
    }
}
