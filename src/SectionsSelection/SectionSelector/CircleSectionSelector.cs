/*
 * Picks a round duct diameter for one duct from a fixed list of sizes, given the previous duct's
 * section and limits on speed and diameter. Select first pairs each listed diameter with the speed
 * it gives at the current duct's flow. It then keeps the previous diameter or narrows it toward
 * the average speed. With no round previous section, it takes the fit to the maximum speed capped
 * at the maximum diameter. Every answer is read back from that table by GetTableEntry, so it
 * carries both the size and its speed.
 */
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;
using Renga;
using System.Collections.Generic;
using System.Linq;

namespace TalbeTra.Modules.SectionsSelection.SectionSelector
{
    class CircleSectionSelector
    {
        /// <summary>
        /// Listed from largest to smallest; the helpers below rely on this order, since the first
        /// entry is returned when no diameter meets a speed limit.
        /// </summary>
        public static List<int> Diameters = new List<int> { 2000, 1800, 1600, 1400, 1250, 1120, 1000, 900, 800, 710, 630, 560, 500, 450, 400, 355, 315, 250, 200, 160, 125, 100};
        IApplication m_app;

        private readonly double m_maxSpeed;
        private readonly double m_averageSpeed;
        private readonly double m_maxDiameter;

        public CircleSectionSelector(IApplication app, double maxSpeed, double averageSpeed, double maxDiameter)
        {
            m_app = app;
            m_maxSpeed = maxSpeed;
            m_averageSpeed = averageSpeed;
            m_maxDiameter = maxDiameter;
        }

        /// <summary>
        /// One entry per listed diameter in the same order, each with the speed Utils computes for
        /// the given flow through that diameter's circle area.
        /// </summary>
        private static List<(int, double)> GetDiameterBySpeedTable(double ductConsumption)
        {
            var diameterBySpeedTable = new List<(int, double)>();
            foreach (var diameter in Diameters)
            {
                var area = Utils.CalculateCircleDuctSquare(diameter);
                var speed = Utils.CalculateDuctSpeed(ductConsumption, area);
                diameterBySpeedTable.Add((diameter, speed));
            }
            return diameterBySpeedTable;
        }

        /// <summary>
        /// Among entries at or below the speed, returns the one with the highest speed; with none,
        /// falls back to the first entry, 2000.
        /// </summary>
        private static double FindNearestLessDiameterToSpeed(List<(int, double)> diameterBySpeedTable, double speed)
        {
            var lessEntries = diameterBySpeedTable.Where(x => x.Item2 <= speed).ToList();

            if (lessEntries.Count == 0) return diameterBySpeedTable.First().Item1;

            return lessEntries.OrderByDescending(x => x.Item2).First().Item1;
        }

        /// <exception cref="System.Exception"></exception>
        private static (CircleDimension, double) GetTableEntry(List<(int, double)> table, double requiredDiameter)
        {
            // Throws when the diameter is not a listed size, for example a maximum diameter of
            // 1300, which the list lacks.
            if (!table.Select(x => x.Item1).Contains((int)requiredDiameter)) throw new System.Exception($"В таблице не найден диаметр {requiredDiameter}");

            var (diameter, speed) = table.Find(x => x.Item1 == requiredDiameter);

            return (new CircleDimension(diameter), speed);
        }

        public (IDimension, double) Select(Renga.IModelObject currentDuct, IDimension prevDuctDimension)
        {
            var DiameterBySpeedTable = GetDiameterBySpeedTable(Utils.GetDuctConsumption(currentDuct));

            if (prevDuctDimension != null && prevDuctDimension is CircleDimension prevDuctCircleDimension)
            {
                double prevDuctSpeed = GetTableEntry(DiameterBySpeedTable, prevDuctCircleDimension.Diameter).Item2;
                // The previous diameter is kept while its speed here lies in the band from 85% of
                // the average speed to the maximum; with an average of 5 that band starts at 4.25.
                if (0.85 * m_averageSpeed <= prevDuctSpeed && prevDuctSpeed <= m_maxSpeed)
                {
                    return GetTableEntry(DiameterBySpeedTable, prevDuctCircleDimension.Diameter);
                }
                double nearestLessToAverageSpeedDiameter = FindNearestLessDiameterToSpeed(DiameterBySpeedTable, m_averageSpeed);
                // Otherwise the smallest of the previous diameter, the maximum diameter and the
                // average-speed fit is taken, so the section never grows past the previous duct,
                // unless the previous one is too small for this flow's maximum speed.
                double diameter = (new double[] { prevDuctSpeed <= m_maxSpeed ? prevDuctCircleDimension.Diameter : m_maxDiameter, m_maxDiameter, nearestLessToAverageSpeedDiameter}).Min();
                return GetTableEntry(DiameterBySpeedTable, diameter);
            }
            // No round previous section: fit to the maximum speed, then cap at the maximum
            // diameter.
            double nearestToMaxSpeedDiameter = FindNearestLessDiameterToSpeed(DiameterBySpeedTable, m_maxSpeed);
            double resultDiameter = nearestToMaxSpeedDiameter > m_maxDiameter ? m_maxDiameter : nearestToMaxSpeedDiameter;
            return GetTableEntry(DiameterBySpeedTable, resultDiameter);
        }
    }
}
