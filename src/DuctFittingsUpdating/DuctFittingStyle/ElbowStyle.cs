/*
 * Describes a two-port duct fitting by the sizes of its ports and a bend angle, and serves as the
 * base for the reducer and tee styles. A style is built either from parsed ElbowDimensionParams or
 * from ready dimensions. It is compared with other styles through EqualSizes.
 * SetNewStyleEntityParams then writes it into a new Renga style container and ends by copying the
 * non-dimension parameters over from the old style.
 */
using TalbeTra.Modules.DuctFittingsUpdating.DimensionParams;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;

namespace TalbeTra.Modules.DuctFittingsUpdating.DuctFittingStyle
{
    internal class ElbowStyle : IDuctFittingStyle
    {
        /// <summary>
        /// Size of the first port. Like the other fields, it is set once in a constructor and read
        /// by derived styles.
        /// </summary>
        protected readonly IDimension Port1Info;

        protected readonly IDimension Port2Info;

        /// <summary>
        /// Bend angle taken from AngleParam, or passed in directly.
        /// </summary>
        protected readonly double Angle;

        /// <summary>
        /// Each port becomes a CircleDimension when its shape string is in CircleShapeStrValues and
        /// a RectDimension otherwise, so an unrecognised or null shape is treated as rectangular.
        /// </summary>
        public ElbowStyle(System.Guid categoryGuid, int id, ElbowDimensionParams elbowDimensionParams) : base(categoryGuid, id)
        {
            if (CircleShapeStrValues.Contains(elbowDimensionParams.Port1ShapeParam.Item2))
            {
                Port1Info = new CircleDimension(elbowDimensionParams.Port1DiameterParam.Item2);

            }
            else
            {
                Port1Info = new RectDimension(elbowDimensionParams.Port1HeightParam.Item2,
                    elbowDimensionParams.Port1WidthParam.Item2);
            }

            if (CircleShapeStrValues.Contains(elbowDimensionParams.Port2ShapeParam.Item2))
            {
                Port2Info = new CircleDimension(elbowDimensionParams.Port2DiameterParam.Item2);

            }
            else
            {
                Port2Info = new RectDimension(elbowDimensionParams.Port2HeightParam.Item2,
                    elbowDimensionParams.Port2WidthParam.Item2);
            }
            Angle = elbowDimensionParams.AngleParam.Item2;
        }

        public ElbowStyle(System.Guid categoryGuid, int id, IDimension port1Info, IDimension port2Info, double angle) : base(categoryGuid, id)
        {
            Port1Info = port1Info;
            Port2Info = port2Info;
            Angle = angle;
        }

        /// <summary>
        /// Matches only an ElbowStyle or one of its subclasses with equal port sizes, the same
        /// category Guid and exactly the same angle. Because the angle uses ==, 90 and 89.999 do
        /// not match.
        /// </summary>
        public override bool EqualSizes(object obj)
        {
            var elbowStyle = obj as ElbowStyle;

            return (elbowStyle != null && (Port1Info.EqualSizes(elbowStyle.Port1Info) && Port2Info.EqualSizes(elbowStyle.Port2Info) && Angle == elbowStyle.Angle)
                    && CategoryGuid == elbowStyle.CategoryGuid);
        }

        public override void SetNewStyleEntityParams(Renga.IParameterContainer newStyleParameterContainer, IDimensionParams dimensionParams, Renga.IParameterContainer oldStyleEntityParams, 
            string categoryText)
        {
            // Shapes are set first, then each port's sizes according to its actual dimension type.
            var elbowDimensionParams = dimensionParams as ElbowDimensionParams;
            newStyleParameterContainer.Get(elbowDimensionParams.Port1ShapeParam.Item1).SetStringValue(Port1Info.GetShapeStr());
            newStyleParameterContainer.Get(elbowDimensionParams.Port2ShapeParam.Item1).SetStringValue(Port2Info.GetShapeStr());
            if (Port1Info is CircleDimension circlePort1Value)
            {
                newStyleParameterContainer.Get(elbowDimensionParams.Port1DiameterParam.Item1).SetDoubleValue(circlePort1Value.Diameter);
            }
            else if (Port1Info is RectDimension rectPort1Info)
            {
                newStyleParameterContainer.Get(elbowDimensionParams.Port1HeightParam.Item1).SetDoubleValue(rectPort1Info.Height);
                newStyleParameterContainer.Get(elbowDimensionParams.Port1WidthParam.Item1).SetDoubleValue(rectPort1Info.Width);
            }

            if (Port2Info is CircleDimension circlePort2Value)
            {
                newStyleParameterContainer.Get(elbowDimensionParams.Port2DiameterParam.Item1).SetDoubleValue(circlePort2Value.Diameter);
            }
            else if (Port2Info is RectDimension rectPort2Info)
            {
                newStyleParameterContainer.Get(elbowDimensionParams.Port2HeightParam.Item1).SetDoubleValue(rectPort2Info.Height);
                newStyleParameterContainer.Get(elbowDimensionParams.Port2WidthParam.Item1).SetDoubleValue(rectPort2Info.Width);
            }
            // The angle is written after the ports. Then comes the name, built from the prefix,
            // the category text and both port strings, and finally the remaining parameters are
            // copied.
            newStyleParameterContainer.Get(elbowDimensionParams.AngleParam.Item1).SetDoubleValue(Angle);
            var entityName = $"АЕ. {categoryText} {Port1Info}-{Port2Info}";
            newStyleParameterContainer.Get(Renga.Parameters.EntityName).SetStringValue(entityName);
            CopyParamsFromOldToNewStyle(newStyleParameterContainer, dimensionParams, oldStyleEntityParams);
        }
    }
}
