/*
 * Keeps, for each consumable event type, a stack of pending event data for a character. An event's
 * visual is started when it is pushed and stopped when it is popped or when Reset clears the
 * stacks. The cooldown event data is one such entry. Applied to an action, it changes the cooldown
 * by its stored fill percentage. Its visual is shown only for human players and highlights the
 * skill buttons and a reduce-cooldown buff icon.
 */
using Rendavio;
using System;
using System.Collections.Generic;

namespace WelroLor
{
    public struct CharacterConsumableEventData_StartActionCooldown : ICharacterConsumableEventData_MightyActionModifier, ICharacterConsumableEventData
    {
        private float m_cooldownFillPercentage;

        public CharacterConsumableEventData_StartActionCooldown( float cooldownFillPercentage )
        {
            m_cooldownFillPercentage = cooldownFillPercentage;
        }

        public float CooldownFillPercentage { get { return m_cooldownFillPercentage; } }


        void ICharacterConsumableEventData_MightyActionModifier.ModifyAction( MightyAction action )
        {
            action.ModifyCooldown( m_cooldownFillPercentage, true );
        }


        bool ICharacterConsumableEventData.HasVisual( GameCharacter character )
        {
            // StartVisual and StopVisual cast to HumanGamePlayer, so they may only run after this
            // returns true, which is how the component calls them.
            return character is HumanGamePlayer;
        }

        void ICharacterConsumableEventData.StartVisual( GameCharacter character )
        {
            var player = (HumanGamePlayer)character;
            player.HUD_Delegates.TriggerDelegate( HumanGamePlayer.PlayerHudDelegates.HudDelegateTypes.StartHighlightSkillButtons );
            SingletonMonoBehaviour<MightyBaseGame>.Instance.UI.InGameUI.GameCanvas.BuffIconsManager.StartBuffIcon( BuffType.ReduceCooldown, 0.0f );
        }

        void ICharacterConsumableEventData.StopVisual( GameCharacter character )
        {
            var player = (HumanGamePlayer)character;
            player.HUD_Delegates.TriggerDelegate( HumanGamePlayer.PlayerHudDelegates.HudDelegateTypes.StopHighlightSkillButtons );
            SingletonMonoBehaviour<MightyBaseGame>.Instance.UI.InGameUI.GameCanvas.BuffIconsManager.StopBuffIcon( BuffType.ReduceCooldown, 0.0f );
        }
    }


    public sealed class CharacterConsumableEventsComponent : CharacterGameComponent
    {
        /// <summary>
        /// One stack per enum value, keyed by the value's int. Stacks are created in the
        /// constructor and never added or removed afterwards; Reset only empties them.
        /// </summary>
        private Dictionary<int, Stack<ICharacterConsumableEventData>> m_consumableEventStacks = new Dictionary<int, Stack<ICharacterConsumableEventData>>();

        //------------------------------------------------------------
 
        public CharacterConsumableEventsComponent( GameCharacter character ) : base( character )
        {
            var characterConsumableEventTypes = Enum.GetValues( typeof( CharacterConsumableEventType ) );
            for( var typeIndex = 0; typeIndex < characterConsumableEventTypes.Length; typeIndex++ )
            {
                var characterConsumableEventType = ( CharacterConsumableEventType ) characterConsumableEventTypes.GetValue( typeIndex );
                m_consumableEventStacks.Add( ( int ) characterConsumableEventType, new Stack<ICharacterConsumableEventData>() );
            }
        }

        //------------------------------------------------------------

        public void Reset()
        {
            foreach( var eventStackKV in m_consumableEventStacks )
            {
                // Clearing skips StopVisual, so each queued event's visual is stopped first.
                foreach( var eventData in eventStackKV.Value )
                {
                    if( eventData.HasVisual( character ) )
                    {
                        eventData.StopVisual( character );
                    }
                }
                eventStackKV.Value.Clear();
            }
        }

        //------------------------------------------------------------

        public void PushConsumableEventData( CharacterConsumableEventType consumableEventType, ICharacterConsumableEventData eventData )
        {
            var eventTypeInt = ( int ) consumableEventType;
            // A type missing from the dictionary throws ArgumentOutOfRangeException before
            // anything is pushed.
            if( !m_consumableEventStacks.ContainsKey( eventTypeInt ) )
            {
                throw new ArgumentOutOfRangeException( "Unknown consumableEventType : " + consumableEventType );
            }

            // Events are last-in, first-out: the most recently pushed event is the next one
            // popped.
            m_consumableEventStacks[ eventTypeInt ].Push( eventData );

            if( eventData.HasVisual( character ) )
            {
                eventData.StartVisual( character );
            }
        }

        public bool AnyConsumableEventData( CharacterConsumableEventType consumableEventType )
        {
            var eventTypeInt = ( int ) consumableEventType;
            if( !m_consumableEventStacks.ContainsKey( eventTypeInt ) )
            {
                throw new ArgumentOutOfRangeException( "Unknown consumableEventType : " + consumableEventType );
            }

            // Lets callers check before calling PopConsumableEventData, which throws
            // InvalidOperationException from Stack.Pop on an empty stack.
            return m_consumableEventStacks[ eventTypeInt ].Count > 0;
        }

        public ICharacterConsumableEventData PopConsumableEventData( CharacterConsumableEventType consumableEventType )
        {
            var eventTypeInt = ( int ) consumableEventType;
            if( !m_consumableEventStacks.ContainsKey( eventTypeInt ) )
            {
                throw new ArgumentOutOfRangeException( "Unknown consumableEventType : " + consumableEventType );
            }

            var consumableEvent = m_consumableEventStacks[ eventTypeInt ].Pop();
            // The visual is stopped as the event leaves the stack. Applying the returned data is
            // left to the caller.
            if( consumableEvent.HasVisual( character ) )
            {
                consumableEvent.StopVisual( character );
            }

            return consumableEvent;
        }
    }
}
