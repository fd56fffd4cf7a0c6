/*
 * Represents a coupling fitting style described by one circular port size and a category. Two
 * styles match only when their diameters are exactly equal and their category GUIDs are equal.
 * When filling a new style, it writes the diameter, then an entity name made of a prefix, the
 * category text and the diameter string (for example "D250"). It then copies the remaining
 * parameters from the old style.
 */
using System;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using TalbeTra.Modules.DuctFittingsUpdating.DimensionParams;
using Renga;

namespace TalbeTra.Modules.DuctFittingsUpdating.DuctFittingStyle
{
    class CouplingStyle : IDuctFittingStyle
    {
        protected readonly CircleDimension CirclePortInfo;

        public CouplingStyle(Guid categoryGuid, int id, CouplingDimensionParams couplingDimensionParams)
            : base(categoryGuid, id)
        {
            CirclePortInfo = new CircleDimension(couplingDimensionParams.DiameterParam.value);
        }
        public CouplingStyle(Guid categoryGuid, int id, CircleDimension portInfo)
            : base(categoryGuid, id)
        {
            CirclePortInfo = portInfo;
        }

        public override bool EqualSizes(object obj)
        {
            return obj is CouplingStyle other && this.CirclePortInfo.EqualSizes(other.CirclePortInfo) && this.CategoryGuid == other.CategoryGuid;
        }


        public override void SetNewStyleEntityParams(IParameterContainer newStyleParameterContainer, IDimensionParams dimensionParams, IParameterContainer oldStyleEntityParams, string categoryText)
        {
            CouplingDimensionParams couplingDimensionParams = dimensionParams as CouplingDimensionParams;
            // dimensionParams must be a CouplingDimensionParams. The diameter goes to the
            // parameter named by its DiameterParam.guid.
            newStyleParameterContainer.Get(couplingDimensionParams.DiameterParam.guid).SetDoubleValue(CirclePortInfo.Diameter);
            newStyleParameterContainer.Get(Parameters.EntityName).SetStringValue($"АЕ. {categoryText} {CirclePortInfo}");
            // Runs after the diameter and name are set, so those two values are written before the
            // copy from the old style.
            CopyParamsFromOldToNewStyle(newStyleParameterContainer, dimensionParams, oldStyleEntityParams);
        }
    }
}
