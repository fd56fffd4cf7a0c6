/*
 * Lets the user pick a start object and an end object on a duct route from the current Renga
 * selection, and exposes their ids and the id of the route they share. PointsInteractionModule
 * creates three UI actions whose handlers call PointsInteractor through Utils.SafeCallAction, and
 * it keeps their event sources in a list owned by the caller. PointsInteractor holds the chosen
 * objects. It checks each new pick against the other point: the entity type must be allowed, it
 * must not be the same object, and both must lie on one route according to Algorithms. It then
 * stores the route id that was found. Both points are cleared when a project is opened or created,
 * and by the reset action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renga;
using TalbeTra.Modules.Algorithms;
using System.Windows.Forms;

namespace TalbeTra.Modules.PointsInteraction
{
    internal class PointsInteractionModule
    {
        readonly private Algorithms.Algorithms m_algorithms;
        readonly private PointsInteractor m_pointsInteractor;
        readonly private IApplication m_app;
        readonly private List<ActionEventSource> m_eventSources;

        /// <summary>
        /// Algorithms is built here and passed to PointsInteractor, and applicationEventSource lets
        /// the interactor subscribe to project open and create events.
        /// </summary>
        public PointsInteractionModule(ref IApplication app, ref List<ActionEventSource> eventSources, ref ApplicationEventSource applicationEventSource)
        {
            m_algorithms = new Algorithms.Algorithms(ref app);
            m_pointsInteractor = new PointsInteractor(ref app, m_algorithms, ref applicationEventSource);
            m_app = app;
            m_eventSources = eventSources;
        }

        public IAction CreateSetStartPointAction()
        {
            IAction action = m_app.UI.CreateAction();
            action.DisplayName = "Аэродинамика. Назначить начальную точку";
            action.Icon = Utils.CreateIcon(m_app.UI, "04_nachalnaya_tochka.png");

            ActionEventSource actionEventSource = new ActionEventSource(action);
            actionEventSource.Triggered += (s, e) => Utils.SafeCallAction(() => m_pointsInteractor.SetStartPointAction());

            m_eventSources.Add(actionEventSource);

            return action;
        }

        public IAction CreateSetEndPointAction()
        {
            IAction action = m_app.UI.CreateAction();
            action.DisplayName = "Аэродинамика. Назначить конечную точку";
            action.Icon = Utils.CreateIcon(m_app.UI, "05_konechnaya_tochka.png");

            ActionEventSource actionEventSource = new ActionEventSource(action);
            actionEventSource.Triggered += (s, e) => Utils.SafeCallAction(() => m_pointsInteractor.SetEndPointAction());

            m_eventSources.Add(actionEventSource);

            return action;
        }

        public IAction CreateResetPointsAction()
        {
            IAction action = m_app.UI.CreateAction();
            action.DisplayName = "Аэродинамика. Сбросить точки";
            action.Icon = Utils.CreateIcon(m_app.UI, "06_sbrosit_tochki.png");

            ActionEventSource actionEventSource = new ActionEventSource(action);
            actionEventSource.Triggered += (s, e) => Utils.SafeCallAction(() => m_pointsInteractor.ResetPointsAction());

            m_eventSources.Add(actionEventSource);

            return action;
        }

        /// <summary>
        /// Returns null until a start point has been assigned.
        /// </summary>
        public int? GetStartPointId()
        {
            return m_pointsInteractor.StartObjectId;
        }

        public int? GetEndPointId()
        {
            return m_pointsInteractor.EndObjectId;
        }

        /// <summary>
        /// Returns null unless both points are set, even if a route id was stored earlier.
        /// </summary>
        public int? GetCommonRouteId()
        {
            return m_pointsInteractor.CommonRouteId;
        }
    }

    internal class PointsInteractor
    {
        private readonly Algorithms.Algorithms m_algorithms;

        private readonly IApplication m_app;

        /// <summary>
        /// A null value means the point is not assigned. Each point is set only after
        /// ValidatePoints accepts it against the other point.
        /// </summary>
        private IModelObject m_startObject;

        private IModelObject m_endObject;

        /// <summary>
        /// Written by ValidatePoints when both points are present and share a route. The getter
        /// hides this value while either point is missing.
        /// </summary>
        private int? m_commonRouteId;
        public int? CommonRouteId
        { 
            get 
            {
                if (m_startObject == null || m_endObject == null)
                    return null;
                return m_commonRouteId;
            }
        }


        /// <summary>
        /// Only selected objects of these entity types can become start or end points.
        /// </summary>
        private static readonly HashSet<Guid> m_allowedPointTypes = new HashSet<Guid>
        {
            Renga.EntityTypes.MechanicalEquipment,
            Renga.EntityTypes.DuctAccessory,
            Renga.EntityTypes.DuctFitting,
            Renga.EntityTypes.Duct,
            Renga.EntityTypes.RoutePoint
        };
        /// <summary>
        /// Returns the same set instance that the pick methods check against.
        /// </summary>
        public static HashSet<Guid> AllowedPointTypes { get => m_allowedPointTypes; }

        public int? StartObjectId
        {
            get
            {
                if (m_startObject == null)
                    return null;
                return m_startObject.Id;
            }
        }

        public int? EndObjectId
        {
            get 
            {
                if (m_endObject == null)
                    return null;
                return m_endObject.Id;
            }
        }

        public PointsInteractor(ref IApplication app, Algorithms.Algorithms algorithms, ref ApplicationEventSource applicationEventSource)
        {
            m_app = app;
            m_algorithms = algorithms;

            // ResetPoints runs whenever a project is opened or created, so points chosen in one
            // project are not carried into the next.
            Utils.OnProjectOpenedOrCreated(ref applicationEventSource, ResetPoints);
        }

        /// <summary>
        /// Leaves m_commonRouteId as it is. CommonRouteId still reports null afterwards because its
        /// getter checks both points.
        /// </summary>
        private void ResetPoints()
        {
            m_startObject = null;
            m_endObject = null;
        }

        /// <summary>
        /// A null result is treated as not being on one route, and any other value as the shared
        /// route id.
        /// </summary>
        private int? PointsBelongsToSameRoute(IModelObject obj1, IModelObject obj2)
        {
            return m_algorithms.ObjectsBelongsToSameRoute(obj1, obj2);
        }

        /// <summary>
        /// Compares model ids rather than references, so two wrappers of the same object count as
        /// the same point.
        /// </summary>
        private bool IsSamePoints(IModelObject obj1, IModelObject obj2)
        {
            return obj1.Id == obj2.Id;
        }

        /// <summary>
        /// When the other point is missing, the new one passes with no checks, so the first point
        /// of either kind is accepted on its type alone. The same-object check runs before the
        /// route lookup, and m_commonRouteId is written only when both checks pass. For example, if
        /// the start is a duct and the user picks a fitting on another route, the lookup gives
        /// null. A warning is shown, false is returned, and both points stay as they were.
        /// </summary>
        private bool ValidatePoints(IModelObject obj1, IModelObject obj2)
        {
            if (obj1 == null || obj2 == null)
                return true;

            if (IsSamePoints(obj1, obj2))
            {
                Utils.ShowMessageBox("Объект не может быть начальной и конечной точкой одновременно.", MessageBoxIcon.Warning);
                return false;
            }

            int? commonRouteIdOrNull = PointsBelongsToSameRoute(obj1, obj2);
            if (commonRouteIdOrNull == null)
            {
                Utils.ShowMessageBox("Начальная и конечная точка должны принадлежать одной трассе.", MessageBoxIcon.Warning);
                return false;
            }
            m_commonRouteId = commonRouteIdOrNull;
            return true;
        }

        /// <summary>
        /// Requires exactly one selected object, and zero or several objects only produce a warning
        /// that shows the count. The selected id is looked up in the current model and its entity
        /// type is checked. It is then validated against the existing end point before it replaces
        /// m_startObject.
        /// </summary>
        public void SetStartPointAction()
        {

            ISelection selection = m_app.Selection;
            int[] selectedObject = selection.GetSelectedObjects();
            if (selectedObject.Length != 1)
            {
                Utils.ShowMessageBox($"Для назначения начальной точки выделите только один объект.\nОбъектов выделено: {selectedObject.Length}", MessageBoxIcon.Warning);
                return;
            }

            IModel model = Utils.getCurrentModel(m_app);
            IModelObjectCollection modelCollection = model.GetObjects();
            IModelObject testObject = modelCollection.GetById(selectedObject[0]);

            // A type outside the allowed set falls through to the warning below. A failed
            // validation returns with no further message, because ValidatePoints has already shown
            // one.
            if (m_allowedPointTypes.Contains(testObject.ObjectType))
            {
                if (ValidatePoints(testObject, m_endObject))
                {
                    m_startObject = testObject;
                    Utils.ShowMessageBox("Начальная точка назначена.", MessageBoxIcon.Information);
                }
                return;
            }

            Utils.ShowMessageBox("Выделенный объект не может быть назначен как начальная точка.", MessageBoxIcon.Warning);    
        }

        /// <summary>
        /// Works like SetStartPointAction with the roles swapped. The new object is passed as the
        /// second argument, so ValidatePoints compares it with the current start point.
        /// </summary>
        public void SetEndPointAction()
        {
            ISelection selection = m_app.Selection;
            int[] selectedObject = selection.GetSelectedObjects();
            if (selectedObject.Length != 1)
            {
                Utils.ShowMessageBox($"Для назначения конечной точки выделите только один объект.\nОбъектов выделено: {selectedObject.Length}", MessageBoxIcon.Warning);
                return;
            }

            IModel model = Utils.getCurrentModel(m_app);
            IModelObjectCollection modelCollection = model.GetObjects();
            IModelObject testObject = modelCollection.GetById(selectedObject[0]);

            if (m_allowedPointTypes.Contains(testObject.ObjectType))
            {
                if (ValidatePoints(m_startObject, testObject))
                {
                    m_endObject = testObject;
                    Utils.ShowMessageBox("Конечная точка назначена.", MessageBoxIcon.Information);
                }
                return;
            }
            Utils.ShowMessageBox("Выделенный объект не может быть назначен как конечная точка.", MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Clears both points like the project-event reset does, and also confirms the reset to the
        /// user with a message.
        /// </summary>
        public void ResetPointsAction()
        {
            ResetPoints();
            Utils.ShowMessageBox("Точки сброшены.", MessageBoxIcon.Information);
        }

    }
}
