/*
 * Extends the tee's parameter set with a second branch, so a cross fitting is described by two
 * through ports and two branches, each with a shape string and diameter, height and width numbers.
 * ParseParams fills both the inherited fields and the new branch_2 fields in one pass over the
 * name list. AllGuids then adds the four branch_2 GUIDs to the set the base class builds.
 * ParseParams should run before AllGuids, since the GUIDs are only set while parsing.
 */
using Renga;
using System;
using System.Collections.Generic;

namespace TalbeTra.Modules.DuctFittingsUpdating.DimensionParams
{
    internal class CrossDimensionParams : TeeDimensionParams
    {
        /// <summary>
        /// Each field pairs the GUID of the parameter it was read from with the value read. Fields
        /// hold the tuple default until they are parsed.
        /// </summary>
        public (Guid, string) Branch2ShapeParam;
        public (Guid, double) Branch2DiameterParam;
        public (Guid, double) Branch2HeightParam;
        public (Guid, double) Branch2WidthParam;

        /// <summary>
        /// This override does not call the base, so all sixteen fields are assigned here, including
        /// the inherited port and branch_1 ones.
        /// </summary>
        public override void ParseParams(List<(Guid, string)> paramGuidsByName, IParameterContainer parameterContainer)
        {
            foreach ((Guid parameterGuid, string parameterName) in paramGuidsByName)
            {
                if (parameterName == "port_1.shape")
                {
                    Port1ShapeParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetStringValue());
                }
                else if (parameterName == "port_1.diameter")
                {
                    Port1DiameterParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "port_1.height")
                {
                    Port1HeightParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "port_1.width")
                {
                    Port1WidthParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }

                // The four if-chains are independent, so every name is tested against each group.
                // Because the prefixes differ, at most one field is assigned per pair; for example
                // "branch_2.width" falls through the first three chains and lands in
                // Branch2WidthParam.
                if (parameterName == "port_2.shape")
                {
                    Port2ShapeParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetStringValue());
                }
                else if (parameterName == "port_2.diameter")
                {
                    Port2DiameterParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "port_2.height")
                {
                    Port2HeightParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "port_2.width")
                {
                    Port2WidthParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }

                if (parameterName == "branch_1.shape")
                {
                    BranchShapeParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetStringValue());
                }
                else if (parameterName == "branch_1.diameter")
                {
                    BranchDiameterParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "branch_1.height")
                {
                    BranchHeightParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "branch_1.width")
                {
                    BranchWidthParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }

                if (parameterName == "branch_2.shape")
                {
                    Branch2ShapeParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetStringValue());
                }
                else if (parameterName == "branch_2.diameter")
                {
                    Branch2DiameterParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "branch_2.height")
                {
                    Branch2HeightParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "branch_2.width")
                {
                    Branch2WidthParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
            }
        }

        public override HashSet<Guid> AllGuids()
        {
            // Starts from the base set and adds to it. Duplicate GUIDs collapse, so the set can be
            // smaller than the field count.
            HashSet<Guid> result = base.AllGuids();

            result.Add(Branch2ShapeParam.Item1);
            result.Add(Branch2DiameterParam.Item1);
            result.Add(Branch2HeightParam.Item1);
            result.Add(Branch2WidthParam.Item1);

            return result;
        }
    }
}
