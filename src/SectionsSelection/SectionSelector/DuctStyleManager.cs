using System;
using System.Collections.Generic;
using System.Linq;
using Renga;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;

namespace TalbeTra.Modules.SectionsSelection.SectionSelector
{
    /// <summary>
    /// Duct counterpart of DuctFittingStyleManager: finds the project's duct style with a given
    /// section, or makes a round one.
    /// </summary>
    internal class DuctStyleManager
    {
        private readonly IApplication m_app;

        public DuctStyleManager(ref IApplication app)
        {
            m_app = app;
        }

        /// <summary>
        /// Reuses the first project style of the prototype's section. A missing round style is made
        /// from the old one; a missing rectangular style has to be made by hand, so null is returned.
        /// </summary>
        public IEntity GetOrCreateStyleEntity(DuctStyle prototype, int oldStyleId)
        {
            var ductStyles = m_app.Project.DuctStyles;
            for (int i = 0; i < ductStyles.Count; i++)
            {
                var entity = ductStyles.GetByIndex(i);
                if (new DuctStyle(IDimension.Create(entity as IParameterContainer), entity.Id).EqualSizes(prototype))
                    return entity;
            }

            if (prototype.Dimension is CircleDimension circleDimension)
                return CreateNewDuctStyle(circleDimension, oldStyleId);
            return null;
        }

        /// <summary>
        /// The style is made in one operation and filled in a second, as fitting styles are: its
        /// diameter, its name and the old style's other parameters.
        /// </summary>
        private IEntity CreateNewDuctStyle(CircleDimension dimension, int oldStyleId)
        {
            var project = m_app.Project;
            var ductStyles = project.DuctStyles;
            var args = ductStyles.CreateNewEntityArgs();
            args.TypeId = EntityTypes.DuctStyle;
            var operation = project.CreateOperation();
            operation.Start();
            var createdEntity = ductStyles.Create(args);
            operation.Apply();

            var operation1 = project.CreateOperation();
            operation1.Start();
            var parameters = createdEntity as IParameterContainer;
            var oldParams = ductStyles.GetById(oldStyleId) as IParameterContainer;
            var sizeAndNameIds = new HashSet<Guid> { Parameters.NominalDuctDiameter, Parameters.DuctHeight, Parameters.DuctWidth, Parameters.EntityName };
            foreach (var (parameterGuid, _) in Utils.GetParamGuidsByName(parameters).Where(p => !sizeAndNameIds.Contains(p.Item1)))
            {
                var oldParam = oldParams.Get(parameterGuid);
                if (oldParam == null || !oldParam.HasValue)
                    continue;
                var newParam = parameters.Get(parameterGuid);
                switch (newParam.ValueType)
                {
                    case ParameterValueType.PVT_Bool: newParam.SetBoolValue(oldParam.GetBoolValue()); break;
                    case ParameterValueType.PVT_Int: newParam.SetIntValue(oldParam.GetIntValue()); break;
                    case ParameterValueType.PVT_Double: newParam.SetDoubleValue(oldParam.GetDoubleValue()); break;
                    case ParameterValueType.PVT_String: newParam.SetStringValue(oldParam.GetStringValue()); break;
                }
            }
            parameters.Get(Parameters.NominalDuctDiameter).SetDoubleValue(dimension.Diameter);
            parameters.Get(Parameters.EntityName).SetStringValue($"АЕ. Воздуховод {dimension}");
            operation1.Apply();
            return createdEntity;
        }
    }
}
