/*
 * Value record of per-room input keyed by Guid, whose nullable numbers keep an absent value
 * distinct from zero.
 */
using System;

namespace TalbeTra.Modules.AirExchange
{
	struct RoomImportParams
	{
		public Guid Guid;
		public string Block;
		public double? Volume;
		public int? PeopleCount;
		public double? MultiplicityInflow;
		public double? MultiplicityExhaust;
		public double? FlowInflow;
		public double? FlowExhaust;
		public double? FlowMoInflow;
		public double? FlowMoExhaust;
		public string SysInflow, SysExhaust, SysMoInflow, SysMoExhaust, Note;
	}
}
