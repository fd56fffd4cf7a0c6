/*
 * Fills the inherited shape and size tuples of a control damper from a Renga parameter container.
 * Each matched parameter's Guid is stored with the value read at that moment.
 */
using System.Collections.Generic;
using Renga;

namespace TalbeTra.Modules.DuctFittingsUpdating.DimensionParams
{
    internal class ControlDamperDimensionParams : OnePortObjectDimensionParams
    {
        public override void ParseParams(List<(System.Guid ParamGuid, string ParamName)> paramGuidsByName,
            IParameterContainer parameterContainer)
        {
            foreach (var (parameterGuid, parameterName) in paramGuidsByName)
            {
                // Sizes come from the body parameters. Unmatched names are ignored, a repeated
                // name overwrites the earlier value, and an absent name leaves its tuple
                // unchanged.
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
