/*
 * Reads an elbow fitting's two port sizes and its bend angle from a parameter container, storing
 * each value with the GUID it came from. ParseParams fills the nine fields in one pass over a list
 * of GUID and name pairs. AllGuids then collects those GUIDs into a set, so it should be called
 * after parsing.
 */
using Renga;
using System;
using System.Collections.Generic;

namespace TalbeTra.Modules.DuctFittingsUpdating.DimensionParams
{
    internal class ElbowDimensionParams : IDimensionParams
    {
        /// <summary>
        /// Name of the angle parameter, matched in ParseParams. It is a mutable static, so changing
        /// it changes which name every instance matches from then on.
        /// </summary>
        public static string ElbowParamName = "dimensions.elbow_angle";

        /// <summary>
        /// Port names here use socket_shape and nominal_* rather than the plain shape and diameter
        /// names read by the cross parser.
        /// </summary>
        public (Guid, string) Port1ShapeParam;
        public (Guid, double) Port1DiameterParam;
        public (Guid, double) Port1HeightParam;
        public (Guid, double) Port1WidthParam;

        public (Guid, string) Port2ShapeParam;
        public (Guid, double) Port2DiameterParam;
        public (Guid, double) Port2HeightParam;
        public (Guid, double) Port2WidthParam;

        public (Guid, double) AngleParam;

        public override void ParseParams(List<(Guid, string)> paramGuidsByName, IParameterContainer parameterContainer)
        {
            foreach ((Guid parameterGuid, string parameterName) in paramGuidsByName)
            {
                if (parameterName == "port_1.socket_shape")
                {
                    Port1ShapeParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetStringValue());
                }
                else if (parameterName == "port_1.nominal_diameter")
                {
                    Port1DiameterParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "port_1.nominal_height")
                {
                    Port1HeightParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "port_1.nominal_width")
                {
                    Port1WidthParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }

                // Starts a second chain, so a name is tested here even after it matched in the
                // first. The angle check sits in this chain too and runs only when no port_2 name
                // matched.
                if (parameterName == "port_2.socket_shape")
                {
                    Port2ShapeParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetStringValue());
                }
                else if (parameterName == "port_2.nominal_diameter")
                {
                    Port2DiameterParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "port_2.nominal_height")
                {
                    Port2HeightParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == "port_2.nominal_width")
                {
                    Port2WidthParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
                else if (parameterName == ElbowParamName)
                {
                    AngleParam = (parameterGuid, parameterContainer.Get(parameterGuid).GetDoubleValue());
                }
            }
        }

        public override HashSet<Guid> AllGuids()
        {
            // Nine GUIDs go in, but equal ones merge, so the set may hold fewer than nine.
            return new HashSet<Guid> 
            { 
                Port1ShapeParam.Item1, 
                Port1DiameterParam.Item1,
                Port1HeightParam.Item1,
                Port1WidthParam.Item1,
                Port2ShapeParam.Item1,
                Port2DiameterParam.Item1,
                Port2HeightParam.Item1,
                Port2WidthParam.Item1,
                AngleParam.Item1,
            };
        }
    }
}
