/*
 * Finds or creates a duct fitting style whose sizes equal a requested style, following the same
 * steps as DuctAccessoryStyleManager but over DuctFittingStyles, DuctFittingCategories and
 * Utils.DuctFittingCategory. Each project fitting style of the requested category is wrapped with
 * its parsed dimension parameters, and the first with equal sizes is returned. Otherwise a new
 * style entity is created in the requested style's category and filled from the requested style,
 * the old style's parameters and the category name. Creating and filling use two separate non-undo
 * operations, in that order.
 */
using Renga;
using System;
using System.Collections.Generic;
using TalbeTra.Modules.DuctFittingsUpdating.DimensionParams;

namespace TalbeTra.Modules.DuctFittingsUpdating
{
    internal class DuctFittingStyleManager
    {
        private Renga.IApplication m_app;

        public DuctFittingStyleManager(ref Renga.IApplication app)
        {
            m_app = app;
        }

        /// <summary>
        /// Scans every fitting style by index and keeps those whose category string Utils maps to
        /// the requested fitting category, in project order.
        /// </summary>
        private List<Renga.IEntity> GetStyleEntities(Utils.DuctFittingCategory ductFittingCategory)
        {
            var filteredEntities = new List<Renga.IEntity>();
            var ductFittingStyles = m_app.Project.DuctFittingStyles;
            for (int i = 0; i < ductFittingStyles.Count; i++)
            {
                Renga.IEntity currentEntity = ductFittingStyles.GetByIndex(i);
                var currentParams = currentEntity as Renga.IParameterContainer;
                var currentCategory = currentParams.Get(Renga.Parameters.Category).GetStringValue();
                if (Utils.GetDuctFittingCategory(currentCategory) == ductFittingCategory)
                {
                    filteredEntities.Add(currentEntity);
                }
            }
            return filteredEntities;
        }

        private DimensionParams.IDimensionParams GetDimensionParams(Renga.IParameterContainer parameters, Utils.DuctFittingCategory ductFittingCategory)
        {
            return DimensionParams.IDimensionParams.Parse(parameters, ductFittingCategory);
        }

        /// <summary>
        /// The CategoryId string must be a valid GUID, or the Guid constructor throws.
        /// </summary>
        private DuctFittingStyle.IDuctFittingStyle CreateDuctFittingStyle(Renga.IEntity entity, Utils.DuctFittingCategory ductFittingCategory)
        {
            var currentParams = entity as Renga.IParameterContainer;
            var currentParamDimensionParams = GetDimensionParams(currentParams, ductFittingCategory);
            var currentCategoryGuid = new Guid(currentParams.Get(Renga.Parameters.CategoryId).GetStringValue());
            var currentId = entity.Id;
            return DuctFittingStyle.IDuctFittingStyle.Create(currentCategoryGuid, currentId, currentParamDimensionParams);
        }

        private List<DuctFittingStyle.IDuctFittingStyle> GetStyles(Utils.DuctFittingCategory ductFittingCategory)
        {
            var createdStyles = new List<DuctFittingStyle.IDuctFittingStyle>();
            foreach (Renga.IEntity style in GetStyleEntities(ductFittingCategory))
            {
                createdStyles.Add(CreateDuctFittingStyle(style, ductFittingCategory));
            }
            return createdStyles;
        }

        /// <summary>
        /// A linear search returns the first style with equal sizes; the old style id matters only
        /// for the creation path.
        /// </summary>
        public Renga.IEntity GetOrCreateStyleEntity(DuctFittingStyle.IDuctFittingStyle neededStyle, int oldStyleId, Utils.DuctFittingCategory ductFittingCategory)
        {
            var ductFittingStyles = m_app.Project.DuctFittingStyles;
            foreach (var style in GetStyles(ductFittingCategory))
            {
                if (style.EqualSizes(neededStyle))
                {
                    return ductFittingStyles.GetById(style.Id);
                }
            }
            return CreateNewDuctFittingStyle(neededStyle, oldStyleId, ductFittingCategory);
        }

        private Renga.IEntity CreateNewDuctFittingStyle(DuctFittingStyle.IDuctFittingStyle neededStyle, int oldStyleId, Utils.DuctFittingCategory ductFittingCategory)
        {
            var ductFittingStyles = m_app.Project.DuctFittingStyles;
            // The category is resolved from the requested style's GUID and supplies both the new
            // entity's CategoryId and the name passed on below.
            var ductCategoryEntity = m_app.Project.DuctFittingCategories.GetByUniqueId(neededStyle.CategoryGuid);


            var project = m_app.Project;
            var args = ductFittingStyles.CreateNewEntityArgs();
            args.CategoryId = ductCategoryEntity.Id;
            args.TypeId = Renga.EntityTypes.DuctFittingStyle;
            // The entity is created and applied before its parameters are read, so the second
            // operation works on an existing project entity.
            Renga.IOperation operation = project.CreateOperation();
            operation.Start();
            var createdEntity = ductFittingStyles.Create(args);
            operation.Apply();

            Renga.IOperation operation1 = project.CreateOperation();
            operation1.Start();
            var parameters = createdEntity as Renga.IParameterContainer;
            // Dimension parameters are parsed from the new entity by category and combined with
            // the old style's parameters when neededStyle writes its values.
            var dimensionParams = GetDimensionParams(parameters, ductFittingCategory);
            var oldParams = ductFittingStyles.GetById(oldStyleId) as Renga.IParameterContainer;
            neededStyle.SetNewStyleEntityParams(parameters, dimensionParams, oldParams, ductCategoryEntity.Name);
            operation1.Apply();
            return createdEntity;
        }
    }
}
