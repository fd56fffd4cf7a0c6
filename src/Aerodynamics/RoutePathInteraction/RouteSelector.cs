/*
 * Selects in the model the point objects that lie on the route between two given objects. The
 * route ids come from GetObjectIdsBetween. They are filtered to the types in
 * PointsInteractor.AllowedPointTypes, and the result replaces the current selection.
 */
using System.Linq;
using Renga;

using TalbeTra.Modules.Algorithms;
using TalbeTra.Modules.PointsInteraction;

namespace TalbeTra.Modules.Aerodynamics.RoutePathInteraction
{
    internal class RouteSelector
    {
        private readonly Algorithms.Algorithms m_algorithms;

        private readonly IApplication m_app;

        public RouteSelector(ref IApplication app, Algorithms.Algorithms algorithms)
        {
            m_algorithms = algorithms;

            m_app = app;
        }

        public void SelectRouteAction(int? startObjectId, int? endObjectId)
        {
            // If either point is unset, a warning is shown and the existing selection is left
            // untouched.
            if (startObjectId is null || endObjectId is null)
            {
                Utils.ShowMessageBox("Одна из точек не назначена.",
                    System.Windows.Forms.MessageBoxIcon.Exclamation);
                return;
            }

            var currentModelObjects = Utils.getCurrentModel(m_app).GetObjects();

            var idsBetweenPoints = m_algorithms.GetObjectIdsBetween(startObjectId.Value, endObjectId.Value);

            // The route order is kept. For example, route ids 5, 8 and 9, where only 8 has an
            // allowed point type, select just object 8.
            var pointsOnly = idsBetweenPoints.Where(
                (id) =>
                {
                    return PointsInteractor.AllowedPointTypes.Contains(
                        currentModelObjects.GetById(id).ObjectType);
                }).ToArray();

            m_app.Selection.SetSelectedObjects(pointsOnly);
        }
    }
}
