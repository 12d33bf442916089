namespace WelroLor
{
    using UnityEngine;

    /// <summary>
    /// This effect add a cooldown fill % to the cooldown component.
    /// </summary>
    public class AffixEffect_ReduceCooldownOnNextSkill : BaseAffixEffect
    {
        [Range(1f, 100f)]
        public int CooldownFill = 20;

        public override float DurationRatio
        {
            get { return 0f; }
            set { }
        }

        public override float PowerRatio
        {
            get { return CooldownFill * 0.01f; }
            // Truncates: a ratio of 0.255 becomes 25.
            set { CooldownFill = (int)(value * 100f); }
        }

        public override float RangeRatio
        {
            get { return 0f; }
            set {}
        }

        public override void StartAffixEffect(IBaseAffixEventReport report)
        {
            // If already has an event of this type in queue, do not add another one
            if (report.Player.CharacterConsumableEventsComponent.AnyConsumableEventData(CharacterConsumableEventType.StartActionCooldown))
                return;

            // Create the event data
            CharacterConsumableEventData_StartActionCooldown eventData = new CharacterConsumableEventData_StartActionCooldown(CooldownFill * 0.01f);
            // Set it in the event queue
            report.Player.CharacterConsumableEventsComponent.PushConsumableEventData(CharacterConsumableEventType.StartActionCooldown, eventData);
        }
    }
}
