/*
 * Export parameters for mechanical equipment, adding the object's category string to the common
 * fields.
 */
namespace TalbeTra.Modules.Aerodynamics.RoutePathInteraction.RouteExporter.ExportParams
{
    class MechanicalEquipmentExportParams : IRouteObjectExportParams
    {
        public string Category;

        public MechanicalEquipmentExportParams()
        {
        }
    }
}
