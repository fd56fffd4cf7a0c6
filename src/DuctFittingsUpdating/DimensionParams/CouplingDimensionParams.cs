/*
 * Reads a coupling's diameter from a parameter container and reports the GUID it was read from.
 */
using Renga;
using System;
using System.Collections.Generic;

namespace TalbeTra.Modules.DuctFittingsUpdating.DimensionParams
{
    internal class CouplingDimensionParams : IDimensionParams
    {
        public (Guid guid, double value) DiameterParam;

        /// <summary>
        /// Returns a one-element set holding only the diameter's GUID, as ParseParams last stored
        /// it.
        /// </summary>
        public override HashSet<Guid> AllGuids()
        {
            return new HashSet<Guid> { DiameterParam.Item1 };
        }

        /// <summary>
        /// If the name list holds the diameter twice, the later entry wins.
        /// </summary>
        public override void ParseParams(List<(Guid, string)> paramGuidsByName, IParameterContainer parameterContainer)
        {
            foreach ((Guid parameterGuid, string parameterName) in paramGuidsByName)
            {
                if (parameterName == "dimensions.diameter")
                {
                    DiameterParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
            }
        }
    }
}
