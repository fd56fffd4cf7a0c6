/*
 * Extends the elbow style with a branch port to describe a three-port tee, and is itself extended
 * by the cross. Construction adds the branch size after ElbowStyle has built the two main ports.
 * Comparison and writing cover all three ports, and the inherited angle takes part in neither.
 */
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using  TalbeTra.Modules.DuctFittingsUpdating.DimensionParams;

namespace TalbeTra.Modules.DuctFittingsUpdating.DuctFittingStyle
{
    internal class TeeStyle : ElbowStyle
    {
        /// <summary>
        /// Branch size, a CircleDimension or RectDimension set once in a constructor.
        /// </summary>
        protected readonly IDimension BranchInfo;

        /// <summary>
        /// The base call first builds both main ports from the tee parameters. The branch shape
        /// string then chooses a circle from the diameter or a rectangle from height and width,
        /// with any unlisted value meaning rectangle.
        /// </summary>
        public TeeStyle(System.Guid categoryGuid, int id, TeeDimensionParams teeDimensionParams) : base(categoryGuid, id, teeDimensionParams)
        {
            if (CircleShapeStrValues.Contains(teeDimensionParams.BranchShapeParam.Item2))
            {
                BranchInfo = new CircleDimension(teeDimensionParams.BranchDiameterParam.Item2);

            }
            else
            {
                BranchInfo = new RectDimension(teeDimensionParams.BranchHeightParam.Item2,
                    teeDimensionParams.BranchWidthParam.Item2);
            }
        }

        /// <summary>
        /// Passes a zero angle to ElbowStyle; the tee's comparison does not use it.
        /// </summary>
        public TeeStyle(System.Guid categoryGuid, int id, IDimension port1Info, IDimension port2Info, IDimension branchInfo) : base(categoryGuid, id, port1Info, port2Info, 0)
        {
            BranchInfo = branchInfo;
        }

        /// <summary>
        /// A null or non-tee argument gives false. Otherwise the port1, port2 and branch sizes and
        /// the category Guid must all agree.
        /// </summary>
        public override bool EqualSizes(object obj)
        {
            var teeStyle = obj as TeeStyle;

            return (teeStyle != null && (Port1Info.EqualSizes(teeStyle.Port1Info) && Port2Info.EqualSizes(teeStyle.Port2Info) &&
                                         BranchInfo.EqualSizes(teeStyle.BranchInfo))
                    && CategoryGuid == teeStyle.CategoryGuid);
        }

        public override void SetNewStyleEntityParams(Renga.IParameterContainer newStyleParameterContainer, IDimensionParams dimensionParams, Renga.IParameterContainer oldStyleEntityParams, 
            string categoryText)
        {
            // The tee parameters' Guids locate the targets. Shapes for all three ports go first,
            // then each port's sizes according to its dimension type.
            var teeDimensionParams = dimensionParams as TeeDimensionParams;
            newStyleParameterContainer.Get(teeDimensionParams.Port1ShapeParam.Item1).SetStringValue(Port1Info.GetShapeStr());
            newStyleParameterContainer.Get(teeDimensionParams.Port2ShapeParam.Item1).SetStringValue(Port2Info.GetShapeStr());
            newStyleParameterContainer.Get(teeDimensionParams.BranchShapeParam.Item1).SetStringValue(BranchInfo.GetShapeStr());
            if (Port1Info is CircleDimension circlePort1Value)
            {
                newStyleParameterContainer.Get(teeDimensionParams.Port1DiameterParam.Item1).SetDoubleValue(circlePort1Value.Diameter);
            }
            else if (Port1Info is RectDimension rectPort1Info)
            {
                newStyleParameterContainer.Get(teeDimensionParams.Port1HeightParam.Item1).SetDoubleValue(rectPort1Info.Height);
                newStyleParameterContainer.Get(teeDimensionParams.Port1WidthParam.Item1).SetDoubleValue(rectPort1Info.Width);
            }

            if (Port2Info is CircleDimension circlePort2Value)
            {
                newStyleParameterContainer.Get(teeDimensionParams.Port2DiameterParam.Item1).SetDoubleValue(circlePort2Value.Diameter);
            }
            else if (Port2Info is RectDimension rectPort2Info)
            {
                newStyleParameterContainer.Get(teeDimensionParams.Port2HeightParam.Item1).SetDoubleValue(rectPort2Info.Height);
                newStyleParameterContainer.Get(teeDimensionParams.Port2WidthParam.Item1).SetDoubleValue(rectPort2Info.Width);
            }
            // A round branch sets only its diameter; a rectangular branch sets height and width.
            if (BranchInfo is CircleDimension circleBranchValue)
            {
                newStyleParameterContainer.Get(teeDimensionParams.BranchDiameterParam.Item1).SetDoubleValue(circleBranchValue.Diameter);
            }
            else if (BranchInfo is RectDimension rectBranchInfo)
            {
                newStyleParameterContainer.Get(teeDimensionParams.BranchHeightParam.Item1).SetDoubleValue(rectBranchInfo.Height);
                newStyleParameterContainer.Get(teeDimensionParams.BranchWidthParam.Item1).SetDoubleValue(rectBranchInfo.Width);
            }
            // The name lists the port strings in port1-port2-branch order after the prefix and the
            // category text.
            var entityName = $"АЕ. {categoryText} {Port1Info}-{Port2Info}-{BranchInfo}";
            newStyleParameterContainer.Get(Renga.Parameters.EntityName).SetStringValue(entityName);
            // Copying comes last and leaves the Guids listed by dimensionParams untouched, so the
            // values written above stay.
            CopyParamsFromOldToNewStyle(newStyleParameterContainer, dimensionParams, oldStyleEntityParams);
        }
    }
}
