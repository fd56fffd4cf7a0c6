// Stand-in for the Renga host program: loads the plug-in (its Renga.IPlugin class), opens a project
// file and shows one window: the plug-in's panel buttons, the model's objects bound both ways to the
// selection, the selected object's parameters, properties and quantities, and a 3D/plan view switch.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Renga.StandIn;

namespace RengaHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: mono RengaHost.exe <plug-in dll> [project file]");
                Environment.Exit(2);
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.ThreadException += (s, e) => MainForm.ShowException(e.Exception);

            var pluginPath = Path.GetFullPath(args[0]);
            var pluginType = Assembly.LoadFrom(pluginPath).GetTypes()
                .First(t => typeof(Renga.IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            var plugin = (Renga.IPlugin)Activator.CreateInstance(pluginType);
            plugin.Initialize(Path.GetDirectoryName(pluginPath));
            if (args.Length > 1)
                Host.OpenProject(args[1]);
            else
                Host.CreateProject();

            System.Windows.Forms.Application.Run(new MainForm(args.Length > 1 ? Path.GetFileName(args[1]) : "новый проект"));
            plugin.Stop();
        }
    }

    internal class MainForm : Form
    {
        private readonly ListView m_objects = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = true, HideSelection = false };
        private readonly ListView m_details = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private bool m_updatingSelection;

        public MainForm(string projectName)
        {
            Text = "Renga (stand-in) — " + projectName;
            ClientSize = new Size(1100, 700);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(4) };
            foreach (var action in Host.UI.PanelButtons)
            {
                var button = new Button { Text = action.DisplayName, AutoSize = true };
                button.Click += (s, e) => Trigger(action);
                buttons.Controls.Add(button);
            }

            var view3D = new RadioButton { Text = "3D-вид", Checked = Host.ActiveView == Host.View3D, AutoSize = true };
            var plan = new RadioButton { Text = "План", Checked = Host.ActiveView == Host.PlanView, AutoSize = true };
            view3D.CheckedChanged += (s, e) => Host.ActiveView = view3D.Checked ? (Renga.IView)Host.View3D : Host.PlanView;
            var views = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(4) };
            views.Controls.AddRange(new Control[] { new Label { Text = "Вид:", AutoSize = true }, view3D, plan });

            m_objects.Columns.Add("Id", 60);
            m_objects.Columns.Add("Тип", 160);
            m_objects.Columns.Add("Имя", 260);
            m_details.Columns.Add("", 110);
            m_details.Columns.Add("Имя", 260);
            m_details.Columns.Add("Значение", 220);
            var split = new SplitContainer { Dock = DockStyle.Fill };
            Load += (s, e) => split.SplitterDistance = 500;
            split.Panel1.Controls.Add(m_objects);
            split.Panel2.Controls.Add(m_details);

            Controls.Add(split);
            Controls.Add(views);
            Controls.Add(buttons);

            m_objects.SelectedIndexChanged += (s, e) =>
            {
                if (m_updatingSelection)
                    return;
                m_updatingSelection = true;
                Host.Selection.SetSelectedObjects(m_objects.SelectedItems.Cast<ListViewItem>().Select(i => (int)i.Tag).ToArray());
                m_updatingSelection = false;
                ShowDetails();
            };
            Host.Selection.Changed += ShowSelection;
            Host.ModelChanged += ShowDetails;
            FillObjects();
        }

        public static void ShowException(Exception exception) =>
            MessageBox.Show(exception.ToString(), "Исключение в обработчике плагина", MessageBoxButtons.OK, MessageBoxIcon.Error);

        /// <summary>A click on a panel button; an exception the plug-in lets out is shown and the host goes on.</summary>
        private void Trigger(PanelAction action)
        {
            try
            {
                action.Trigger();
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
            ShowDetails();
        }

        private static string TypeName(Guid type) =>
            typeof(Renga.EntityTypes).GetFields().FirstOrDefault(f => (Guid)f.GetValue(null) == type)?.Name ?? type.ToString();

        private void FillObjects()
        {
            m_objects.Items.Clear();
            foreach (var modelObject in Host.Project.ModelImpl.Objects)
                m_objects.Items.Add(new ListViewItem(new[] { modelObject.Id.ToString(), TypeName(modelObject.ObjectType), modelObject.Name }) { Tag = modelObject.Id });
            ShowSelection();
        }

        private void ShowSelection()
        {
            if (m_updatingSelection)
                return;
            m_updatingSelection = true;
            var ids = Host.Selection.GetSelectedObjects();
            foreach (ListViewItem item in m_objects.Items)
                item.Selected = ids.Contains((int)item.Tag);
            m_updatingSelection = false;
            ShowDetails();
        }

        private void ShowDetails()
        {
            m_details.Items.Clear();
            var ids = Host.Selection.GetSelectedObjects();
            if (ids.Length != 1 || !(Host.Project.ModelImpl.GetById(ids[0]) is ModelObject modelObject))
                return;
            foreach (Parameter parameter in modelObject.Parameters.AllParameters)
                AddDetail("Параметр", parameter.Definition.Name, parameter.HasValue ? parameter.GetStringValue() : "");
            foreach (var definition in Host.Project.Properties.Definitions.Where(d => d.ObjectTypes.Contains(modelObject.ObjectType)))
                AddDetail("Свойство", definition.Name, modelObject.PropertyValues.TryGetValue(definition.Id, out var value) ? Convert.ToString(value) : "");
            foreach (var field in typeof(Renga.Quantities).GetFields())
                if (modelObject.QuantityValues.TryGetValue((Guid)field.GetValue(null), out var quantity))
                    AddDetail("Количество", field.Name, quantity.ToString("0.###"));
        }

        private void AddDetail(string kind, string name, string value) => m_details.Items.Add(new ListViewItem(new[] { kind, name, value }));
    }
}
