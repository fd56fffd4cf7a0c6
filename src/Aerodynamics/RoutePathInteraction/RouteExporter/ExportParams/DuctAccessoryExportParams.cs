/*
 * Export parameter object for a duct accessory; it adds nothing to the common fields.
 */
namespace TalbeTra.Modules.Aerodynamics.RoutePathInteraction.RouteExporter.ExportParams
{
    class DuctAccessoryExportParams : IRouteObjectExportParams
    {
        public DuctAccessoryExportParams()
        {
        }
    }
}
