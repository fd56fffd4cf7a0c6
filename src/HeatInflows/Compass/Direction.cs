/*
 * Eight compass directions listed clockwise from North, so their underlying values run 0 to 7.
 */
namespace TalbeTra.Modules.HeatInflows.Compass
{
	public enum Direction
	{
		North,
		NorthEast,
		East,
		SouthEast,
		South,
		SouthWest,
		West,
		NorthWest
	}
}
