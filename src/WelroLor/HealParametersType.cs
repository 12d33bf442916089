/*
 * Relative starts at 1 and Fixed is 2, so a zero-initialized value matches neither member.
 */
namespace WelroLor
{
	public enum HealParametersType
	{
		Relative = 1,
		Fixed
	}
}
