/*
 * Export parameters for a duct: nominal style sizes that stay null when the style lacks them, plus
 * length, material name and a system category label.
 */
namespace TalbeTra.Modules.Aerodynamics.RoutePathInteraction.RouteExporter.ExportParams
{
    class DuctExportParams : IRouteObjectExportParams
    {
        public double? StyleNominalDiameter;
        public double? StyleNominalHeight;
        public double? StyleNominalWidth;
        public double NominalLength;
        public string StyleMaterial;
        public string SystemListCategory;

        public DuctExportParams()
        {
        }
    }
}
