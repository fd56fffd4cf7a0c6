/*
 * Builds two Renga UI actions for working with object unique identifiers and wires each one's
 * Triggered event to a handler. Each Create method makes an IAction with a display name and icon,
 * wraps it in an ActionEventSource, and stores that source in the list handed to the constructor.
 * The find action opens a non-modal input form. The other action collects the name, unique id and
 * numeric id of every selected object and shows them in a modal table form.
 */
using System.Windows.Forms;
using Renga;
using System.Collections.Generic;
using System.Linq;

namespace TalbeTra.Modules.GUIDInterraction
{
    internal class GUIDInterractionModule
    {
        private readonly IApplication m_app;
        private readonly List<ActionEventSource> m_eventSources;
        /// <summary>
        /// The ref parameters are only read here. The stored list is the caller's own object, so
        /// sources added by the Create methods appear in it.
        /// </summary>
        public GUIDInterractionModule(ref IApplication app, ref List<ActionEventSource> eventSources)
        {
            m_app = app;
            m_eventSources = eventSources;
        }

        public IAction CreateFindByGUIDAction()
        {
            IAction findByGUIDAction = m_app.UI.CreateAction();
            findByGUIDAction.DisplayName = "Найти объект по «Уникальный идентификатор»";
            findByGUIDAction.Icon = Utils.CreateIcon(m_app.UI, "09_nayti.png");

            ActionEventSource findByGUIDActionSource = new ActionEventSource(findByGUIDAction);
            findByGUIDActionSource.Triggered += (s,e) => Utils.SafeCallAction(FindByGUIDAction);

            m_eventSources.Add(findByGUIDActionSource);

            return findByGUIDAction;
        }

        public IAction CreateSelectedObjectGUIDAction()
        {
            IAction selectedObjectGUIDAction = m_app.UI.CreateAction();
            selectedObjectGUIDAction.DisplayName = "«Уникальный идентификатор» выделенного объекта";
            selectedObjectGUIDAction.Icon = Utils.CreateIcon(m_app.UI, "10_id_obekta.png");

            ActionEventSource selectedObjectGUIDActionSource = new ActionEventSource(selectedObjectGUIDAction);
            selectedObjectGUIDActionSource.Triggered += SelectedObjectGUIDAction;

            m_eventSources.Add(selectedObjectGUIDActionSource);

            return selectedObjectGUIDAction;
        }

        private void SelectedObjectGUIDAction(object sender, System.EventArgs e)
        {
            int[] selectedIds = m_app.Selection.GetSelectedObjects();
            var objectInfo = new List<string[]>(selectedIds.Length);

            IModel currentModel = m_app.getCurrentModel();
            
            int objectNumber = 1;
            // Each selected id is resolved against the current model's object collection. Rows are
            // numbered from 1 in selection order.
            foreach (IModelObject MObj in selectedIds.Select(id => currentModel.GetObjects().GetById(id)))
            {
                string objectName = MObj.Name;
                string objectGUID = MObj.UniqueIdS;
                int objectId = MObj.Id;
                
                // Row columns are, in order: sequence number, name, unique id string and numeric
                // id.
                objectInfo.Add(new string[]{ objectNumber.ToString(), objectName, objectGUID, objectId.ToString() });
                objectNumber++;
            }
            
            SelectedGUIDsForm selectedGUIDsForm = new SelectedGUIDsForm($"Количество выделенных объектов: {selectedIds.Length}", objectInfo, m_app.Selection);
            // ShowDialog blocks until the user closes the table. Only after that is the form
            // disposed.
            selectedGUIDsForm.ShowDialog();
            selectedGUIDsForm.Dispose();
        }
        
        private void FindByGUIDAction()
        {
            InputGUIDForm inputGUID = new InputGUIDForm(m_app);
            // Show is non-modal and returns at once. The form's constructor closes any earlier
            // instance, so repeated clicks don't stack windows.
            inputGUID.Show();
        }
    }
}
