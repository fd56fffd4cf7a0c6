/*
 * Builds an exception whose message asks for duct styles with the given sizes to be created by
 * hand.
 */
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using System.Collections.Generic;
using System;

namespace  TalbeTra.Modules.SectionsSelection.SectionSelector
{
    internal class StylesNotFoundException : Exception
    {
        /// <summary>
        /// Starts from a fixed request text and appends each dimension's string form on a new line,
        /// in the set's enumeration order.
        /// </summary>
        private static string CreateMessage(HashSet<IDimension> dimensions)
        {
            string message = "Из-за технических ограничений создайте вручную стили воздуховода с размерами:";
            foreach (var dim in dimensions)
            {
                message += $"\n{dim}";
            }

            return message;
        }

        public StylesNotFoundException(HashSet<IDimension> dimensions) : base(CreateMessage(dimensions))
        {
        }
    }
}
