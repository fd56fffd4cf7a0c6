/*
 * Abstract base for duct fitting styles. It holds the category Guid and id, declares size
 * comparison and style writing, and chooses the concrete style for a set of parsed dimension
 * parameters. Create is the entry point and returns null when no type check matches.
 * CopyParamsFromOldToNewStyle is called at the end of each subclass's SetNewStyleEntityParams to
 * carry the old style's non-dimension values into the new container.
 */
using System.Collections.Generic;
using Renga;
using TalbeTra.Modules.DuctFittingsUpdating.DimensionParams;

namespace TalbeTra.Modules.DuctFittingsUpdating.DuctFittingStyle
{ 
    internal abstract class IDuctFittingStyle
    {
        /// <summary>
        /// These are public and writable, unlike the readonly size fields of subclasses. The
        /// EqualSizes overrides require the category Guid to match.
        /// </summary>
        public System.Guid CategoryGuid;
        public int Id;

        public abstract bool EqualSizes(object obj);
        public abstract void SetNewStyleEntityParams(IParameterContainer newStyleParameterContainer,
            IDimensionParams dimensionParams, IParameterContainer oldStyleEntityParams, string categoryText);

        protected IDuctFittingStyle(System.Guid categoryGuid, int id)
        {
            CategoryGuid = categoryGuid;
            Id = id;
        }

        /// <summary>
        /// Checks run in order and the first match wins. CrossDimensionParams is passed on as tee
        /// parameters, so it must be tested before TeeDimensionParams. Tee and reducer parameters
        /// reach ElbowStyle's constructor, so they must come before ElbowDimensionParams.
        /// </summary>
        public static IDuctFittingStyle Create(System.Guid categoryGuid, int id, IDimensionParams dimensionParams)
        {
            if (dimensionParams is OnePortObjectDimensionParams onePortFitting)
            {
                return new OnePortStyle(categoryGuid, id, onePortFitting);
            }

            if (dimensionParams is CouplingDimensionParams coupling)
            {
                return new CouplingStyle(categoryGuid, id, coupling);
            }

            if (dimensionParams is CrossDimensionParams crossDimensionParams)
            {
                return new CrossStyle(categoryGuid, id, crossDimensionParams);
            }

            if (dimensionParams is TeeDimensionParams teeDimensionParams)
            {
                return new TeeStyle(categoryGuid, id, teeDimensionParams);
            }

            if (dimensionParams is ReducerDimensionParams reducerDimensionParams)
            {
                return new ReducerStyle(categoryGuid, id, reducerDimensionParams);
            }

            if (dimensionParams is ElbowDimensionParams elbowDimensionParams)
            {
                return new ElbowStyle(categoryGuid, id, elbowDimensionParams);
            }

            return null;
        }

        /// <summary>
        /// Shape strings treated as round, in Russian and English. List.Contains matches them
        /// exactly, including case.
        /// </summary>
        protected static readonly List<string> CircleShapeStrValues = new List<string> {"Круг", "Circle"};

        protected static void CopyParamsFromOldToNewStyle(IParameterContainer newStyleParameterContainer,
            IDimensionParams dimensionParams, Renga.IParameterContainer oldStyleEntityParams)
        {
            var parameterNewStyleGuidsByName = Utils.GetParamGuidsByName(newStyleParameterContainer);
            foreach (var (parameterGuid, parameterName) in parameterNewStyleGuidsByName)
            {
                // Built-in parameters and those listed by dimensionParams are left alone, so
                // values the caller wrote for those Guids stay.
                if (Utils.IsBuiltInParam(parameterGuid) || dimensionParams.AllGuids().Contains(parameterGuid))
                {
                    continue;
                }

                var newParam = newStyleParameterContainer.Get(parameterGuid);
                var oldParam = oldStyleEntityParams.Get(parameterGuid);
                // Old parameters without a value, and angle-or-interval parameters, are skipped.
                if (oldParam.HasValue && oldParam.Definition.ParameterType != ParameterType.PT_AngleOrInterval)
                {
                    // The new parameter's value type chooses which getter is used on the old one;
                    // any other value type copies nothing.
                    switch (newParam.ValueType)
                    {
                        case ParameterValueType.PVT_Bool:
                            newParam.SetBoolValue(oldParam.GetBoolValue());
                            break;
                        case ParameterValueType.PVT_Int:
                            newParam.SetIntValue(oldParam.GetIntValue());
                            break;
                        case ParameterValueType.PVT_Double:
                            newParam.SetDoubleValue(oldParam.GetDoubleValue());
                            break;
                        case ParameterValueType.PVT_String:
                            var stringValue = oldParam.GetStringValue();
                            // A plain string is copied unchanged. A string from an enumerated
                            // definition is passed with the parameter name to
                            // Utils.GetKeyForSTDLParam, and that result is stored.
                            newParam.SetStringValue(oldParam.Definition.EnumerationItemTexts.Length == 0
                                ? stringValue
                                : Utils.GetKeyForSTDLParam(parameterName, stringValue));
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
