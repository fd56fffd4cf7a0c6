/*
 * Creates a Renga UI action that opens the user's guide with Explorer, and adds the action's event
 * source to a list shared with the code that built this module.
 */
using Renga;
using System.Collections.Generic;

namespace TalbeTra.Modules.UsersGuide
{
    internal class UsersGuideModule
    {
        private readonly IApplication m_app;
        private readonly List<ActionEventSource> m_eventSources;

        /// <summary>
        /// Only the references are stored, so the caller's list and m_eventSources are one object.
        /// </summary>
        public UsersGuideModule(ref IApplication app, ref List<ActionEventSource> eventSources)
        {
            m_app = app;
            m_eventSources = eventSources;
        }

        public IAction CreateOpenUsersGuideAction()
        {
            var action = m_app.UI.CreateAction();
            action.DisplayName = @"Руководство пользователя";
            action.Icon = Utils.CreateIcon(m_app.UI, @"01_rukovodstvo.png");
            var actionSource = new ActionEventSource(action);
            actionSource.Triggered += (s, e) =>
            {
                System.Diagnostics.Process.Start(@"explorer", Utils.UsersGuideURl);
            };
            // The caller sees this added source through its own list.
            m_eventSources.Add(actionSource);

            return action;
        }
    }
}
