/*
 * Reads a JSON air-exchange table chosen by the user and writes its values into the matching rooms
 * of the current model. Import opens the file dialog and parses the table rows into
 * RoomImportParams. It then finds each row's room by its unique id and sets the block, volume,
 * people count, flow, system and note properties. It reports whether a file was chosen, the ids of
 * the rooms that were updated, and the ids from the file that matched no room.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Renga;

namespace TalbeTra.Modules.AirExchange
{
    internal class Importer
    {
        private readonly IApplication m_app;

        public Importer(ref IApplication app)
        {
            m_app = app;
        }

        /// <summary>
        /// Static and shared between imports, like the exporter's save dialog. InitialDirectory and
        /// FileName are reset after a confirmed choice.
        /// </summary>
        static private readonly OpenFileDialog m_openFileDialog = new OpenFileDialog()
        {
            Title = $"{Utils.CompanyName}. Откройте файл для импорта",
            InitialDirectory = Utils.DownloadsPath,
            Filter = $"Json files (*.json)|*.json",
            RestoreDirectory = true,
            Multiselect = false
        };

        /// <summary>
        /// Returns the chosen path with true, or an empty path with false when the dialog is not
        /// confirmed. FileName is cleared after being copied, so the next opening starts with no
        /// name filled in.
        /// </summary>
        private (string, bool) OpenJsonToImport()
        {
            if (m_openFileDialog.ShowDialog(Utils.OwnerFormForFileDialogForms) == DialogResult.OK)
            {
                m_openFileDialog.InitialDirectory = "";
                var pathToReturn = (m_openFileDialog.FileName, true);
                m_openFileDialog.FileName = "";
                return pathToReturn;
            }
            return ("", false);
        }

        /// <summary>
        /// The file must hold a JSON object whose table key is a non-empty array; otherwise an
        /// Exception is thrown. Every row is parsed before any room is touched, so an id that does
        /// not parse as a Guid aborts the import with the model unchanged. Numeric fields may be
        /// missing or null and then stay null. String fields are taken with ToString.
        /// </summary>
        private List<RoomImportParams> CollectRoomImportParams(string jsonToImportPath)
        {
            var fileText = File.ReadAllText(jsonToImportPath);

            var table = JObject.Parse(fileText)["table"] as JArray;

            if (table is null)
            {
                throw new Exception("В файле импорта отсутсвует маcсив table.");
            }

            if (table.Count == 0)
            {
                throw new Exception("Файл импорта пуст.");
            }

            List<RoomImportParams> roomsImportParams = new List<RoomImportParams>(table.Count);

            foreach (var jsonToken in table)
            {
                var roomParams = new RoomImportParams
                {
                    Guid = Guid.Parse(jsonToken["id"].ToString()),

                    Block = jsonToken["block"].ToString(),

                    Volume = jsonToken["volume"]?.ToObject<double?>(),

                    PeopleCount = jsonToken["people_count"]?.ToObject<int?>(),

                    MultiplicityInflow = jsonToken["multiplicity_inflow"]?.ToObject<double?>(),
                    MultiplicityExhaust = jsonToken["multiplicity_exhaust"]?.ToObject<double?>(),

                    FlowInflow = jsonToken["flow_inflow"]?.ToObject<double?>(),
                    FlowExhaust = jsonToken["flow_exhaust"]?.ToObject<double?>(),

                    FlowMoInflow = jsonToken["flow_mo_inflow"]?.ToObject<double?>(),
                    FlowMoExhaust = jsonToken["flow_mo_exhaust"]?.ToObject<double?>(),

                    SysInflow = jsonToken["sys_inflow"].ToString(),
                    SysExhaust = jsonToken["sys_exhaust"].ToString(),

                    SysMoInflow = jsonToken["sys_mo_inflow"].ToString(),
                    SysMoExhaust = jsonToken["sys_mo_exhaust"].ToString(),

                    Note = jsonToken["note"].ToString()
                };
                roomsImportParams.Add(roomParams);
            }

            return roomsImportParams;
        }

        /// <summary>
        /// Each room found is updated in its own Renga operation. If a later room throws, the rooms
        /// already applied stay changed and the exception leaves the method. Rows whose id matches
        /// no object, or matches an object that is not a room, are recorded in the second list and
        /// skipped.
        /// </summary>
        private (List<int>, List<Guid>) ImportProperties(List<RoomImportParams> roomsImportParams)
        {
            var currentModelObjects = Utils.getCurrentModel(this.m_app).GetObjects();

            var importedRoomIds = new List<int>(roomsImportParams.Count);
            var notImportedRoomGuids = new List<Guid>();

            foreach (var param in roomsImportParams)
            {
                {
                    Guid uniqueId = param.Guid;

                    var room = currentModelObjects.GetByUniqueId(uniqueId);

                    if (room is null || room.ObjectType != EntityTypes.Room)
                    {
                        notImportedRoomGuids.Add(uniqueId);
                        continue;
                    }

                    var properties = room.GetProperties();

                    var op = m_app.Project.StartOperation();
                    try
                    {
                        properties.Get(Properties.Block.Guid).SetStringValue(param.Block);

                        // Missing numeric values are written as zero. For example, a null
                        // people_count sets PeopleCount to 0, and a null volume sets Volume to
                        // 0.0.
                        properties.Get(Properties.Volume.Guid).SetDoubleValue(param.Volume.GetValueOrDefault());

                        properties.Get(Properties.PeopleCount.Guid).SetIntegerValue(param.PeopleCount.GetValueOrDefault());

                        properties.Get(Properties.MultiplicityInflow.Guid).SetDoubleValue(param.MultiplicityInflow.GetValueOrDefault());
                        properties.Get(Properties.MultiplicityExhaust.Guid).SetDoubleValue(param.MultiplicityExhaust.GetValueOrDefault());

                        properties.Get(Properties.FlowInflow.Guid).SetDoubleValue(param.FlowInflow.GetValueOrDefault());
                        properties.Get(Properties.FlowExhaust.Guid).SetDoubleValue(param.FlowExhaust.GetValueOrDefault());

                        properties.Get(Properties.FlowMoInflow.Guid).SetDoubleValue(param.FlowMoInflow.GetValueOrDefault());
                        properties.Get(Properties.FlowMoExhaust.Guid).SetDoubleValue(param.FlowMoExhaust.GetValueOrDefault());

                        properties.Get(Properties.SysInflow.Guid).SetStringValue(param.SysInflow);
                        properties.Get(Properties.SysExhaust.Guid).SetStringValue(param.SysExhaust);

                        properties.Get(Properties.SysMoInflow.Guid).SetStringValue(param.SysMoInflow);
                        properties.Get(Properties.SysMoExhaust.Guid).SetStringValue(param.SysMoExhaust);

                        properties.Get(Properties.Note.Guid).SetStringValue(param.Note);

                        op.Apply();
                    }
                    catch
                    {
                        // A room that fails part-way is left as it was.
                        op.Rollback();
                        throw;
                    }

                    // Added only after Apply, so the list holds just the rooms whose operation
                    // succeeded.
                    importedRoomIds.Add(room.Id);
                }
            }

            return (importedRoomIds, notImportedRoomGuids);
        }

        /// <summary>
        /// A cancelled dialog gives (false, null, null), and the lists are null only in that case.
        /// </summary>
        public (bool, List<int>, List<Guid>) Import()
        {
            var (jsonToImportPath, isFileOpen) = OpenJsonToImport();
            if (isFileOpen is false)
            {
                return (false, null, null);
            }

            var roomsImportParams = CollectRoomImportParams(jsonToImportPath);
            var (importedRoomIds, notImportedRoomGuids) = ImportProperties(roomsImportParams);
            return (true, importedRoomIds, notImportedRoomGuids);
        }
    }
}
