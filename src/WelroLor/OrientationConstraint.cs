/*
 * The directions are distinct powers of two, so North and East OR together to 3 without clashing
 * with any single direction.
 */
namespace WelroLor
{
	public enum OrientationConstraint
	{
		NoConstraint = 0,
		North = 1,
		East = 2,
		South = 4,
		West = 8
	}
}
