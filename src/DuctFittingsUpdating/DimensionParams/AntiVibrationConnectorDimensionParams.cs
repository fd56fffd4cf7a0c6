/*
 * Reads the shape, diameter, height and width of a single-port connector from a parameter
 * container, keeping each value together with the GUID it was read from so the value can later be
 * found again by that GUID.
 */
using Renga;
using System;
using System.Collections.Generic;

namespace TalbeTra.Modules.DuctFittingsUpdating.DimensionParams
{
    internal class AntiVibrationConnectorDimensionParams : OnePortObjectDimensionParams
    {
        /// <summary>
        /// Names are matched exactly, and any pair whose name is not one of the four is skipped. A
        /// field whose name never appears keeps the value it had before the call.
        /// </summary>
        public override void ParseParams(List<(Guid, string)> paramGuidsByName, IParameterContainer parameterContainer)
        {
            foreach ((Guid parameterGuid, string parameterName) in paramGuidsByName)
            {
                if (parameterName == "dimensions.connector_shape")
                {
                    ShapeParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetStringValue());
                }
                else if (parameterName == "dimensions.diameter")
                {
                    DiameterParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "dimensions.height")
                {
                    HeightParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "dimensions.width")
                {
                    WidthParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
            }
        }
    }
}
