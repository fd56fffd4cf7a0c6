/*
 * Reads a cap's shape, diameter, height and width from a Renga parameter container into the
 * inherited tuples. Each tuple pairs the parameter's Guid with its value as read at parse time.
 */
using System.Collections.Generic;
using Renga;

namespace TalbeTra.Modules.DuctFittingsUpdating.DimensionParams
{
    internal class CapDimensionParams : OnePortObjectDimensionParams
    {
        public override void ParseParams(List<(System.Guid ParamGuid, string ParamName)> paramGuidsByName,
            IParameterContainer parameterContainer)
        {
            // Names not listed here are skipped. A name that appears twice keeps the later value,
            // and a name that never appears leaves its tuple as it was.
            foreach (var (parameterGuid, parameterName) in paramGuidsByName)
            {
                switch (parameterName)
                {
                    case "dimensions.cap_shape":
                        ShapeParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetStringValue());
                        break;
                    case "dimensions.diameter":
                        DiameterParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                        break;
                    case "dimensions.height":
                        HeightParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                        break;
                    case "dimensions.width":
                        WidthParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                        break;
                }
            }
        }
    }
}
