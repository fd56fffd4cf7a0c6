using Renga;
using System;

namespace TalbeTra.Modules.ConsumptionsSumming
{
    /// <summary>
    /// Pairs a property id with its description.
    /// </summary>
    public struct Property
    {
        public Guid Guid;
        public PropertyDescription Description;
    }
}
