/*
 * Value record of a window's style, size, orientation and depth; only StyleLiningDepth can be
 * null.
 */
using System;

namespace TalbeTra.Modules.HeatInflows
{
	struct WindowExportParams
	{
		public string StyleName;
		public Guid StyleGuid;
		public double Height, Width, KPP;
		public string Orientation;
		public double Depth;
		public double? StyleLiningDepth;
		public string DoubleGlazing;
		public Guid Guid;
	}

}
