/*
 * Defines an exception whose message asks the user to create a duct style with the given
 * dimensions by hand.
 */
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using System;

namespace TalbeTra.Modules.SectionsSelection.SectionSelector
{
    internal class RectStyleNotFoundException : Exception
    {
        /// <summary>
        /// The dimensions appear in the message as rendered by string.Format, which relies on
        /// RectDimension's own string conversion.
        /// </summary>
        public RectStyleNotFoundException(RectDimension rectDimension)
            : base(string.Format("Из-за технических ограничений создайте вручную стиль воздуховода с размерами {0}", 
                rectDimension))
        {
            
        }
    }
}
