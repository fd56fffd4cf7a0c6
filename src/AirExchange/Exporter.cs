/*
 * Exports the rooms of the current Renga model to a JSON file for air-exchange work. Export first
 * gathers room ids: the selected rooms, or every room when nothing is selected. It then drops
 * rooms marked as having no ventilation and asks RoomExportParametersCollector for each room's
 * values, using the caller's RoomReplaceParameters. The values are serialized into a table of rows
 * and written to a path chosen in a shared save dialog. A failed precondition throws an Exception
 * with a user-facing message, and cancelling the dialog returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Renga;

using TalbeTra;
using TalbeTra.Modules.ParameterReplacer;

namespace TalbeTra.Modules.AirExchange
{
    internal class Exporter
    {
        private readonly IApplication m_app;

        public Exporter(ref IApplication app)
        {
            m_app = app;
        }

        private static bool IsRoom(IModelObject modelObject)
        {
            return modelObject.ObjectType == EntityTypes.Room;
        }

        /// <summary>
        /// A room is kept when the NoVentilation property is absent, has no value, or is false.
        /// Only an explicit true removes it. The order of the input ids is preserved.
        /// </summary>
        private List<int> FilterOutRoomsWithNoVentilation(IModelObjectCollection currentModelObjects, List<int> roomIds)
        {
            return roomIds
                .Where((id) =>
                {
                    var prop = currentModelObjects.GetById(id).GetProperties().Get(Properties.NoVentilation.Guid);
                    if (prop is null)
                    {
                        return true;
                    }
                    if (prop.HasValue() is false)
                    {
                        return true;
                    }
                    return prop.GetBooleanValue() is false;
                }
                )
                .ToList();
        }

        /// <summary>
        /// With an empty selection every room in the model is taken. Otherwise only the selected
        /// objects that are rooms are taken, and other selected objects are ignored. For example, a
        /// selection of a wall and two rooms, one with NoVentilation set to true, exports one room.
        /// The method throws when there is no room to start from, or when the ventilation filter
        /// leaves none.
        /// </summary>
        private List<int> GetRoomIdsForExport(IModelObjectCollection currentModelObjects)
        {
            int[] roomSelectIds = m_app.Selection.GetSelectedObjects();

            List<int> roomIdsForExport;
            if (roomSelectIds.Length == 0)
            {
                var allModelObjects = Utils.GetAllObjectIds(currentModelObjects, IsRoom);
                if (allModelObjects.Count == 0)
                {
                    throw new Exception($"для экспорта в модели должно быть хотя бы одно Помещение.");
                }
                roomIdsForExport = allModelObjects;
            }
            else
            {
                var roomIdsSelected = roomSelectIds.Where((id) => IsRoom(currentModelObjects.GetById(id)));
                if (roomIdsSelected.Count() == 0)
                {
                    throw new Exception($"среди выделенных объектов должно быть хотя бы одно Помещение.");
                }
                roomIdsForExport = roomIdsSelected.ToList();
            }

            var result = FilterOutRoomsWithNoVentilation(currentModelObjects, roomIdsForExport);
            if (result.Count == 0)
            {
                throw new Exception($"во всех экспортируемых помещениях отсутствует вентиляция. Для экспорта выставьте свойство \"{Properties.NoVentilation.Description.Name}\" в значение \"Нет\"");
            }

            return result;
        }

        /// <summary>
        /// The collector is built before the ids are gathered, but it only reads the model when
        /// CollectRoomExportParams runs.
        /// </summary>
        private List<RoomExportParams> CollectRoomsExportParams(RoomReplaceParameters roomReplaceParameters)
        {
            var currentModelObjects = Utils.getCurrentModel(this.m_app).GetObjects();
            var roomsParamsCollector = new RoomExportParametersCollector(ref currentModelObjects, roomReplaceParameters);
            var roomIdsForExport = GetRoomIdsForExport(currentModelObjects);
            return roomsParamsCollector.CollectRoomExportParams(roomIdsForExport);
        }

        /// <summary>
        /// This dialog is static, so it is shared by all Exporter instances and keeps its settings,
        /// such as InitialDirectory, between exports.
        /// </summary>
        static private readonly SaveFileDialog m_saveFileDialog = new SaveFileDialog()
        {
            Title = $"{Utils.CompanyName}. Воздухообмен. Сохраните файл для экспорта",
            InitialDirectory = Utils.DownloadsPath,
            Filter = $"Json files (*.json)|*.json",
            RestoreDirectory = true,
            DefaultExt = $".json",
            OverwritePrompt = true,
            SupportMultiDottedExtensions = true
        };

        /// <summary>
        /// The JSON is built before the dialog is shown: an object with one array, table, holding
        /// one row per room in the order collected. Only id, block, level, number, name, area,
        /// height and volume come from the model. Every other column is written as null and
        /// is_locked as false, so each row carries the full set of keys. Returns the written path,
        /// or null when the dialog is not confirmed, in which case nothing is written.
        /// </summary>
        private string SaveParamsInJson(List<RoomExportParams> roomsExportParams)
        {
            var jsonText = JsonConvert.SerializeObject(
                new
                {
                    table = roomsExportParams.Select((roomExportParams) =>
                    new
                    {
                        id = roomExportParams.Guid.ToString(),

                        block = roomExportParams.BlockNumber,

                        levelName = roomExportParams.LevelName,
                        number = roomExportParams.Number,
                        name = roomExportParams.Name,

                        square = roomExportParams.Area,
                        height = roomExportParams.Height,
                        volume = roomExportParams.Volume,

                        people_count = (int?)null,

                        multiplicity_inflow = (double?)null,
                        multiplicity_exhaust = (double?)null,

                        flow_inflow = (double?)null,
                        flow_exhaust = (double?)null,

                        flow_mo_inflow = (double?)null,
                        flow_mo_exhaust = (double?)null,

                        sys_inflow = (string)null,
                        sys_exhaust = (string)null,

                        sys_mo_inflow = (string)null,
                        sys_mo_exhaust = (string)null,

                        note = (string)null,

                        heat_emission = (object)null,
                        moisture_emission = (object)null,

                        category = (string)null,
                        purpose = (string)null,

                        air_temperature = (object)null,

                        is_locked = false,

                        formula_inflow = (string)null,
                        formula_exhaust = (string)null,

                        comment = (string)null
                    }).ToArray()
                },
                Formatting.Indented);

            // The default file name is built from the local date and time in the yyyyMMdd_HHmmss
            // pattern.
            m_saveFileDialog.FileName = string.Format("air_exchange_data_{0:yyyyMMdd_HHmmss}", DateTime.Now);

            if (m_saveFileDialog.ShowDialog(Utils.OwnerFormForFileDialogForms) != DialogResult.OK)
            {
                return null;
            }

            // Cleared after a confirmed save so that later dialogs no longer start from the fixed
            // initial folder.
            m_saveFileDialog.InitialDirectory = "";
            File.WriteAllText(m_saveFileDialog.FileName, jsonText);
            return m_saveFileDialog.FileName;
        }

        /// <summary>
        /// Exceptions from collecting the rooms and from writing the file propagate to the caller.
        /// </summary>
        public string Export(RoomReplaceParameters roomReplaceParameters)
        {
            var roomsExportParams = CollectRoomsExportParams(roomReplaceParameters);
            return SaveParamsInJson(roomsExportParams);
        }
    }
}
