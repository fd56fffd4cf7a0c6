using Renga;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalbeTra.Modules.DuctFittingsUpdating.DimensionParams
{
    /// <summary>
    /// A reducer: the elbow's two ports, without the angle.
    /// </summary>
    internal class ReducerDimensionParams : ElbowDimensionParams
    {
        public override void ParseParams(List<(Guid, string)> paramGuidsByName, IParameterContainer parameterContainer)
        {
            base.ParseParams(paramGuidsByName.Where(p => p.Item2 != ElbowParamName).ToList(), parameterContainer);
        }
    }
}
