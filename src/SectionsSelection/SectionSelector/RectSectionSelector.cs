/*
 * Chooses a rectangular duct section for one duct from a generated grid of height and width pairs,
 * given the previous duct's section, speed limits and a maximum section. Each Select builds the
 * grid with speeds for the current duct's flow and refreshes the speeds of custom sizes kept from
 * earlier calls. It reads its answer back through GetTableEntry, which looks in the custom list
 * before the grid. A rectangular previous section is kept when its speed is within the allowed
 * band and otherwise shrunk toward the average speed. Without one, the fit to the maximum speed is
 * limited to the maximum section, computing the missing side where only one side exceeds it. Sizes
 * off the grid are added to the custom list before lookup, so the lookup finds them.
 */
using Renga;
using System.Collections.Generic;
using System.Linq;
using TalbeTra.Modules.DuctFittingsUpdating.Dimension;


namespace TalbeTra.Modules.SectionsSelection.SectionSelector
{
    class RectSectionSelector
    {
        private IApplication m_app;

        private readonly double m_maxSpeed;
        private readonly double m_averageSpeed;

        private readonly static int StartDimension = 100;
        private readonly static int EndDimension = 2000;
        private readonly static int Step = 50;
        /// <summary>
        /// The range starts at 100 / 50 = 2 and has 1900 / 50 + 1 = 39 values, giving widths 100,
        /// 150, ... 2000.
        /// </summary>
        private readonly static List<int> Widths = (from i in Enumerable.Range(StartDimension / Step, (EndDimension - StartDimension) / Step + 1) select i * Step).ToList();
        /// <summary>
        /// Caps width divided by height; with width 500 the height 100 (ratio 5) is skipped and
        /// heights start at 150.
        /// </summary>
        private readonly static int WidthToHeightMaxRatio = 4;

        private readonly RectDimension m_maxDimension;

        /// <summary>
        /// Sizes outside the generated grid that were built from the limits; this list is kept
        /// across Select calls, and each call sets its speeds for that call's flow.
        /// </summary>
        private List<(RectDimension, double)> m_customDimensionBySpeedTable = new List<(RectDimension, double)>();

        public RectSectionSelector(IApplication app, double maxSpeed, double averageSpeed, double maxHeight, double maxWidth)
        {
            m_app = app;
            m_maxSpeed = maxSpeed;
            m_averageSpeed = averageSpeed;
            m_maxDimension = new RectDimension(maxHeight, maxWidth);
        }

        private static List<(RectDimension, double)> GetDimensionBySpeedTable(double ductConsumption)
        {
            var dimensionBySpeedTable = new List<(RectDimension, double)>();
            foreach (var dimension in Widths)
            {
                // Heights run from 100 up to the width itself, so every grid entry has height no
                // greater than width.
                for (int height = StartDimension; height <= dimension; height += Step)
                {
                    if ((double)dimension / height > WidthToHeightMaxRatio) continue;
                    var rectDim = new RectDimension(height, dimension);
                    var area = Utils.CalculateRectDuctSquare(height, dimension);
                    var speed = Utils.CalculateDuctSpeed(ductConsumption, area);
                    dimensionBySpeedTable.Add((rectDim, speed));
                }
            }
            // Largest hydraulic diameter first, so First() on this table or on a filtered copy of
            // it yields the biggest section.
            return dimensionBySpeedTable.OrderByDescending(item => item.Item1.HydraulicDiameter).ToList();
        }
        private static RectDimension FindNearestLessDimensionToSpeed(List<(RectDimension, double)> dimensionBySpeedTable, double speed)
        {
            var lessEntries = dimensionBySpeedTable.Where(x => x.Item2 <= speed).ToList();

            // No entry at or below the speed: the first entry, the one with the largest hydraulic
            // diameter, is returned.
            if (lessEntries.Count == 0) return dimensionBySpeedTable.First().Item1;

            var nearestLessEntryToSpeed = lessEntries.OrderByDescending(x => x.Item2).First();

            var hasEqualSpeedEntries = lessEntries.Where(x => x.Item2 == nearestLessEntryToSpeed.Item2).Select(x => x.Item1);

            // если таких размеров больше 1, выбираем размер с наибольшим гидравлическим диаметром
            if (hasEqualSpeedEntries.Count() != 1)
            {
                return hasEqualSpeedEntries.OrderByDescending(d => d.HydraulicDiameter).First();
            }
            else
            {
                return nearestLessEntryToSpeed.Item1;
            }
        }

        /// <summary>
        /// Finds the other side of a section that carries the flow at the average speed: divides
        /// the flow by 3600 and the average speed, multiplies by 10^6, divides by the known side
        /// and rounds to a multiple of Step. Flow 3600, average speed 4 and known side 500 give 1 /
        /// 4 * 10^6 = 250000, then 500, then 10 steps, so 500.
        /// </summary>
        private int CalculateUnknownSize(double ductConsumption, double knownSize)
        {
            var unknownSize = System.Math.Round(ductConsumption / 3600 / m_averageSpeed * System.Math.Pow(10, 6) / knownSize / Step) * Step;
            return (int)unknownSize;
        }

        /// <summary>
        /// Matches by EqualSizes rather than by reference, so a newly built RectDimension finds an
        /// equal entry.
        /// </summary>
        private static bool TableContainsDimension(List<(RectDimension, double)> table, RectDimension dimension)
        {
            foreach (var dim in table.Select(x => x.Item1))
            {
                if (dim.EqualSizes(dimension)) return true;
            }

            return false;
        }

        private void AddEntryToCustomDimensionsTable(RectDimension dimension, double ductConsumption)
        {
            // A size already in the custom list is not added again, so its entry keeps the speed
            // set at the start of the current Select.
            if (TableContainsDimension(m_customDimensionBySpeedTable, dimension)) return;

            var area = Utils.CalculateRectDuctSquare(dimension.Height, dimension.Width);
            var speed = Utils.CalculateDuctSpeed(ductConsumption, area);
            m_customDimensionBySpeedTable.Add((dimension, speed));
        }

        /// <exception cref="System.Exception"></exception>
        private (RectDimension, double) GetTableEntry(List<(RectDimension, double)> table, RectDimension requiredDimension)
        {
            // The custom list takes precedence; only a size absent from both lists throws.
            if (TableContainsDimension(m_customDimensionBySpeedTable, requiredDimension))
            {
                return m_customDimensionBySpeedTable.Find(x => x.Item1.EqualSizes(requiredDimension));
            }
            if (!TableContainsDimension(table, requiredDimension)) throw new System.Exception($"В таблице не найден размер {requiredDimension}");

            return table.Find(x => x.Item1.EqualSizes(requiredDimension));
        }

        public (IDimension, double) Select(Renga.IModelObject currentDuct, IDimension prevDuctDimension)
        {
            double ductConsumption = Utils.GetDuctConsumption(currentDuct);
            var dimensionBySpeedTable = GetDimensionBySpeedTable(ductConsumption);
            // Custom sizes take this duct's flow, as the generated grid does.
            m_customDimensionBySpeedTable = m_customDimensionBySpeedTable
                .Select(x => (x.Item1, Utils.CalculateDuctSpeed(ductConsumption, Utils.CalculateRectDuctSquare(x.Item1.Height, x.Item1.Width)))).ToList();

            if (prevDuctDimension != null && prevDuctDimension is RectDimension prevDuctRectDimension)
            {
                double prevDuctSpeed = GetTableEntry(dimensionBySpeedTable, prevDuctRectDimension).Item2;
                
                // Same band as for round ducts: from 85% of the average speed up to the maximum
                // speed.
                if (0.85 * m_averageSpeed <= prevDuctSpeed && prevDuctSpeed <= m_maxSpeed)
                {
                    return GetTableEntry(dimensionBySpeedTable, prevDuctRectDimension);
                }

                // Resolves the average-speed fit to its table entry to get the exact speed used by
                // the filter below.
                var nearestLessEntryToAverageSpeed = GetTableEntry(dimensionBySpeedTable, FindNearestLessDimensionToSpeed(dimensionBySpeedTable, m_averageSpeed));

                // Candidates share that speed exactly and fit within the previous section on both
                // sides; ties go to the largest hydraulic diameter.
                var possibleDimensions = (from x in dimensionBySpeedTable
                                          where x.Item2 == nearestLessEntryToAverageSpeed.Item2
                                          where x.Item1.Height <= prevDuctRectDimension.Height && x.Item1.Width <= prevDuctRectDimension.Width  // размеры не больше предыдущих
                                          select x).OrderByDescending(x => x.Item1.HydraulicDiameter);

                RectDimension targetDimension = prevDuctRectDimension;

                // Without a candidate the previous section remains the target.
                if (possibleDimensions.Count() != 0)
                {
                    targetDimension = possibleDimensions.First().Item1;
                }

                // Of the previous, the maximum and the candidate section, the one with the
                // smallest hydraulic diameter is used, added as a custom size when it is off the
                // grid.
                RectDimension dimension = (new RectDimension[] { prevDuctRectDimension, m_maxDimension, targetDimension }).OrderBy(d => d.HydraulicDiameter).First(); 
                // The chosen section may be the maximum section or an off-grid previous one, so it
                // is added to the custom list before lookup.
                if (!TableContainsDimension(dimensionBySpeedTable, dimension))
                    AddEntryToCustomDimensionsTable(dimension, ductConsumption);
                return GetTableEntry(dimensionBySpeedTable, dimension);
            }
            else 
            {
                // Fit to the maximum speed; the branches below compare it side by side with the
                // maximum section.
                RectDimension nearestLessToMaxSpeedDimension = FindNearestLessDimensionToSpeed(dimensionBySpeedTable, m_maxSpeed);

                // Both sides too large: the maximum section itself is used.
                if (nearestLessToMaxSpeedDimension.Height > m_maxDimension.Height && nearestLessToMaxSpeedDimension.Width > m_maxDimension.Width)
                {
                    if (!TableContainsDimension(dimensionBySpeedTable, m_maxDimension))
                    {
                        AddEntryToCustomDimensionsTable(m_maxDimension, ductConsumption);
                    }
                    return GetTableEntry(dimensionBySpeedTable, m_maxDimension);
                }
                else if (nearestLessToMaxSpeedDimension.Height > m_maxDimension.Height && nearestLessToMaxSpeedDimension.Width <= m_maxDimension.Width)
                {
                    double height = m_maxDimension.Height;
                    var unknownDimension = CalculateUnknownSize(ductConsumption, height);
                    double width = unknownDimension > m_maxDimension.Width ? m_maxDimension.Width : unknownDimension;
                    var dim = new RectDimension(height, width);
                    if (!TableContainsDimension(dimensionBySpeedTable, dim))
                    {
                        AddEntryToCustomDimensionsTable(dim, ductConsumption);
                    }
                    return GetTableEntry(dimensionBySpeedTable, dim);
                }
                else if (nearestLessToMaxSpeedDimension.Width > m_maxDimension.Width && nearestLessToMaxSpeedDimension.Height <= m_maxDimension.Height)
                {
                    double width = m_maxDimension.Width;
                    var unknownDimension = CalculateUnknownSize(ductConsumption, width);
                    double height = unknownDimension > m_maxDimension.Height ? m_maxDimension.Height : unknownDimension;
                    var dim = new RectDimension(height, width);
                    if (!TableContainsDimension(dimensionBySpeedTable, dim))
                    {
                        AddEntryToCustomDimensionsTable(dim, ductConsumption);
                    }
                    return GetTableEntry(dimensionBySpeedTable, dim);
                }
                else
                {
                    // Within the maximum section on both sides, the grid entry is used as found.
                    return GetTableEntry(dimensionBySpeedTable, nearestLessToMaxSpeedDimension);
                }
            }
        }
    }
}
