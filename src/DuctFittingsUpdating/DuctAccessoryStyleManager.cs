/*
 * Finds or creates a duct accessory style whose sizes equal a requested style. It reads every
 * project accessory style of the given category, wraps each with its parsed dimension parameters
 * as an IDuctFittingStyle, and returns the first whose sizes match. If none matches, it creates a
 * new style entity in the requested style's category and writes its parameters, using the old
 * style's parameters and the category name. Creating the entity and writing its parameters happen
 * in two separate non-undo operations.
 */
using System;
using System.Collections.Generic;
using TalbeTra.Modules.DuctFittingsUpdating.DimensionParams;
using TalbeTra.Modules.DuctFittingsUpdating.DuctFittingStyle;

namespace TalbeTra.Modules.DuctFittingsUpdating
{
    internal class DuctAccessoryStyleManager
    {
        private Renga.IApplication m_app;

        public DuctAccessoryStyleManager(ref Renga.IApplication app)
        {
            m_app = app;
        }

        /// <summary>
        /// Scans all accessory styles by index and keeps those whose category string Utils maps to
        /// the requested category, preserving project order.
        /// </summary>
        private List<Renga.IEntity> GetStyleEntities(Utils.DuctAccessoryCategory ductAccessoryCategory)
        {
            var filteredEntities = new List<Renga.IEntity>();
            var ductAccessoryStyles = m_app.Project.DuctAccessoryStyles;
            for (int i = 0; i < ductAccessoryStyles.Count; i++)
            {
                Renga.IEntity currentEntity = ductAccessoryStyles.GetByIndex(i);
                var currentParams = currentEntity as Renga.IParameterContainer;
                var currentCategory = currentParams.Get(Renga.Parameters.Category).GetStringValue();
                if (Utils.GetDuctAccessoryCategory(currentCategory) == ductAccessoryCategory)
                {
                    filteredEntities.Add(currentEntity);
                }
            }
            return filteredEntities;
        }

        private DimensionParams.IDimensionParams GetDimensionParams(Renga.IParameterContainer parameters, Utils.DuctAccessoryCategory ductAccessoryCategory)
        {
            return DimensionParams.IDimensionParams.Parse(parameters, ductAccessoryCategory);
        }

        /// <summary>
        /// The category GUID is parsed from the entity's CategoryId string, and the Guid
        /// constructor throws if it is malformed.
        /// </summary>
        private DuctFittingStyle.IDuctFittingStyle CreateDuctAccessoryStyle(Renga.IEntity entity, Utils.DuctAccessoryCategory ductAccessoryCategory)
        {
            var currentParams = entity as Renga.IParameterContainer;

            var currentParamDimensionParams = GetDimensionParams(currentParams, ductAccessoryCategory);
            var currentCategoryGuid = new Guid(currentParams.Get(Renga.Parameters.CategoryId).GetStringValue());
            var currentId = entity.Id;
            return IDuctFittingStyle.Create(currentCategoryGuid, currentId, currentParamDimensionParams);
        }

        private List<IDuctFittingStyle> GetStyles(Utils.DuctAccessoryCategory ductAccessoryCategory)
        {
            var createdStyles = new List<IDuctFittingStyle>();
            foreach (Renga.IEntity style in GetStyleEntities(ductAccessoryCategory))
            {
                createdStyles.Add(CreateDuctAccessoryStyle(style, ductAccessoryCategory));
            }
            return createdStyles;
        }

        /// <summary>
        /// The first equal-size style in project order wins. oldStyleId is used only when nothing
        /// matches and a new style is created.
        /// </summary>
        public Renga.IEntity GetOrCreateStyleEntity(IDuctFittingStyle neededStyle, int oldStyleId, Utils.DuctAccessoryCategory ductAccessoryCategory)
        {
            var ductAccessoryStyles = m_app.Project.DuctAccessoryStyles;
            foreach (var style in GetStyles(ductAccessoryCategory))
            {
                if (style.EqualSizes(neededStyle)) {
                    return ductAccessoryStyles.GetById(style.Id);
                }
            }
            return CreateNewDuctAccessoryStyle(neededStyle, oldStyleId, ductAccessoryCategory);
        }

        private Renga.IEntity CreateNewDuctAccessoryStyle(IDuctFittingStyle neededStyle, int oldStyleId, Utils.DuctAccessoryCategory ductAccessoryCategory)
        {
            var ductAccessoryStyles = m_app.Project.DuctAccessoryStyles;
            // The category entity is looked up by the requested style's category GUID, not by the
            // category enum.
            var ductCategoryEntity = m_app.Project.DuctAccessoryCategories.GetByUniqueId(neededStyle.CategoryGuid);

            var project = m_app.Project;
            var args = ductAccessoryStyles.CreateNewEntityArgs();
            args.CategoryId = ductCategoryEntity.Id;
            args.TypeId = Renga.EntityTypes.DuctAccessoryStyle;
            // Creation is applied first, so the new entity exists before a second operation reads
            // and writes its parameters. These use CreateOperation, unlike the undoable style-id
            // change in DuctAccessoriesUpdater.
            Renga.IOperation operation = project.CreateOperation();
            operation.Start();
            var createdEntity = ductAccessoryStyles.Create(args);
            operation.Apply();

            Renga.IOperation operation1 = project.CreateOperation();
            operation1.Start();
            var parameters = createdEntity as Renga.IParameterContainer;
            // Dimension parameters are parsed from the new entity for the same category, and the
            // old style's container is looked up by oldStyleId, so neededStyle can write sizes
            // into that entity.
            var dimensionParams = GetDimensionParams(parameters, ductAccessoryCategory);
            var oldParams = ductAccessoryStyles.GetById(oldStyleId) as Renga.IParameterContainer;
            neededStyle.SetNewStyleEntityParams(parameters, dimensionParams, oldParams, ductCategoryEntity.Name);
            operation1.Apply();
            return createdEntity;
        }
    }
}
