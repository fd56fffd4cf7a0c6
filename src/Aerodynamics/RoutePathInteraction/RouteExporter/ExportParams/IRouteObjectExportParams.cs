/*
 * Common base for all export parameter objects: the object's unique id, object type id, style name
 * and an optional consumption.
 */
using System;

namespace TalbeTra.Modules.Aerodynamics.RoutePathInteraction.RouteExporter.ExportParams
{
    abstract class IRouteObjectExportParams
    {
        public Guid Guid;
        public Guid ObjectType;
        public string Style;
        public double? Consumption;

        protected IRouteObjectExportParams()
        {
        }
    }
}
