/*
 * Represents a single-port fitting, such as a cap or damper, by one port size built from any
 * OnePortObjectDimensionParams. Two styles count as equal when port size and category agree.
 * SetNewStyleEntityParams writes shape, size and a generated name into a new style, then copies
 * the remaining parameters.
 */
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using TalbeTra.Modules.DuctFittingsUpdating.DimensionParams;
using Renga;

namespace TalbeTra.Modules.DuctFittingsUpdating.DuctFittingStyle
{
    internal class OnePortStyle : IDuctFittingStyle
    {
        protected readonly IDimension PortInfo;

        /// <summary>
        /// A shape string found in CircleShapeStrValues gives a CircleDimension from the diameter;
        /// anything else gives a RectDimension from height and width.
        /// </summary>
        public OnePortStyle(System.Guid categoryGuid, int id, OnePortObjectDimensionParams simpleFittingDimensionParams) : base(categoryGuid, id)
        {
            if (CircleShapeStrValues.Contains(simpleFittingDimensionParams.ShapeParam.Item2))
            {
                PortInfo = new CircleDimension(simpleFittingDimensionParams.DiameterParam.Item2);

            }
            else
            {
                PortInfo = new RectDimension(simpleFittingDimensionParams.HeightParam.Item2,
                    simpleFittingDimensionParams.WidthParam.Item2);
            }
        }

        public OnePortStyle(System.Guid categoryGuid, int id, IDimension portInfo) : base(categoryGuid, id)
        {
            PortInfo = portInfo;
        }

        /// <summary>
        /// Returns false for null or any argument that is not a OnePortStyle. Both the category
        /// Guid and the port size must match.
        /// </summary>
        public override bool EqualSizes(object obj)
        {
            var onePortStyle = obj as OnePortStyle;
            
            return (onePortStyle != null && (PortInfo.EqualSizes(onePortStyle.PortInfo)
                    && CategoryGuid == onePortStyle.CategoryGuid));
        }

        public override void SetNewStyleEntityParams(IParameterContainer newStyleParameterContainer, IDimensionParams dimensionParams, Renga.IParameterContainer oldStyleEntityParams,
            string categoryText)
        {
            var simpleFittingDimensionParams = dimensionParams as OnePortObjectDimensionParams;
            newStyleParameterContainer.Get(simpleFittingDimensionParams.ShapeParam.Item1).SetStringValue(PortInfo.GetShapeStr());
            // Only the size parameters for the port's actual shape are written. For a circle,
            // height and width keep the new style's values.
            if (PortInfo is CircleDimension circlePortInfo)
            {
                newStyleParameterContainer.Get(simpleFittingDimensionParams.DiameterParam.Item1)
                    .SetDoubleValue(circlePortInfo.Diameter);
            }
            else if (PortInfo is RectDimension rectPortInfo)
            {
                newStyleParameterContainer.Get(simpleFittingDimensionParams.HeightParam.Item1)
                    .SetDoubleValue(rectPortInfo.Height);
                newStyleParameterContainer.Get(simpleFittingDimensionParams.WidthParam.Item1).SetDoubleValue(rectPortInfo.Width);
            }
            // The name is the fixed prefix, the category text and the port's string form.
            var entityName = $"АЕ. {categoryText} {PortInfo}";
            newStyleParameterContainer.Get(Parameters.EntityName).SetStringValue(entityName);
            CopyParamsFromOldToNewStyle(newStyleParameterContainer, dimensionParams, oldStyleEntityParams);
        }
    }
}
