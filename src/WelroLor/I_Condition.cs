/*
 * Condition contract whose Evaluate call returns a bool result.
 */
namespace WelroLor
{
	public interface I_Condition
	{
		bool Evaluate();
	}
}
