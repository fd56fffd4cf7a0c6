using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

using Renga;
using TalbeTra.Modules.Algorithms;
using TalbeTra.Modules.ConsumptionsSumming;
using TalbeTra.Modules.SectionsSelection;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using Color = System.Drawing.Color;


namespace TalbeTra
{
    /// <summary>
    /// Общие структуры и функции
    /// </summary>
    static class Utils
    {
        /// <summary>
        /// Корневая директория плагина
        /// </summary>
        public static string PluginFolder;
        /// <summary>
        /// Директория иконок плагина
        /// </summary>
        public static string IconsPath;
        /// <summary>
        /// Путь к иконке плагина
        /// </summary>
        public static string MainIconPath;
        /// <summary>
        /// Форма-владелец для диалоговых окон выбора файлов
        /// </summary>
        public static COwnerFormForFileDialogForms OwnerFormForFileDialogForms;

        /// <summary>
        /// Директория для загрузок
        /// </summary>
        public static readonly string DownloadsPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\Downloads";
        /// <summary>
        /// Название компании-разработчика
        /// </summary>
        public static readonly string CompanyName = "Климатсофт";
        /// <summary>
        /// Версия плагина
        /// </summary>
        public static readonly string PluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        /// <summary>
        /// URL для перехода на страницу с руководством для пользователя
        /// </summary>
        public static readonly string UsersGuideURl = "https://guide.example/rukovodstvo-plagin";
        /// <summary>
        /// Цвет приложения
        /// </summary>
        public static Color Cyan = Color.FromArgb(37, 65, 98);
        /// <summary>
        /// Цвет приложения
        /// </summary>
        public static Color Blue = Color.FromArgb(143, 167, 186);
        /// <summary>
        /// Цвет приложения
        /// </summary>
        public static Color CyanBlue = Color.FromArgb(96, 110, 140);
        /// <summary>
        /// Категории систем воздуховодов
        /// </summary>
        public static Dictionary<SystemCategory, string> DuctSystemCategories = new Dictionary<SystemCategory, string>()
        {
            { SystemCategory.DuctSupplyAir, "Приточная вентиляция" },
            { SystemCategory.DuctExhaustAir, "Вытяжная вентиляция" },
            { SystemCategory.DuctSupplySmoke, "Приточное дымоудаление" },
            { SystemCategory.DuctExhaustSmoke, "Вытяжное дымоудаление" },
            { SystemCategory.DuctDustExtraction, "Пылеудаление" },
            { SystemCategory.DuctOther, "Прочие воздуховодные системы" }
        };
        /// <summary>
        /// Категории Деталей Воздуховода, которые поддерживает плагин
        /// </summary>
        static Dictionary<DuctFittingCategory, List<string>> DuctFittingCategories = new Dictionary<DuctFittingCategory, List<string>>()
        {
            { DuctFittingCategory.AntiVibrationConnector, new List<string>() { "Anti-vibration connector", "Гибкая вставка" } },
            { DuctFittingCategory.Cap, new List<string>(){ "Cap", "Заглушка" } },
            { DuctFittingCategory.Coupling, new List<string>() { "Coupling", "Муфта"} },
            { DuctFittingCategory.Cross, new List<string>() { "Cross", "Крестовина"} },
            { DuctFittingCategory.Reducer, new List<string>(){ "Reducer", "Переход"} },
            { DuctFittingCategory.Elbow, new List<string>() { "Elbow", "Отвод" } },
            { DuctFittingCategory.Tee, new List<string>() { "Tee", "Тройник"} },
        };
        /// <summary>
        /// Категории Аксессуаров Воздуховодов, которые поддерживает плагин
        /// </summary>
        static Dictionary<DuctAccessoryCategory, List<string>> DuctAccessoryCategories = new Dictionary<DuctAccessoryCategory, List<string>>()
        {
            { DuctAccessoryCategory.ControlDamper, new List<string>() { "Control damper", "Клапан регулирующий" } },
            { DuctAccessoryCategory.DuctCooler, new List<string>() { "Duct cooler", "Воздухоохладитель канальный" } },
            { DuctAccessoryCategory.DuctHeater, new List<string>() { "Duct heater", "Воздухонагреватель канальный" } },
            { DuctAccessoryCategory.DuctSilencer, new List<string>() { "Duct silencer", "Шумоглушитель" } },
            { DuctAccessoryCategory.Filter, new List<string>() { "Filter", "Фильтр" } },
            { DuctAccessoryCategory.FireDamper, new List<string>() { "Fire damper", "Клапан огнезадерживающий" } },
            { DuctAccessoryCategory.InLineDuctFan, new List<string>() { "In-line duct fan", "Вентилятор канальный" } },
            { DuctAccessoryCategory.NonReturnDamper, new List<string>() { "Non-return damper", "Клапан обратный" } },
            { DuctAccessoryCategory.SmokeDamper, new List<string>() { "Smoke damper", "Клапан дымоудаления" } }
        };

        public class Property
        {
            public Guid Guid;
            public PropertyDescription Description;
        }

        internal class SystemsValidationResult
        {
            public List<CorrectSystem> CorrectSystems = new List<CorrectSystem>();
            public List<int> UncorrectSystems = new List<int>();
        }

        /// <summary>
        /// Пользовательское поле
        /// </summary>
        public class EnumProperty : Property
        {
            public string[] EnumerationItems;
        }

        public interface ISystemSelectionForm
        {
            /// <summary>
            /// The returned indexes must use the same numbering as connectedRoutes, because the
            /// selection branch builds its indexes from that list's positions and both branches
            /// feed the same action.
            /// </summary>
            List<int> GetSelectedSystemIndexes();
        }

        public static void DoWithSelectedSystemIndexes<FormType>(IApplication app, Algorithms algorithms, Action<List<int>, List<(HashSet<int>, HashSet<int>)>, List<SystemDescription>, FormType> action) where FormType : Form, ISystemSelectionForm
        {
            // The finally block resets the cursor on every exit, including the early returns when
            // the user cancels a dialog and any exception thrown by the action.
            try
            {
                // Список систем воздуховодов
                var connectedRoutes = algorithms.GetObjectsOnConnectedRoutesAndConnectedRoutes();
                // Список дескрипторов систем воздуховодов
                var systemDescriptions = new SystemDescriptionsCreator(ref app).Create(connectedRoutes);
                // Список выделенных объектов
                var selectedObjects = app.Selection.GetSelectedObjects();

                // Список индексов выделенных систем
                var selectedSystemIndexes = new List<int>();

                // FormType must have a public constructor taking (connectedRoutes,
                // systemDescriptions, app) in that order, or this throws at runtime; the compiler
                // cannot check it. The form is built even when objects are already selected,
                // because the action always receives it and a SectionsSelectionForm supplies its
                // ParametersForm.
                using var systemSelectionForm = (FormType)Activator.CreateInstance(typeof(FormType), connectedRoutes, systemDescriptions, app);

                // Если объекты в проекте не выделены,
                // то пользователь выбирает системы для расчета формой для выбора системы
                if (selectedObjects.Length == 0)
                {
                    // Если пользователь нажал кнопку Вычислить, то мы получаем индекс выбранной системы,
                    // если Отмена, то выходим из обработчика нажатия кнопки
                    if (systemSelectionForm.ShowDialog() == DialogResult.OK)
                    {
                        // Indexes come back in whatever order the form gives; only the selection
                        // branch sorts them.
                        selectedSystemIndexes = systemSelectionForm.GetSelectedSystemIndexes();
                    }
                    else { return; }
                }
                // Если в модели выделены объекты,
                // то выполняем расчет для выделенных систем
                else
                {
                    // С помощью HashSet для O(1) проверяем эти объекты на вхождение в роуты и соединительные роуты двух систем
                    foreach (var (item, idx) in connectedRoutes.Select((item, idx) => (item, idx)))
                    {
                        // An object counts as belonging to a system if it lies in either of its
                        // two sets, so both are merged before lookup. Each system index is added
                        // only once, however many selected objects fall in it.
                        var hashSet = item.Item1.Concat(item.Item2).ToHashSet();
                        foreach (var selectedObject in selectedObjects)
                            if (hashSet.Contains(selectedObject) && !selectedSystemIndexes.Contains(idx))
                                selectedSystemIndexes.Add(idx);
                    }

                    // Сортируем индексы систем по порядку
                    selectedSystemIndexes.Sort();

                    // Вызываем форму с параметрами, если это форма с разделением на сечения
                    if (systemSelectionForm is SectionsSelectionForm true_systemSelectionForm)
                        if (true_systemSelectionForm.ParametersForm.ShowDialog() != DialogResult.OK)
                            return;
                }

                // Меняем вид курсора на песочные часы на время расчета воздуховода
                Cursor.Current = Cursors.WaitCursor;

                // Selected objects that belong to no system leave this list empty, so the action
                // must handle an empty list.
                action(selectedSystemIndexes, connectedRoutes, systemDescriptions, systemSelectionForm);
            }
            finally
            {
                // Меняем вид курсора на стандартный
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Создать иконку по имени файла
        /// </summary>
        /// <param name="ui">Renga.IUi, для создания иконки</param>
        /// <param name="iconName">Имя иконки</param>
        /// <returns>Иконка</returns>
        public static IImage CreateIcon(IUI ui, string iconName)
        {
            var icon = ui.CreateImage();

            // IconsPath must be set before the first call; Path.Combine throws on null.
            var path = Path.Combine(IconsPath, iconName);

            // A missing file leaves the image empty instead of failing, so callers always get a
            // non-null image.
            if (File.Exists(path))
                icon.LoadFromFile(path);

            return icon;
        }

        /// <summary>
        /// Получить текущую модель
        /// </summary>
        /// <param name="app">Указатель на объект приложения</param>
        /// <returns>Текущая модель</returns>
        public static IModel getCurrentModel(this IApplication app)
        {
            return app.Project.Model;
        }

        /// <summary>
        /// Конвертация .png-файла в .ico-файл
        /// </summary>
        /// <param name="pngFilePath">Путь к файлу</param>
        /// <returns>Экземпляр класса <see cref="Icon"/></returns>
        public static Icon PngToIcon(string pngFilePath)
        {
            // Returns null, not an exception, when the file does not exist.
            if (!File.Exists(pngFilePath))
                return null;

            using (Bitmap originalBitmap = new Bitmap(pngFilePath))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Заполняем MemoryStream для последущей конвертации в Icon
                    originalBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

                    // Конвертация Bitmap в Icon с сохранением размера
                    using (Bitmap copiedBitmap = new Bitmap(originalBitmap))
                    using (Icon originalIcon = Icon.FromHandle(copiedBitmap.GetHicon()))
                        return new Icon(originalIcon, originalIcon.Size);
                }
            }
        }

        /// <summary>
        /// Получить все объекты определенного типа
        /// </summary>
        /// <param name="objects">Коллекция моделей</param>
        /// <param name="type">Тип искомых моделей</param>
        /// <returns>Коллекция объектов</returns>
        public static List<IModelObject> GetAllObjectsOfType(IModelObjectCollection objects, Guid type)
        {
            var outputIds = new List<IModelObject>();

            // Linear scan over the whole collection on every call.
            for (var i = 0; i < objects.Count; i++)
            {
                var obj = objects.GetByIndex(i);
                if (obj.ObjectType == type)
                    outputIds.Add(obj);
            }

            return outputIds;
        }

        /// <summary>
        /// Получить все объекты согласно критерию
        /// </summary>
        /// <param name="objects">Коллекция моделей</param>
        /// <param name="pred">Критерий</param>
        /// <returns>Коллекция ID Элементов</returns>
        public static List<int> GetAllObjectIds(IModelObjectCollection objects, Func<IModelObject, bool> pred)
        {
            var outputIds = new List<int>();

            // Linear scan; ids are returned in collection order.
            for (var i = 0; i < objects.Count; i++)
            {
                var obj = objects.GetByIndex(i);
                if (pred(obj))
                    outputIds.Add(obj.Id);
            }

            return outputIds;
        }

        /// <summary>
        /// Получить точку на роуте
        /// </summary>
        /// <param name="route">Роут</param>
        /// <param name="param">Параметр</param>
        /// <returns>Точка</returns>
        public static Point3D PointOn(IRouteParams route, double param)
        {
            return route.GetContour().GetPointOn(param);
        }

        /// <summary>
        /// Сравнить 3д-точки
        /// </summary>
        /// <param name="p1">3д-точка</param>
        /// <param name="p2">3д-точка</param>
        /// <param name="eps">Максимально допустимая разница</param>
        public static bool ComparePoints(Point3D p1, Point3D p2, double eps = 1e-9)
        {
            // Each axis is compared on its own, a box test rather than a distance test, and a
            // difference exactly equal to eps counts as different.
            return Math.Abs(p1.X - p2.X) < eps && Math.Abs(p1.Y - p2.Y) < eps && Math.Abs(p1.Z - p2.Z) < eps;
        }

        /// <summary>
        /// Сравнить 2д-точки
        /// </summary>
        /// <param name="p1">2д-точка</param>
        /// <param name="p2">2д-точка</param>
        /// <param name="eps">Максимально допустимая разница</param>
        public static bool ComparePoints(Point2D p1, Point2D p2, double eps = 1e-9)
        {
            // Each axis is compared on its own, and a difference exactly equal to eps counts as
            // different.
            return Math.Abs(p1.X - p2.X) < eps && Math.Abs(p1.Y - p2.Y) < eps;
        }

        /// <summary>
        /// Показать сообщение
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        /// <param name="icon">Иконка сообщения</param>
        public static void ShowMessageBox(string message, MessageBoxIcon icon)
        {
            // Modal: blocks until the user closes the box.
            using var messageBox = new CustomMessageBox.CustomMessageBox(message, icon);
            messageBox.ShowDialog();
        }


        /// <summary>
        /// Выполнить действие в случае создания нового проекта или открытия существующего
        /// </summary>
        /// <param name="applicationEventSource">Источник событий приложения</param>
        /// <param name="action">Действие</param>
        public static void OnProjectOpenedOrCreated(ref ApplicationEventSource applicationEventSource, Action action)
        {
            applicationEventSource.ProjectCreated += action;
            // ProjectOpened passes the project path, which is dropped so that one parameterless
            // action serves both events. The wrapping lambda is not kept, so this handler cannot
            // be removed later with -=.
            applicationEventSource.ProjectOpened += path => action();
        }

        /// <summary>
        /// Конвертирует цвет из RengaColor в Color
        /// </summary>
        /// <param name="color">Цвет для конвертации</param>
        /// <returns>Возвращает сконвертированный цвет</returns>
        public static Color RengaColorToColor(Renga.Color color)
        {
            // Color.FromArgb throws ArgumentException if any channel falls outside 0–255.
            return Color.FromArgb((int)color.Alpha, (int)color.Red, (int)color.Green, (int)color.Blue);
        }

        /// <summary>
        /// Получить категорую Детали Воздуховода (Plugin)
        /// </summary>
        /// <param name="category">Категория Детали Воздуховода (Renga)</param>
        /// <returns>Категорую Детали Воздуховода (Plugin)</returns>
        public static DuctFittingCategory GetDuctFittingCategory(string category)
        {
            // Matching is exact and case-sensitive against the English and Russian names. Any
            // other string throws rather than returning a default.
            foreach (var item in DuctFittingCategories)
                if (item.Value.Contains(category))
                    return item.Key;

            throw new Exception("Неизвестная категория Детали Воздуховода: " + category);
        }

        /// <summary>
        /// Получить категорию Аксессуара Воздуховода (Plugin)
        /// </summary>
        /// <param name="category">Категория Аксессуара Воздуховода (Renga)</param>
        /// <returns>Категория Аксессуара Воздуховода (Plugin)</returns>
        public static DuctAccessoryCategory GetDuctAccessoryCategory(string category)
        {
            // Matching is exact and case-sensitive against the English and Russian names. Any
            // other string throws.
            foreach (var item in DuctAccessoryCategories)
                if (item.Value.Contains(category))
                    return item.Key;

            throw new Exception("Неизвестная категория Аксессуара Воздуховода: " + category);
        }

        /// <summary>
        /// Категории Деталей Воздуховода, которые поддерживает плагин
        /// </summary>
        public enum DuctFittingCategory
        {
            /// <summary>
            /// A new member here also needs its names in DuctFittingCategories, or
            /// GetDuctFittingCategory can never return it.
            /// </summary>
            AntiVibrationConnector, Cap, Coupling, Cross, Elbow, Reducer, Tee,
        }

        /// <summary>
        /// Форма, которая служит единственным владельцем для диалоговых окон (например SaveFileDialog от Microsoft), 
        /// и поэтому закрывает только при закрытии. 
        /// Эти диалоговые окна не закрываются ни при отмене, ни при выборе пользователем файла 
        /// </summary>
        public class COwnerFormForFileDialogForms : Form
        {
            public COwnerFormForFileDialogForms(Icon icon)
            {
                this.Icon = icon;
            }
        }

        /// <summary>
        /// Категории Аксессуаров Воздуховодов, которые поддерживает плагин
        /// </summary>
        public enum DuctAccessoryCategory
        {
            /// <summary>
            /// A new member here also needs its names in DuctAccessoryCategories, or
            /// GetDuctAccessoryCategory can never return it.
            /// </summary>
            ControlDamper, DuctCooler, DuctHeater, DuctSilencer, Filter, FireDamper, InLineDuctFan, NonReturnDamper, SmokeDamper,
        }

        /// <summary>
        /// Получить ID и имя всех параметров объекта
        /// </summary>
        /// <param name="parameterContainer">Коллекция параметров объекта</param>
        /// <returns>Список ID и имён</returns>
        public static List<(Guid, string)> GetParamGuidsByName(IParameterContainer parameterContainer)
        {
            List<(Guid, string)> outputGuidsWithNames = new List<(Guid, string)>();

            // Every parameter is listed, duplicate names included; the list keeps GetIds order.
            var ids = parameterContainer.GetIds();
            for (var i = 0; i < ids.Count; i++)
            {
                var id = ids.Get(i);
                var name = parameterContainer.Get(id).Definition.Name;
                outputGuidsWithNames.Add((id, name));
            }

            return outputGuidsWithNames;
        }

        /// <summary>
        /// Получить параметр по имени
        /// </summary>
        /// <param name="parameterContainer">Контейнер параметров</param>
        /// <param name="name">Имя</param>
        /// <returns>Параметр, если его не нашли, то null</returns>
        public static IParameter GetParameterByName(IParameterContainer parameterContainer, string name)
        {
            // Returns the first parameter in GetIds order whose name matches exactly,
            // case-sensitively; null if none matches.
            var ids = parameterContainer.GetIds();
            for (var i = 0; i < ids.Count; i++)
            {
                var id = ids.Get(i);
                var parameter = parameterContainer.Get(id);
                var currentName = parameter.Definition.Name;
                if (currentName == name)
                    return parameter;
            }

            return null;
        }

        /// <summary>
        /// Обменять местами два значения, переданные ссылкой
        /// </summary>
        /// <typeparam name="T">Тип передаваемых данных</typeparam>
        /// <param name="a">Ссылка на первоначальное значение</param>
        /// <param name="b">Ссылка на конечное значение</param>
        public static void Swap<T>(ref T a, ref T b)
        {
            var c = a;
            a = b;
            b = c;
        }

        /// <summary>
        /// Конвертация значения параметра в значение STDL-параметра
        /// </summary>
        /// <param name="paramName">Имя STDL-параметра</param>
        /// <param name="paramValue">Значение параметра</param>
        /// <returns>Значение STDL-параметра</returns>
        public static string GetKeyForSTDLParam(string paramName, string paramValue)
        {
            // Конвертация STDL-параметров отвода
            if (paramName == "dimensions.elbow_type")
            {
                // Штампованный
                if (paramValue == "Штампованный" || paramValue == "Stamped")
                    return "stamped";
                // Сегментированный
                else
                    return "segmented";
            }
            // Конвертация STDL-параметров тригранника
            if (paramName == "dimensions.neck_type")
            {
                // Прямая шейка
                if (paramValue == "Square throat" || paramValue == "Прямая шейка")
                    return "straight";
                // Радиусная шейка
                else if (paramValue == "Radius throat" || paramValue == "Радиусная шейка")
                    return "radius";
                // Скошенная шейка
                else
                    return "beveled";

            }
            // Конвертация STDL-параметров тригранника
            if (paramName == "dimensions.back_type")
            {
                // Прямой затылок
                if (paramValue == "Square heel" || paramValue == "Прямой затылок")
                    return "straight";
                // Радиусный затылок
                else if (paramValue == "Radius heel" || paramValue == "Радиусный затылок")
                    return "radius";
                // Скошенный затылок
                else
                    return "beveled";

            }
            // Конвертация STDL-параметров клапанов
            else if (paramName == "dimensions.port_2_position_relative_to_axis")
            {
                // Внизу справа
                if (paramValue == "Bottom-Right" || paramValue == "Внизу справа")
                    return "bottom_right";
                // Внизу по центру
                else if (paramValue == "Bottom-Center" || paramValue == "Внизу по центру")
                    return "bottom_center";
                // Внизу слева
                else if (paramValue == "Bottom-Left" || paramValue == "Внизу слева")
                    return "bottom_left";
                // Справа
                else if (paramValue == "Right" || paramValue == "Справа")
                    return "right";
                // По центру
                else if (paramValue == "Center" || paramValue == "По центру")
                    return "center";
                // Слева
                else if (paramValue == "Left" || paramValue == "Cлева")
                    return "left";
                // Вверху справа
                else if (paramValue == "Top-Right" || paramValue == "Вверху справа")
                    return "top_right";
                // Вверху по центру
                else if (paramValue == "Top-Center" || paramValue == "Вверху по центру")
                    return "top_center";
                // Вверху слева
                else if (paramValue == "Top-Left" || paramValue == "Вверху слева")
                    return "top_left";
            }
            else if (paramName == "dimensions.actuator_type")
            {
                // Ручной привод
                if (paramValue == "Manual actuator" || paramValue == "Ручной привод")
                    return "manual";
                // Электропрвод
                else if (paramValue == "Electric actuator" || paramValue == "Электропривод")
                    return "electric";
                // Шток
                if (paramValue == "Bare shaft" || paramValue == "Под привод")
                    return "bare_shaft";
            }

            // Reached for any parameter name not listed and for port position or actuator values
            // that match nothing; elbow, neck and back types never get here, because they fall
            // back to a default.
            throw new Exception("Неизвестный STDL-параметр: Имя: " + paramName + ", значение " + paramValue);
        }

        /// <summary>
        /// Является ли параметр встроенным в Renga
        /// </summary>
        /// <param name="guid">ID параметра</param>
        /// <returns>Является ли параметр встроенным в Renga</returns>
        public static bool IsBuiltInParam(Guid guid)
        {
            // Every field of Parameters is read with GetValue(null) and cast to Guid, so each one
            // must be a static Guid field or this throws. The set is rebuilt on every call.
            return typeof(Parameters).GetRuntimeFields().Select(f => (Guid)f.GetValue(null)).ToHashSet().Contains(guid);
        }

        /// <summary>
        /// Безопасный вызов действия
        /// </summary>
        /// <param name="action">Действие</param>
        public static void SafeCallAction(Action action)
        {
            // The three known algorithm exceptions are shown as warnings with their message only;
            // anything else is shown as an error with its stack trace. None of them is rethrown,
            // so the caller carries on after the message box is closed. The general catch must
            // stay last.
            try
            {
                action();
            }
            catch (GapException ex)
            {
                ShowMessageBox("Выполнение алгоритма приостановлено.\n" + ex.Message, MessageBoxIcon.Warning);
            }
            catch (ZeroLengthRouteException ex)
            {
                ShowMessageBox("Выполнение алгоритма приостановлено.\n" + ex.Message, MessageBoxIcon.Warning);
            }
            catch (Modules.SectionsSelection.SectionSelector.StylesNotFoundException ex)
            {
                ShowMessageBox("Выполнение алгоритма приостановлено.\n" + ex.Message, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                ShowMessageBox(
                    $"Произошла неизвестаня ошибка:\n\n{ex.Message}\n\n{ex.StackTrace}",
                    MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Определяет, что параметром объекта является Диаметр Воздуховода или размеры Воздуховода (высота и ширина).
        /// В первом случае, возвращает <c>DuctProfile.DuctProfile_Circle</c>.
        /// Во втором случае, возвращает <c>DuctProfile.DuctProfile_Rectangular</c>
        /// </summary>
        /// <param name="app">Renga.IApplication</param>
        /// <param name="duct">Renga.IModelObject Воздуховода</param>
        /// <param name="ductDimension">Выходной параметр - класс,
        /// экземпляр которого содержит параметры сечения Воздуховода</param>
        /// <returns>Профиль Воздуховода</returns>
        public static DuctProfile DuctType(IApplication app, IModelObject duct, out IDimension ductDimension)
        {
            ductDimension = null;
            var styleId = duct.GetParameters().Get(Parameters.DuctStyleId).GetIntValue();
            var style = app.Project.DuctStyles.GetById(styleId) as IParameterContainer;
            var diameterParam = style.Get(Parameters.NominalDuctDiameter);
            double diameter, width, height;

            // Diameter is checked first, so a style that has both a diameter and height/width is
            // reported as round. A style with neither, or with only one of height and width,
            // throws.
            if (diameterParam.HasValue)
            {
                diameter = diameterParam.GetDoubleValue();

                ductDimension = new CircleDimension(diameter);

                return DuctProfile.DuctProfile_Circle;

            }

            var heightParam = style.Get(Parameters.DuctHeight);
            var widthParam = style.Get(Parameters.DuctWidth);

            if (heightParam.HasValue && widthParam.HasValue)
            {
                height = heightParam.GetDoubleValue();
                width = widthParam.GetDoubleValue();

                ductDimension = new RectDimension(height, width);

                return DuctProfile.DuctProfile_Rectangular;
            }

            throw new Exception("Ошибка при получении параметров воздуховода");
        }

        /// <summary>
        /// Вычисляет площадь Круглого Воздуховода
        /// </summary>
        /// <param name="ductDiameter">Диаметр Круглого Воздуховода</param>
        /// <returns>Площадь Круглого Воздуховода</returns>
        public static double CalculateCircleDuctSquare(double ductDiameter)
        {
            // Diameter is in millimetres and the result in square metres: 200 mm gives π/4 × 0.2²
            // ≈ 0.0314 m².
            return Math.PI / 4 * Math.Pow(ductDiameter / 1000, 2);
        }

        /// <summary>
        /// Вычисляет площадь Прямоугольного Воздуховода
        /// </summary>
        /// <param name="ductHeight">Высота Прямоугольного Воздуховода</param>
        /// <param name="ductWidth">Ширина Прямоугольного Воздуховода</param>
        /// <returns>Площадь Прямоугольного Воздуховода</returns>
        public static double CalculateRectDuctSquare(double ductHeight, double ductWidth)
        {
            // Sides are in millimetres and the result in square metres: 500 × 300 mm gives 0.15
            // m². The speed below divides 1800 m³/h by 3600 and by 0.15 m², giving about 3.33 m/s;
            // a zero area divides by zero and yields infinity or NaN, not an exception.
            return ductWidth * ductHeight * Math.Pow(10, -6);
        }

        /// <summary>
        /// Вычислить скорость Воздуховода
        /// </summary>
        /// <param name="consumption">Расход Воздуховода</param>
        /// <param name="square">Площадь сечения Воздуховода</param>
        /// <returns>Скорость Воздуховода</returns>
        public static double CalculateDuctSpeed(double consumption, double square)
        {
            // Перевод расхода из м³/ч в м³/с
            return consumption / 3600 / square;
        }

        /// <summary>
        /// Получить расход Воздуховода
        /// </summary>
        /// <param name="duct">Renga.IModelObject Воздуховода</param>
        /// <returns>Расход на данном Воздуховоде</returns>
        public static double GetDuctConsumption(IModelObject duct)
        {
            return duct.GetProperties().Get(Modules.ConsumptionsSumming.Properties.Consumption.Guid).GetDoubleValue();
        }

        public static Vector2D VectorFromAngle(double angleDeg)
        {
            // The angle is measured from the +Y axis toward +X: 0° gives (0, 1), 90° gives (1, 0).
            // The result is always a unit vector.
            var angleRad = angleDeg * Math.PI / 180.0;
            var dx = Math.Sin(angleRad);
            var dy = Math.Cos(angleRad);
            return new Vector2D { X = dx, Y = dy };
        }

        /// <summary>
        /// The coordinate differences are returned as well, for callers that need the direction.
        /// </summary>
        public static double Distance(Point2D begin, Point2D end, out double dx, out double dy)
        {
            dx = end.X - begin.X;
            dy = end.Y - begin.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Метод, определяющий, что одна кривая лежит на другой кривой с учётом погрешности,
        /// это относится только к линейным сегментам,
        /// поэтому предполагается, что curveForCheck это линейная компонента полигональной кривой, а curve - аркегон
        /// </summary>
        /// <param name="curveForCheck"> Линейная компонента полигональной кривой для проверки нахожденния на аркгоне</param>
        /// <param name="curve">Кривая, для проверки, распологается ли на ней другая кривая</param>
        /// <param name="eps">Погрешность</param>
        /// <returns>Распологаетсья ли curveForCheck на curve в пределах погрешности</returns>
        public static bool IsCurveOnCurve(ICurve2D curveForCheck, ICurve2D curve, double eps)
        {
            // For a polycurve the result is true as soon as any one segment lies on the curve, not
            // all of them. Nested polycurves are handled by the recursion.
            if (curveForCheck.Curve2DType == Curve2DType.PolyCurve2D)
            {
                var polyCurve = curveForCheck as IPolyCurve2D;
                for (int i = 0; i < polyCurve.GetSegmentCount(); i++)
                {
                    if (IsCurveOnCurve(polyCurve.GetSegment(i), curve, eps))
                        return true;
                }
                return false;
            }
            var t1 = curveForCheck.MinParameter;
            var t2 = curveForCheck.MaxParameter;
            var n = GetNumberOfPoints(curveForCheck);
            for (int i = 0; i <= n; ++i)
            {
                // n intervals give n + 1 samples, both ends included; a line (n = 2) is checked at
                // its start, middle and end. Only these samples are tested, not the stretches
                // between them.
                var t = t1 + (t2 - t1) * i / n;
                var pt = curveForCheck.GetPointOn(t);

                // Each sample is projected onto the curve and measured to that projected point;
                // one sample farther than eps fails the whole check.
                var t0 = curve.PointProjection(pt);
                var pt0 = curve.GetPointOn(t0);

                double dx, dy;
                var dist = Distance(pt, pt0, out dx, out dy);

                if (dist > eps)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Получить количество точек необходимых для разбиения для проверки кривой 
        /// </summary>
        /// <param name="curve">Кривая</param>
        /// <returns>Количество точек нежжно для проверки кривой за вычетом одного</returns>
        private static int GetNumberOfPoints(ICurve2D curve)
        {
            // The value is a count of intervals, not points; the caller takes one more sample than
            // returned.
            switch (curve.Curve2DType)
            {
                // Линия требует минимум двух точек
                case Curve2DType.Line2D: return 2;
                // В случае круговой кривой, разбиваем её на достаточно много точек,
                // 36 точек разбиения даст 360 / 36 = 10 градусов - разница с центром оказывается меньше одного градуса
                case Curve2DType.Arc2D : return 36;
                default: return 20;
            }
        }

        /// <summary>
        /// Получить абсолютную высоту низа Элемента
        /// </summary>
        /// <param name="obj">Элемент</param>
        /// <param name="modelObjectCollection">Все объекты модели</param>
        /// <returns>Абсолютная высота</returns>
        public static double GetGlobalBottomZ(IModelObject obj, IModelObjectCollection modelObjectCollection)
        {
            // The object's level must be an ILevel and the object itself an ILevelObject;
            // otherwise the as-casts give null and the next access throws NullReferenceException.
            var levelID = obj.GetParameters().Get(Parameters.LevelId).GetIntValue();
            var levelElevation = (modelObjectCollection.GetById(levelID) as ILevel).Elevation;
            var levelHeight = (obj as ILevelObject).ElevationAboveLevel;

            // Absolute bottom is level elevation plus elevation above level: 3000 + 2500 gives
            // 5500.
            return levelElevation + levelHeight;
        }

        /// <summary>
        /// Получить абольютную высоту верха Элемента
        /// </summary>
        /// <param name="obj">Элемент</param>
        /// <param name="modelObjectCollection">Все объекты модели</param>
        /// <param name="heightParam">Guid высоты Элемента</param>
        /// <returns>Абсолютная высота</returns>
        public static double GetGlobalTopZ(IModelObject obj, IModelObjectCollection modelObjectCollection, Guid heightParam)
        {
            var ductHeight = obj.GetParameters().Get(heightParam).GetDoubleValue();
            // Top is bottom plus the height parameter the caller names: 5500 + 400 gives 5900.
            return GetGlobalBottomZ(obj, modelObjectCollection) + ductHeight;
        }

        /// <summary>
        /// This is a struct, but copies still share the same adjacency dictionary.
        /// </summary>
        internal struct CorrectSystem
        {
            public Dictionary<RoutePoint, List<RoutePoint>> CorrectSystemAdjacencyList;
            public RoutePoint RootPoint;
            // Кэшируем индекс системы в проекте для оптимизации кода
            public int SystemIndex;

            /// <summary>
            /// Deconstruction yields only the adjacency list and root point; SystemIndex has to be
            /// read from the field.
            /// </summary>
            public void Deconstruct(out Dictionary<RoutePoint, List<RoutePoint>> correctSystemAdjacencyList, out RoutePoint rootPoint)
            {
                correctSystemAdjacencyList = this.CorrectSystemAdjacencyList;
                rootPoint = this.RootPoint;
            }
        }

        public static readonly int NoneStyleId = 0;
    }
}
