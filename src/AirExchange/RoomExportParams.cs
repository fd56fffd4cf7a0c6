/*
 * Plain value record of a room's identity, level, numbering and measured sizes.
 */
using System;

namespace TalbeTra.Modules.AirExchange
{
	struct RoomExportParams
	{
		public Guid Guid;
		public string LevelName, Number, Name;
		public double Area, Height, Volume;
		public string BlockNumber;
	}
}
