// Stand-in for the Renga API: the running host as the plug-in sees it (application, panel, actions,
// selection, views, events). The host program (stubs/RengaHost) and the tests drive it through Host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renga.StandIn
{
    /// <summary>The one running host: what the host program opens, shows and clicks.</summary>
    public static class Host
    {
        public static Project Project { get; private set; }
        public static readonly Selection Selection = new Selection();
        public static readonly UI UI = new UI();
        public static readonly View3D View3D = new View3D();
        public static readonly PlanView PlanView = new PlanView();
        public static IView ActiveView { get; set; } = View3D;
        internal static readonly List<ApplicationEventSource> ApplicationEventSources = new List<ApplicationEventSource>();

        /// <summary>Raised after an operation is applied, so a window showing the model can refresh.</summary>
        public static event Action ModelChanged;

        public static void OpenProject(string path)
        {
            Project = ProjectFile.Load(path);
            Selection.SetSelectedObjects(new int[0]);
            foreach (var source in ApplicationEventSources.ToList())
                source.RaiseProjectOpened(path);
        }

        public static void CreateProject()
        {
            Project = new Project();
            Selection.SetSelectedObjects(new int[0]);
            foreach (var source in ApplicationEventSources.ToList())
                source.RaiseProjectCreated();
        }

        internal static void RaiseModelChanged() => ModelChanged?.Invoke();
    }

    public class PanelAction : IAction
    {
        internal readonly List<ActionEventSource> Sources = new List<ActionEventSource>();
        public string DisplayName { get; set; }
        public IImage Icon { get; set; }

        /// <summary>What a click on the action's button does.</summary>
        public void Trigger()
        {
            foreach (var source in Sources.ToList())
                source.Raise();
        }
    }

    public class Image : IImage
    {
        public string Path { get; private set; }
        public void LoadFromFile(string path) => Path = path;
    }

    public class UIPanelExtension : IUIPanelExtension
    {
        internal readonly List<PanelAction> Buttons = new List<PanelAction>();
        public void AddToolButton(IAction action) => Buttons.Add((PanelAction)action);
    }

    public class UI : IUI
    {
        /// <summary>The primary panel's buttons, in the order added.</summary>
        public readonly List<PanelAction> PanelButtons = new List<PanelAction>();

        public IAction CreateAction() => new PanelAction();
        public IImage CreateImage() => new Image();
        public IUIPanelExtension CreateUIPanelExtension() => new UIPanelExtension();
        public void AddExtensionToPrimaryPanel(IUIPanelExtension panel) => PanelButtons.AddRange(((UIPanelExtension)panel).Buttons);

        public PanelAction FindButton(string displayName) => PanelButtons.First(a => a.DisplayName == displayName);
    }

    public class Selection : ISelection
    {
        private int[] m_ids = new int[0];
        public event Action Changed;

        public int[] GetSelectedObjects() => (int[])m_ids.Clone();

        public void SetSelectedObjects(int[] objectIds)
        {
            m_ids = objectIds.Distinct().ToArray();
            Changed?.Invoke();
        }
    }

    public class PlanView : IView
    {
        public ViewType Type => ViewType.eViewTypeLevel;
    }

    public class View3D : IView, IView3DParams
    {
        public ViewType Type => ViewType.eViewType3D;
        public ICamera3D Camera { get; } = new Camera3D();
    }

    public class Camera3D : ICamera3D
    {
        public FloatPoint3D FocusPoint { get; private set; }
        /// <summary>
        /// The camera starts at a fixed position with a zero focus point, unlike Renga, where the
        /// camera is read from the open 3D view.
        /// </summary>
        public FloatPoint3D Position { get; private set; } = new FloatPoint3D { X = 20000, Y = -20000, Z = 20000 };
        public FloatVector3D UpVector { get; private set; } = new FloatVector3D { Z = 1 };

        /// <summary>
        /// LookAt only stores the three values and nothing is redrawn, unlike Renga, where it moves
        /// the view's camera.
        /// </summary>
        public void LookAt(FloatPoint3D focusPoint, FloatPoint3D position, FloatVector3D upVector)
        {
            FocusPoint = focusPoint;
            Position = position;
            UpVector = upVector;
        }
    }
}

namespace Renga
{
    using Renga.StandIn;

    /// <summary>Every instance is a view of the one running host.</summary>
    public class Application : IApplication
    {
        public IProject Project => Host.Project;
        public IUI UI => Host.UI;
        public ISelection Selection => Host.Selection;
        public IView ActiveView => Host.ActiveView;
        public bool HasProject() => Host.Project != null;
    }

    public class ApplicationEventSource : IDisposable
    {
        public event Action ProjectCreated;
        public event Action<string> ProjectOpened;

        public ApplicationEventSource(IApplication application)
        {
            Host.ApplicationEventSources.Add(this);
        }

        internal void RaiseProjectCreated() => ProjectCreated?.Invoke();
        internal void RaiseProjectOpened(string path) => ProjectOpened?.Invoke(path);

        public void Dispose() => Host.ApplicationEventSources.Remove(this);
    }

    public class ActionEventSource : IDisposable
    {
        private readonly PanelAction m_action;
        public event EventHandler Triggered;

        public ActionEventSource(IAction action)
        {
            m_action = (PanelAction)action;
            m_action.Sources.Add(this);
        }

        internal void Raise() => Triggered?.Invoke(this, EventArgs.Empty);

        public void Dispose() => m_action.Sources.Remove(this);
    }
}
