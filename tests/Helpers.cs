/*
 * Run starts one plug-in for the whole test process and exposes helpers over the shared Host:
 * opening projects, selecting objects, reading properties and pressing panel buttons. Tests share
 * that state, so the assembly attribute turns off parallel runs. Answer polls open forms with a
 * Windows Forms timer while an action runs. It reads and closes the plug-in's message boxes,
 * passes other modal forms to the given handlers in order, and cancels any form it did not expect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Renga.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalbeTra.Tests
{
    /// <summary>
    /// The plug-in as the host runs it: started once, its panel buttons clicked, its dialogs answered.
    /// </summary>
    internal static class Run
    {
        /// <summary>
        /// The base directory holds the Projects folder that Open reads from.
        /// </summary>
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly Plugin s_plugin = new Plugin();

        static Run()
        {
            // The static constructor runs once, so every test uses the same initialized plug-in.
            s_plugin.Initialize(Folder);
        }

        public static Project Open(string projectFile)
        {
            Host.OpenProject(Path.Combine(Folder, "Projects", projectFile));
            // Closes visible modeless forms left by an earlier test. ToList takes a copy first,
            // because closing a form changes OpenForms.
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => !f.Modal && f.Visible).ToList())
                form.Close();
            return Host.Project;
        }

        /// <summary>
        /// First throws if the project has no object with this id.
        /// </summary>
        public static ModelObject Object(int id) => Host.Project.ModelImpl.Objects.First(o => o.Id == id);

        public static void Select(params int[] ids) => Host.Selection.SetSelectedObjects(ids);

        public static int[] Selected() => Host.Selection.GetSelectedObjects();

        /// <summary>
        /// Clicks a panel button. Each modal dialog it opens goes to the next handler; the plug-in's
        /// message boxes are read and closed. Returns the messages shown.
        /// </summary>
        public static List<string> Click(string button, params Action<Form>[] dialogs) =>
            Answer(() => Host.UI.FindButton(button).Trigger(), dialogs);

        /// <summary>Runs an action the way Click does, answering the modal dialogs it opens.</summary>
        public static List<string> Answer(System.Action action, params Action<Form>[] dialogs)
        {
            var messages = new List<string>();
            // Handlers are used in the order in which the dialogs open.
            var handlers = new Queue<Action<Form>>(dialogs);
            // A form is handled only once, even though it may stay open across several ticks.
            var seen = new HashSet<Form>();
            // A Windows Forms timer ticks on the UI thread, so it keeps firing inside the modal
            // loops that the action opens.
            var timer = new Timer { Interval = 50 };
            var watch = System.Diagnostics.Stopwatch.StartNew();
            timer.Tick += (s, e) =>
            {
                // After 20 seconds every modal form is cancelled and named in the messages, so a
                // stuck dialog fails the test instead of hanging it.
                if (watch.Elapsed.TotalSeconds > 20)
                {
                    foreach (var open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        messages.Add("dialog left open: " + open.Text);
                        open.DialogResult = DialogResult.Cancel;
                    }
                    return;
                }
                // The last unseen modal form in OpenForms is the most recently opened one.
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !seen.Contains(f));
                if (form == null)
                    return;
                seen.Add(form);
                if (form is CustomMessageBox.CustomMessageBox)
                {
                    // The first label of a message box holds its text.
                    messages.Add(Controls<Label>(form).First().Text);
                    form.DialogResult = DialogResult.OK;
                }
                else if (handlers.Count > 0)
                {
                    var handler = handlers.Dequeue();
                    // BeginInvoke runs the handler as a separate UI message after this tick
                    // returns.
                    form.BeginInvoke((MethodInvoker)(() => handler(form)));
                }
                else
                {
                    messages.Add("unexpected dialog: " + form.Text);
                    form.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // The timer is stopped even when the action throws, as the guide button test
                // expects.
                timer.Stop();
                timer.Dispose();
            }
            // Any handler left over means a dialog the test expected never opened.
            Assert.Empty(handlers);
            return messages;
        }

        public static IEnumerable<T> Controls<T>(Control parent) where T : Control =>
            parent.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(Controls<T>(c)));

        /// <summary>Answers a file dialog with a path.</summary>
        public static Action<Form> FileDialog(string path) => form =>
        {
            // The file name box is the plain ComboBox in DropDown style; the exact type check
            // skips subclasses.
            Controls<ComboBox>(form).First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            ((Button)form.AcceptButton).PerformClick();
        };

        /// <summary>Answers a system grid: chooses the rows' systems and presses OK.</summary>
        public static Action<Form> ChooseSystems(params int[] rows) => form =>
        {
            var grid = Controls<DataGridView>(form).Single();
            grid.ClearSelection();
            foreach (var row in rows)
                grid.Rows[row].Selected = true;
            // Mono's grid does not report a selection cleared from code, as a user's click would be.
            typeof(DataGridView).GetMethod("OnSelectionChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(grid, new object[] { EventArgs.Empty });
            ((Button)form.AcceptButton).PerformClick();
        };

        public static Renga.IProperty Property(int id, Guid property) => Object(id).GetProperties().Get(property);

        /// <summary>
        /// A handler that closes a dialog by cancelling it.
        /// </summary>
        public static Action<Form> Cancel => form => form.DialogResult = DialogResult.Cancel;

        /// <summary>
        /// The 32 hex digits of a new guid keep each temp path unique.
        /// </summary>
        public static string TempFile(string name) => Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}_{name}");
    }
}
