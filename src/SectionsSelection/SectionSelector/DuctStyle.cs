using TalbeTra.Modules.DuctFittingsUpdating.Dimension;

namespace TalbeTra.Modules.SectionsSelection.SectionSelector
{
    /// <summary>
    /// A duct style by its section: a prototype to find or make a project style by.
    /// </summary>
    internal class DuctStyle
    {
        public readonly IDimension Dimension;
        public readonly int Id;

        public DuctStyle(IDimension dimension, int id)
        {
            Dimension = dimension;
            Id = id;
        }

        public bool EqualSizes(DuctStyle other) => Dimension.EqualSizes(other.Dimension);
    }
}
