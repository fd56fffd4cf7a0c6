/*
 * Models a four-port duct cross as a tee plus a second branch, so it can be compared with other
 * fittings and written into a new Renga style. The constructor lets the tee logic build the two
 * main ports and the first branch, then builds the second branch the same way. EqualSizes decides
 * whether two crosses share all four port sizes and a category. SetNewStyleEntityParams writes
 * those sizes and a generated name into a new style's container, then copies the remaining
 * parameters.
 */
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using TalbeTra.Modules.DuctFittingsUpdating.DimensionParams;

namespace TalbeTra.Modules.DuctFittingsUpdating.DuctFittingStyle
{
    internal class CrossStyle : TeeStyle
    {
        /// <summary>
        /// Size of the second branch, a CircleDimension or RectDimension fixed at construction.
        /// </summary>
        private readonly IDimension Branch2Info;

        /// <summary>
        /// A second-branch shape found in CircleShapeStrValues gives a circle built from the
        /// diameter. Any other value, null included, gives a rectangle built from height and width.
        /// </summary>
        public CrossStyle(System.Guid categoryGuid, int id, CrossDimensionParams crossDimensionParams) : base(categoryGuid, id, crossDimensionParams)
        {
            if (CircleShapeStrValues.Contains(crossDimensionParams.Branch2ShapeParam.Item2))
            {
                Branch2Info = new CircleDimension(crossDimensionParams.Branch2DiameterParam.Item2);

            }
            else
            {
                Branch2Info = new RectDimension(crossDimensionParams.Branch2HeightParam.Item2,
                    crossDimensionParams.Branch2WidthParam.Item2);
            }
        }

        /// <summary>
        /// Builds directly from ready-made dimensions without reading any parameters; the tee
        /// constructor sets the angle to zero.
        /// </summary>
        public CrossStyle(System.Guid categoryGuid, int id, IDimension port1Info, IDimension port2Info, IDimension branchInfo, IDimension branch2Info) : base(categoryGuid, id, port1Info, port2Info, branchInfo)
        {
            Branch2Info = branch2Info;
        }

        /// <summary>
        /// Returns false for null or a non-cross argument. Otherwise all four ports must match by
        /// IDimension.EqualSizes and the category Guids must be equal, so a cross with the same
        /// sizes in another category does not match.
        /// </summary>
        public override bool EqualSizes(object obj)
        {
            var crossStyle = obj as CrossStyle;

            return (crossStyle != null && (Port1Info.EqualSizes(crossStyle.Port1Info) &&
                                             Port2Info.EqualSizes(crossStyle.Port2Info) &&
                                           BranchInfo.EqualSizes(crossStyle.BranchInfo) &&
                                           Branch2Info.EqualSizes(crossStyle.Branch2Info)) &&
                                           CategoryGuid == crossStyle.CategoryGuid);
        }

        public override void SetNewStyleEntityParams(Renga.IParameterContainer newStyleParameterContainer, IDimensionParams dimensionParams, Renga.IParameterContainer oldStyleEntityParams, 
            string categoryText)
        {
            // The Guids held in these parameters select which entries of the new container get
            // written.
            var crossDimensionParams = dimensionParams as CrossDimensionParams;
            newStyleParameterContainer.Get(crossDimensionParams.Port1ShapeParam.Item1).SetStringValue(Port1Info.GetShapeStr());
            newStyleParameterContainer.Get(crossDimensionParams.Port2ShapeParam.Item1).SetStringValue(Port2Info.GetShapeStr());
            newStyleParameterContainer.Get(crossDimensionParams.BranchShapeParam.Item1).SetStringValue(BranchInfo.GetShapeStr());
            newStyleParameterContainer.Get(crossDimensionParams.Branch2ShapeParam.Item1).SetStringValue(Branch2Info.GetShapeStr());
            // A circular port sets only its diameter parameter, and a rectangular port sets height
            // and width. The port's other size parameters keep whatever the new style already had.
            if (Port1Info is CircleDimension circlePort1Value)
            {
                newStyleParameterContainer.Get(crossDimensionParams.Port1DiameterParam.Item1).SetDoubleValue(circlePort1Value.Diameter);
            }
            else if (Port1Info is RectDimension rectPort1Info)
            {
                newStyleParameterContainer.Get(crossDimensionParams.Port1HeightParam.Item1).SetDoubleValue(rectPort1Info.Height);
                newStyleParameterContainer.Get(crossDimensionParams.Port1WidthParam.Item1).SetDoubleValue(rectPort1Info.Width);
            }

            if (Port2Info is CircleDimension circlePort2Value)
            {
                newStyleParameterContainer.Get(crossDimensionParams.Port2DiameterParam.Item1).SetDoubleValue(circlePort2Value.Diameter);
            }
            else if (Port2Info is RectDimension rectPort2Info)
            {
                newStyleParameterContainer.Get(crossDimensionParams.Port2HeightParam.Item1).SetDoubleValue(rectPort2Info.Height);
                newStyleParameterContainer.Get(crossDimensionParams.Port2WidthParam.Item1).SetDoubleValue(rectPort2Info.Width);
            }
            if (BranchInfo is CircleDimension circleBranchValue)
            {
                newStyleParameterContainer.Get(crossDimensionParams.BranchDiameterParam.Item1).SetDoubleValue(circleBranchValue.Diameter);
            }
            else if (BranchInfo is RectDimension rectBranchInfo)
            {
                newStyleParameterContainer.Get(crossDimensionParams.BranchHeightParam.Item1).SetDoubleValue(rectBranchInfo.Height);
                newStyleParameterContainer.Get(crossDimensionParams.BranchWidthParam.Item1).SetDoubleValue(rectBranchInfo.Width);
            }
            if (Branch2Info is CircleDimension circleBranch2Value)
            {
                newStyleParameterContainer.Get(crossDimensionParams.Branch2DiameterParam.Item1).SetDoubleValue(circleBranch2Value.Diameter);
            }
            else if (Branch2Info is RectDimension rectBranch2Info)
            {
                newStyleParameterContainer.Get(crossDimensionParams.Branch2HeightParam.Item1).SetDoubleValue(rectBranch2Info.Height);
                newStyleParameterContainer.Get(crossDimensionParams.Branch2WidthParam.Item1).SetDoubleValue(rectBranch2Info.Width);
            }
            // The name joins the fixed prefix, the category text and each dimension's string form
            // with hyphens, in the order port1, port2, branch, second branch.
            var entityName = $"АЕ. {categoryText} {Port1Info}-{Port2Info}-{BranchInfo}-{Branch2Info}";
            newStyleParameterContainer.Get(Renga.Parameters.EntityName).SetStringValue(entityName);
            // Copying runs last and skips built-in parameters and any Guid listed by
            // dimensionParams, so those keep the values set here.
            CopyParamsFromOldToNewStyle(newStyleParameterContainer, dimensionParams, oldStyleEntityParams);
        }
    }
}
