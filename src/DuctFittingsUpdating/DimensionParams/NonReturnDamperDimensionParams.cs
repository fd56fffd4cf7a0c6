/*
 * Maps a non-return damper's shape and body sizes, read from a Renga parameter container, onto the
 * inherited one-port tuples. Each parameter's Guid is kept so the values can later be written back
 * by Guid.
 */
using System.Collections.Generic;
using Renga;

namespace TalbeTra.Modules.DuctFittingsUpdating.DimensionParams
{
    internal class NonReturnDamperDimensionParams : OnePortObjectDimensionParams
    {
        public override void ParseParams(List<(System.Guid ParamGuid, string ParamName)> paramGuidsByName,
            IParameterContainer parameterContainer)
        {
            foreach (var (parameterGuid, parameterName) in paramGuidsByName)
            {
                // Only these four names are acted on. A later duplicate wins, and a missing name
                // leaves its tuple untouched.
                switch (parameterName)
                {
                    case "dimensions.damper_shape":
                        ShapeParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetStringValue());
                        break;
                    case "dimensions.body_diameter":
                        DiameterParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                        break;
                    case "dimensions.body_height":
                        HeightParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                        break;
                    case "dimensions.body_width":
                        WidthParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                        break;
                }
            }
        }
    }
}
