/*
 * Action kinds that can be prepared: BasicAttack, Skill or Teleport.
 */
namespace WelroLor
{
	public enum PrepareActionType
	{
		BasicAttack,
		Skill,
		Teleport
	}
}
