/*
 * Value types that tell affix conditions and effects what happened. Each carries the activating
 * event and the player, plus either an enemy, the name of the skill used, or a collected drop. All
 * are set only by their constructors. Only the enemy report implements IAffixEventReportWithEnemy,
 * which the enemy-based condition and effect require.
 */
namespace WelroLor
{
    /// <summary>
    /// Used to report a base affix event : Has the type and the player
    /// </summary>
    public struct AffixEventReport_Base : IBaseAffixEventReport
    {
        AffixActivationEvent m_event;
        GameCharacter m_player;

        public AffixEventReport_Base(AffixActivationEvent affixEvent, GameCharacter player)
        {
            m_event = affixEvent;
            m_player = player;
        }

        /// <summary>
        /// These are explicit implementations, so a variable typed as the struct cannot read Event
        /// or Player. It must be cast to the interface, which boxes the struct.
        /// </summary>
        AffixActivationEvent IBaseAffixEventReport.Event
        {
            get { return m_event; }
        }

        GameCharacter IBaseAffixEventReport.Player
        {
            get { return m_player; }
        }
    }

    /// <summary>
    /// Used to report an base affix event : Has the type, the player and the enemy
    /// </summary>
    public struct AffixEventReport_WithEnemy : IAffixEventReportWithEnemy
    {
        AffixActivationEvent m_event;
        GameCharacter m_player;
        GameCharacter m_enemy;

        public AffixEventReport_WithEnemy(AffixActivationEvent affixEvent, GameCharacter player, GameCharacter enemy)
        {
            m_event = affixEvent;
            m_player = player;
            m_enemy = enemy;
        }

        AffixActivationEvent IBaseAffixEventReport.Event
        {
            get { return m_event; }
        }

        GameCharacter IBaseAffixEventReport.Player
        {
            get { return m_player; }
        }

        /// <summary>
        /// AffixCondition_isEnemyAfflicted and AffixEffect_ActionOnEnemy read this after casting
        /// the report.
        /// </summary>
        GameCharacter IAffixEventReportWithEnemy.Enemy
        {
            get { return m_enemy; }
        }
    }

    //--------------------------------------------------------------------------
    //
    // Special reports

    public struct AffixEventReport_OnSkillUsed : IBaseAffixEventReport
    {
        AffixActivationEvent m_event;
        GameCharacter m_player;
        string m_skillUsed;

        public AffixEventReport_OnSkillUsed(AffixActivationEvent affixEvent, GameCharacter player, string skillUsed)
        {
            m_event = affixEvent;
            m_player = player;
            m_skillUsed = skillUsed;
        }

        GameCharacter IBaseAffixEventReport.Player
        {
            get { return m_player; }
        }

        AffixActivationEvent IBaseAffixEventReport.Event
        {
            get { return m_event; }
        }

        /// <summary>
        /// SkillUsed is a public member of the struct and belongs to no interface. A report held as
        /// IBaseAffixEventReport must be cast to this struct type to read it.
        /// </summary>
        public string SkillUsed
        {
            get { return m_skillUsed; }
        }
    }

    /// <summary>
    /// Like AffixEventReport_OnSkillUsed, this does not implement IAffixEventReportWithEnemy.
    /// Passing it to the enemy-based condition or effect throws.
    /// </summary>
    public struct AffixEventReport_OnCollectedDrop : IBaseAffixEventReport
    {
        AffixActivationEvent m_event;
        GameCharacter m_player;
        Drop m_drop;

        public AffixEventReport_OnCollectedDrop(AffixActivationEvent affixEvent, GameCharacter player, Drop drop)
        {
            m_event = affixEvent;
            m_player = player;
            m_drop = drop;
        }

        AffixActivationEvent IBaseAffixEventReport.Event
        {
            get { return m_event; }
        }

        GameCharacter IBaseAffixEventReport.Player
        {
            get { return m_player; }
        }
    }
}
