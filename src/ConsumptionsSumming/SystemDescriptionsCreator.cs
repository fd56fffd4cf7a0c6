/*
 * Turns groups of connected routes into system descriptions, one per input group and in the same
 * order. For each group it reads the system style of every route. If all routes share one style,
 * that style's name and color are used; otherwise a fixed unknown-system name is used with no
 * color. Names pass through a counter held by the instance, so repeated names stay distinct,
 * including across separate calls to Create.
 */
using System.Collections.Generic;
using System.Linq;

namespace TalbeTra.Modules.ConsumptionsSumming
{
    internal class SystemDescriptionsCreator
    {
        private Renga.IApplication m_app;
        private readonly string m_unknownSystemName = "Неизвестная система";
        /// <summary>
        /// Maps each base name to how many times it has been repeated. A value of 0 means it has
        /// been returned once.
        /// </summary>
        private Dictionary<string, int> m_systemStyleNamesCounter = new Dictionary<string, int>();

        public SystemDescriptionsCreator(ref Renga.IApplication app)
        {
            m_app = app;
        }

        public List<SystemDescription> Create(List<(HashSet<int> objects, HashSet<int> connectedRoutes)> objectsOnConnectedRoutesAndConnectedRoutes)
        {
            var result = new List<SystemDescription>();

            var objectCollection = Utils.getCurrentModel(m_app).GetObjects();
            var ObjectsAndIndexes = objectsOnConnectedRoutesAndConnectedRoutes.Select((v, i) => (i, v));

            foreach (var objectsAndConnectedRoutesWithIndex in ObjectsAndIndexes)
            {
                var connectedRoutes = objectsAndConnectedRoutesWithIndex.v.connectedRoutes;

                // This query is lazy, so it is evaluated again by both Distinct().Count() and
                // First().
                var systemStyleIds = connectedRoutes.Select(id => objectCollection.GetById(id))
                    .Select(obj => obj as Renga.IRouteParams)
                    .Select(routeParams => routeParams.SystemStyleId);

                // An empty route set gives a distinct count of 0 and falls to the unknown-system
                // branch, as do routes with mixed styles.
                if (systemStyleIds.Distinct().Count() == 1)
                {
                    var systemStyleId = systemStyleIds.First();
                    Renga.ISystemStyle system = m_app.Project.SystemStyleManager.GetSystemStyle(systemStyleId);
                    string originalName = system.Name;
                    Renga.Color systemColor = system.Color;


                    // Формируем разделитель потоков как имя потока с инкрементируемым счетчиком
                    result.Add(new SystemDescription
                    {
                        Name = GetSystemStyleNameWithCounter(originalName),
                        Color = systemColor
                    });
                }
                else
                {
                    result.Add(new SystemDescription
                    {
                        Name = GetSystemStyleNameWithCounter(m_unknownSystemName),
                        Color = null
                    });
                }

            }

            return result;
        }

        /// <summary>
        /// The first request for a name returns it unchanged, and later requests append the count.
        /// For example, A, A, A gives A, then A (1), then A (2).
        /// </summary>
        private string GetSystemStyleNameWithCounter(string systemStyleName)
        {
            if (!m_systemStyleNamesCounter.ContainsKey(systemStyleName))
            {
                m_systemStyleNamesCounter[systemStyleName] = 0;
                return systemStyleName;
            }
            else
            {
                m_systemStyleNamesCounter[systemStyleName] += 1;
                return $"{systemStyleName} ({m_systemStyleNamesCounter[systemStyleName]})";
            }
        }
    }
}
