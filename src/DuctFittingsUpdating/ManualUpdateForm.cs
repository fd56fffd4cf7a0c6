using System.Collections.Generic;
using Renga;

namespace TalbeTra.Modules.DuctFittingsUpdating
{
    /// <summary>
    /// Lists the objects that need a manual fix with their messages; choosing a row selects the
    /// object in the model. Not modal, and only one is open at a time.
    /// </summary>
    public class ManualUpdateForm : ObjectsTableForm
    {
        private static ManualUpdateForm m_currentInstance;

        public static void CloseCurrentInstance()
        {
            if (m_currentInstance != null && !m_currentInstance.IsDisposed)
                m_currentInstance.Close();
        }

        public ManualUpdateForm(List<(int, string)> idsAndMessages, ref IApplication app)
            : base("Обновление фасонных изделий", "Обновите вручную следующие объекты:",
                  new[] { "Объект", "Сообщение", "Идентификатор" }, 2, app.Selection)
        {
            var objects = app.getCurrentModel().GetObjects();
            foreach (var (id, message) in idsAndMessages)
                Grid.Rows.Add(objects.GetById(id).Name, message, id);
            Grid.Columns[2].Visible = false;

            CloseCurrentInstance();
            m_currentInstance = this;
        }
    }
}
