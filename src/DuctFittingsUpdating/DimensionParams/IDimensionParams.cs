using Renga;
using System;
using System.Collections.Generic;

namespace TalbeTra.Modules.DuctFittingsUpdating.DimensionParams
{
    /// <summary>
    /// The size parameters of one fitting or accessory style: each a parameter id with its value.
    /// </summary>
    internal abstract class IDimensionParams
    {
        public abstract void ParseParams(List<(Guid ParamGuid, string ParamName)> paramGuidsByName, IParameterContainer parameterContainer);

        /// <summary>
        /// The ids of every size parameter, so that copying from an old style leaves them alone.
        /// </summary>
        public abstract HashSet<Guid> AllGuids();

        public static IDimensionParams Parse(IParameterContainer parameterContainer, Utils.DuctFittingCategory ductFittingCategory)
        {
            IDimensionParams dimensionParams;
            switch (ductFittingCategory)
            {
                case Utils.DuctFittingCategory.AntiVibrationConnector: dimensionParams = new AntiVibrationConnectorDimensionParams(); break;
                case Utils.DuctFittingCategory.Cap: dimensionParams = new CapDimensionParams(); break;
                case Utils.DuctFittingCategory.Coupling: dimensionParams = new CouplingDimensionParams(); break;
                case Utils.DuctFittingCategory.Cross: dimensionParams = new CrossDimensionParams(); break;
                case Utils.DuctFittingCategory.Elbow: dimensionParams = new ElbowDimensionParams(); break;
                case Utils.DuctFittingCategory.Reducer: dimensionParams = new ReducerDimensionParams(); break;
                case Utils.DuctFittingCategory.Tee: dimensionParams = new TeeDimensionParams(); break;
                default: throw new Exception("Неизвестная категория Детали Воздуховода: " + ductFittingCategory);
            }
            dimensionParams.ParseParams(Utils.GetParamGuidsByName(parameterContainer), parameterContainer);
            return dimensionParams;
        }

        /// <summary>
        /// Only the dampers are switched to other styles, so only they have size parameters here.
        /// </summary>
        public static IDimensionParams Parse(IParameterContainer parameterContainer, Utils.DuctAccessoryCategory ductAccessoryCategory)
        {
            IDimensionParams dimensionParams;
            switch (ductAccessoryCategory)
            {
                case Utils.DuctAccessoryCategory.ControlDamper: dimensionParams = new ControlDamperDimensionParams(); break;
                case Utils.DuctAccessoryCategory.NonReturnDamper: dimensionParams = new NonReturnDamperDimensionParams(); break;
                default: throw new Exception("Неизвестная категория Аксессуара Воздуховода: " + ductAccessoryCategory);
            }
            dimensionParams.ParseParams(Utils.GetParamGuidsByName(parameterContainer), parameterContainer);
            return dimensionParams;
        }
    }
}
