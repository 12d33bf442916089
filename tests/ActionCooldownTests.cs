/*
 * Checks that a skill's cooldown counts up from zero to full progress and is clamped at both ends,
 * and that every cooldown change reaches a registered watcher. A helper builds an action from data
 * with a target form, a heal effect and a chosen cooldown type and length. The test also checks
 * that an action with no cooldown type never enters cooldown.
 */
using UnityEngine;
using WelroLor;
using Xunit;

[Collection("Engine")]
public class ActionCooldownTests
{
    static MightyAction Action(CooldownType type, float cooldown)
    {
        var data = ScriptableObject.CreateInstance<MightyActionData>();
        data.m_form = ScriptableObject.CreateInstance<TargetForm>();
        data.m_effect = ScriptableObject.CreateInstance<HealEffect>();
        data.m_cooldownType = type;
        data.m_cooldownValue = cooldown;
        return new MightyAction(data);
    }

    [Fact]
    public void ASkillCoolsDownFromItsFullValueByTimeOrShareAndNeverBelowZero()
    {
        TestSetup.FreshPlayer();
        MightyAction skill = Action(CooldownType.Timer, 8f);
        int changes = 0;
        // Counts every progress notification, so the total at the end shows how many calls
        // reported a change.
        skill.RegisterActionCooldownProgressWatcher(() => changes++);
        Assert.False(skill.IsInCooldown());

        skill.StartCooldown();
        Assert.True(skill.IsInCooldown());
        Assert.Equal(0f, skill.GetCooldownProgress());
        Assert.False(skill.DecreaseCooldown(2f));
        // Two of the eight seconds have passed, so progress is 2 / 8 = 0.25.
        Assert.Equal(0.25f, skill.GetCooldownProgress());
        // With the flag set, the value is a share of the full cooldown: 0.25 + 0.5 = 0.75. Without
        // the flag it is in seconds, and -20 seconds clamps progress to 0.
        Assert.False(skill.ModifyCooldown(0.5f, true));
        Assert.Equal(0.75f, skill.GetCooldownProgress());
        Assert.False(skill.ModifyCooldown(-20f, false));
        Assert.Equal(0f, skill.GetCooldownProgress());
        // Only the call that finishes the cooldown returns true, and progress stops at 1.
        Assert.True(skill.DecreaseCooldown(100f));
        Assert.Equal(1f, skill.GetCooldownProgress());
        skill.StartCooldown();
        skill.ResetCooldown();
        Assert.False(skill.IsInCooldown());
        // Seven changes, one for each of the two starts, two decreases, two modifies and the
        // reset.
        Assert.Equal(7, changes);

        // A None cooldown type ignores StartCooldown and always reports full progress.
        MightyAction attack = Action(CooldownType.None, 3f);
        attack.StartCooldown();
        Assert.False(attack.IsInCooldown());
        Assert.Equal(1f, attack.GetCooldownProgress());
    }
}
