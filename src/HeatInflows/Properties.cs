using System;
using Renga;

namespace TalbeTra.Modules.HeatInflows
{
    /// <summary>
    /// Window properties of the heat gains. Values are kept under these Guids in projects, so they
    /// must not change.
    /// </summary>
    internal static class Properties
    {
        /// <summary>
        /// The text of "no orientation", the first enumeration item.
        /// </summary>
        internal static readonly string NoneOrientation = "(нет)";

        /// <summary>
        /// After NoneOrientation the items follow Direction: clockwise from north, 45 degrees apart.
        /// </summary>
        internal static readonly Utils.EnumProperty CardinalPointsOrientation = new Utils.EnumProperty
        {
            Guid = new Guid("2d044fdd-1d09-4f9a-851b-a5f0239be85f"),
            Description = new PropertyDescription { Name = "AE. Ориентация по сторонам света", Type = PropertyType.PropertyType_Enumeration },
            EnumerationItems = new[] { NoneOrientation, "С", "СВ", "В", "ЮВ", "Ю", "ЮЗ", "З", "СЗ" },
        };

        internal static readonly Utils.Property DoubleGlazing = new Utils.Property
        {
            Guid = new Guid("40bba768-572d-425f-92aa-737d6904ff72"),
            Description = new PropertyDescription { Name = "AE. Тип остекления", Type = PropertyType.PropertyType_String },
        };
    }
}
