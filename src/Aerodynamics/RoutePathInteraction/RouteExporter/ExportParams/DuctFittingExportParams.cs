/*
 * Export parameters for a duct fitting. Port 1 and port 2 sizes come from the fitting's ports, and
 * branch and dimensions values come from its style. A further field holds the port number closest
 * to the route start. Every size is nullable and stays null when its source has no value or does
 * not apply to the fitting.
 */
namespace TalbeTra.Modules.Aerodynamics.RoutePathInteraction.RouteExporter.ExportParams
{
    class DuctFittingExportParams : IRouteObjectExportParams
    {
        // params from Ports
        public double? Port1NominalDiameter;
        public double? Port1NominalWidth;
        public double? Port1NominalHeight;
        public double? Port2NominalDiameter;
        public double? Port2NominalWidth;
        public double? Port2NominalHeight;

        // params from Branch
        public double? BranchNominalDiameter;
        public double? BranchNominalWidth;
        public double? BranchNominalHeight;


        // params from Dimensions
        public double? DimensionsDeflectionAngle;
        public string  DimensionsDeflectionType;
        public double? DimensionsBendRadius;
        public string  DimensionsNeckType;
        public string  DimensionsBackType;
        public double? DimensionsNeckRadius;

        public int? ClosestToStartPointPortNumber;

        public int? DimensionsDeflectionSegmentCount;

        public DuctFittingExportParams()
        {
        }
    }
}
