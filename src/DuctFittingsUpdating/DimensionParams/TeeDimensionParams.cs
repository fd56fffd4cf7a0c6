/*
 * Reads a tee's size parameters. The base class's parsing runs first on the same name list. A
 * second pass then takes the branch socket's shape and its nominal diameter, height and width by
 * their parameter names. AllGuids adds the branch ids to the base set, so copying parameters from
 * an old style skips these as well.
 */
using Renga;
using System;
using System.Collections.Generic;

namespace TalbeTra.Modules.DuctFittingsUpdating.DimensionParams
{
    /// <summary>
    /// A tee: the elbow's two ports and a branch.
    /// </summary>
    internal class TeeDimensionParams : ElbowDimensionParams
    {
        public (Guid, string) BranchShapeParam;
        public (Guid, double) BranchDiameterParam;
        public (Guid, double) BranchHeightParam;
        public (Guid, double) BranchWidthParam;

        public override void ParseParams(List<(Guid, string)> paramGuidsByName, IParameterContainer parameterContainer)
        {
            // The base call handles the two ports before the branch pass runs.
            base.ParseParams(paramGuidsByName, parameterContainer);
            // Each parameter is matched by its name. Names that match none of the branch cases are
            // skipped here.
            foreach (var (parameterGuid, parameterName) in paramGuidsByName)
            {
                switch (parameterName)
                {
                    case "branch.socket_shape":
                        // The shape is read as text, while the three sizes below are read as
                        // doubles.
                        BranchShapeParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetStringValue());
                        break;
                    case "branch.nominal_diameter":
                        BranchDiameterParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                        break;
                    case "branch.nominal_height":
                        BranchHeightParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                        break;
                    case "branch.nominal_width":
                        BranchWidthParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                        break;
                }
            }
        }

        public override HashSet<Guid> AllGuids()
        {
            HashSet<Guid> result = base.AllGuids();
            // UnionWith merges the branch ids into the base set, and an id already present adds
            // nothing.
            result.UnionWith(new[] { BranchShapeParam.Item1, BranchDiameterParam.Item1, BranchHeightParam.Item1, BranchWidthParam.Item1 });
            return result;
        }
    }
}
