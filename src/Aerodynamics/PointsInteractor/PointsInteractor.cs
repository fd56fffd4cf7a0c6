/*
 * Tracks a start and an end object picked from the current Renga model selection through three
 * event handlers, for code that needs a pair of points on one route. Each set handler requires
 * exactly one selected object of an allowed type. It then checks that object against the other
 * point with ValidatePoints, which asks Algorithms for a shared route id and stores it.
 * CommonRouteId, StartObjectId and EndObjectId expose this state, and the route id is reported
 * only while both points are set.
 */
using Renga;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace TalbeTra.Modules.Aerodynamics.PointsInteractor
{
    class PointsInteractor
    {
        /// <summary>
        /// Only mechanical equipment, duct accessories, duct fittings and ducts may serve as
        /// points; the same set is exposed through AllowedPointTypes.
        /// </summary>
        static readonly HashSet<Guid> m_allowedPointTypes = new HashSet<Guid>()
        { ObjectTypes.MechanicalEquipment, ObjectTypes.DuctAccessory, ObjectTypes.DuctFitting, ObjectTypes.Duct};
        readonly Algorithms.Algorithms m_algorithms;
        readonly IApplication m_app;
        IModelObject m_startObject;
        IModelObject m_endObject;
        /// <summary>
        /// Set only by a ValidatePoints call that succeeds with both objects present;
        /// ResetPointsAction leaves it untouched.
        /// </summary>
        int? m_commonRouteId;
        public int? CommonRouteId
        {
            get
            {
                // Requiring both objects keeps an id from an earlier pair from being reported
                // after a reset or before the new pair is complete.
                if (m_startObject == null || m_endObject == null)
                {
                    return null;
                }
                return m_commonRouteId;
            }
        }

        public int? StartObjectId
        {
            get
            {
                if (m_startObject == null) { return null; }
                return m_startObject.Id;
            }
        }

        public int? EndObjectId
        {
            get
            {
                if (m_endObject == null) { return null; }
                return m_endObject.Id;
            }
        }

        public static HashSet<Guid> AllowedPointTypes
        {
            get { return m_allowedPointTypes; }
        }

        public PointsInteractor(ref IApplication app, Algorithms.Algorithms algorithms)
        {
            this.m_app = app;
            this.m_algorithms = algorithms;
        }

        int? PointsBelongsToSameRoute(IModelObject obj1, IModelObject obj2)
        {            
            return m_algorithms.ObjectsBelongsToSameRoute(obj1, obj2);
        }
        bool IsSamePoints(IModelObject obj1, IModelObject obj2)
        {
            return obj1.Id == obj2.Id;
        }
        /// <summary>
        /// Returns false, after showing a warning, when the pair is invalid. If either side is null
        /// there is nothing to compare, so a first point can always be set on its own and no route
        /// id is stored.
        /// </summary>
        bool ValidatePoints(IModelObject obj1, IModelObject obj2)
        {
            if(obj1 == null || obj2 == null)
            {
                return true;
            }
            if (IsSamePoints(obj1, obj2))
            {               
                Utils.ShowMessageBox("Объект не может быть начальной и конечной точкой одновременно.",
                MessageBoxIcon.Warning);
                return false;
            }
            // A null result means the two objects share no route; any other value becomes the
            // common route id.
            var pointsBelongsToSameRoute = PointsBelongsToSameRoute(obj1, obj2);
            if (pointsBelongsToSameRoute == null)
            {
                Utils.ShowMessageBox("Начальная и конечная точка должны принадлежать одной трассе.",
                MessageBoxIcon.Warning);
                return false;
            }
            m_commonRouteId = pointsBelongsToSameRoute;
            return true;
        }
        public void SetStartPointAction(object s, EventArgs e)
        {
            int[] selection = m_app.Selection.GetSelectedObjects();
            if (selection.Length != 1)
            {
                Utils.ShowMessageBox(String.Format("Для назначения начальной точки выделите только один объект.\nОбъектов выделено: {0}",
                        selection.Length),
                    MessageBoxIcon.Warning);
                return;
            }
            // The single selected id is resolved against the current model's objects before its
            // type is checked.
            var obj = Utils.getCurrentModel(m_app).GetObjects().GetById(selection[0]);
            if (m_allowedPointTypes.Contains(obj.ObjectType))
            {
                // The candidate goes first and the current end object second, so the start point
                // is replaced only if the pair validates; an unset end point lets it through.
                if (ValidatePoints(obj, m_endObject))
                {
                    m_startObject = obj;
                    Utils.ShowMessageBox("Начальная точка назначена.",
                    MessageBoxIcon.Information);
                }
            }
            else
            {
                Utils.ShowMessageBox("Выделенный объект не может быть назначен как начальная точка.",
                    MessageBoxIcon.Warning);
            }
        }

        public void SetEndPointAction(object s, EventArgs e)
        {
            int[] selection = m_app.Selection.GetSelectedObjects();
            if (selection.Length != 1)
            {
                Utils.ShowMessageBox(String.Format("Для назначения конечной точки выделите только один объект.\nОбъектов выделено: {0}",
                        selection.Length),
                    MessageBoxIcon.Warning);
                return;
            }
            var obj = Utils.getCurrentModel(m_app).GetObjects().GetById(selection[0]);
            if (m_allowedPointTypes.Contains(obj.ObjectType))
            {
                // The current start object goes first and the candidate second, so the end point
                // is replaced only if the pair validates.
                if (ValidatePoints(m_startObject, obj))
                {
                    m_endObject = obj;
                    Utils.ShowMessageBox("Конечная точка назначена.",
                    MessageBoxIcon.Information);
                }
            }
            else
            {
                Utils.ShowMessageBox("Выделенный объект не может быть назначен как конечная точка.",
                    MessageBoxIcon.Warning);
            }
        }

        public void ResetPointsAction(object s, EventArgs e)
        {
            // The route id field is not cleared here; CommonRouteId still returns null because
            // both points are now null.
            m_startObject = null;
            m_endObject = null;
            Utils.ShowMessageBox("Точки сброшены.",
                    MessageBoxIcon.Information);
        }
    }
}
