/*
 * Treats a reducer as an elbow whose two ports differ, reusing ElbowStyle's fields, constructors
 * and EqualSizes. Only the writing step is its own: it sets shapes and sizes for both ports, names
 * the style and copies the rest, without writing an angle parameter.
 */
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using TalbeTra.Modules.DuctFittingsUpdating.DimensionParams;

namespace TalbeTra.Modules.DuctFittingsUpdating.DuctFittingStyle
{
    internal class ReducerStyle : ElbowStyle
    {
        /// <summary>
        /// ElbowStyle does all the parsing, including reading AngleParam from the reducer
        /// parameters.
        /// </summary>
        public ReducerStyle(System.Guid categoryGuid, int id, ReducerDimensionParams reducerDimensionParams) : base(categoryGuid, id, reducerDimensionParams)
        {
            
        }

        /// <summary>
        /// The angle is fixed at 0 when the style is built from dimensions directly.
        /// </summary>
        public ReducerStyle(System.Guid categoryGuid, int id, IDimension port1Info, IDimension port2Info) : base(categoryGuid, id, port1Info, port2Info, 0)
        {
        }

        public override void SetNewStyleEntityParams(Renga.IParameterContainer newStyleParameterContainer, IDimensionParams dimensionParams, Renga.IParameterContainer oldStyleEntityParams,
            string categoryText)
        {
            // Casting to ElbowDimensionParams is enough, because only the inherited port Guids are
            // used here.
            var reducerDimensionParams = dimensionParams as ElbowDimensionParams;
            newStyleParameterContainer.Get(reducerDimensionParams.Port1ShapeParam.Item1).SetStringValue(Port1Info.GetShapeStr());
            newStyleParameterContainer.Get(reducerDimensionParams.Port2ShapeParam.Item1).SetStringValue(Port2Info.GetShapeStr());
            // A circular port sets its diameter and a rectangular port sets height and width; a
            // port of neither type writes no size.
            if (Port1Info is CircleDimension circlePort1Value)
            {
                newStyleParameterContainer.Get(reducerDimensionParams.Port1DiameterParam.Item1).SetDoubleValue(circlePort1Value.Diameter);
            }
            else if (Port1Info is RectDimension rectPort1Info)
            {
                newStyleParameterContainer.Get(reducerDimensionParams.Port1HeightParam.Item1).SetDoubleValue(rectPort1Info.Height);
                newStyleParameterContainer.Get(reducerDimensionParams.Port1WidthParam.Item1).SetDoubleValue(rectPort1Info.Width);
            }

            if (Port2Info is CircleDimension circlePort2Value)
            {
                newStyleParameterContainer.Get(reducerDimensionParams.Port2DiameterParam.Item1).SetDoubleValue(circlePort2Value.Diameter);
            }
            else if (Port2Info is RectDimension rectPort2Info)
            {
                newStyleParameterContainer.Get(reducerDimensionParams.Port2HeightParam.Item1).SetDoubleValue(rectPort2Info.Height);
                newStyleParameterContainer.Get(reducerDimensionParams.Port2WidthParam.Item1).SetDoubleValue(rectPort2Info.Width);
            }
            // The name is the prefix, the category text and both port strings joined by a hyphen,
            // the same pattern an elbow uses.
            var entityName = $"АЕ. {categoryText} {Port1Info}-{Port2Info}";
            newStyleParameterContainer.Get(Renga.Parameters.EntityName).SetStringValue(entityName);
            CopyParamsFromOldToNewStyle(newStyleParameterContainer, dimensionParams, oldStyleEntityParams);
        }
    }
}
