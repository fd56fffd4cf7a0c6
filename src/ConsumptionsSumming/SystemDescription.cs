/*
 * Pairs a name with an optional color; the alias picks Renga.Color over System.Drawing.Color.
 */
using Renga;
using System.Drawing;
using Color = Renga.Color;

namespace TalbeTra.Modules.ConsumptionsSumming
{
	public struct SystemDescription
	{
		public string Name;
		public Color? Color;
	}
}
