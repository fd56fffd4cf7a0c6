/*
 * Kinds of entry; None is zero, so it is the enum's default value.
 */
namespace TalbeTra.Modules.ParameterReplacer
{
	public enum EntryType
	{
		None = 0,
		Defeault = 1,
		Property = 2,
		Quantity = 3,
	}
}
