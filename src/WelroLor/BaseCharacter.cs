/*
 * Equips gear on a character by keeping two views in step: a visual component that shows gear on
 * the model and, only when HasEquipment is true, an equipment component that records what each
 * slot holds. Awake builds both. The array overload of EquipStuff decides for each slot whether a
 * visual may be shown, and the single-gear overload loads and attaches that visual, then records
 * the gear. Main-hand visuals also pass their gear type to OnWeaponEquipped, which subclasses may
 * override.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public abstract class BaseCharacter : MonoBehaviourExtended
    {
        protected CharacterVisualComponent m_characterVisual;
        protected CharacterEquipmentComponent m_characterEquipment;

        public CharacterVisualComponent VisualComponent
        {
            get
            {
                return m_characterVisual;
            }
        }

        public CharacterEquipmentComponent EquipmentComponent
        {
            get
            {
                return m_characterEquipment;
            }
        }

        /// <summary>
        /// HasEquipment is read here, so a subclass override must answer correctly before its own
        /// setup runs. When it is false, m_characterEquipment stays null, and every use below is
        /// guarded by the same check.
        /// </summary>
        public virtual void Awake()
        {
            CreateVisualComponent();
            if(HasEquipment)
                m_characterEquipment = new CharacterEquipmentComponent(this);
        }

        /// <summary>
        /// Overrides must assign m_characterVisual, because every equip and unequip path calls
        /// VisualComponent without a null check.
        /// </summary>
        protected virtual void CreateVisualComponent()
        {
            m_characterVisual = new CharacterVisualComponent(this);
        }

        /// <summary>
        /// With attachVisual false, the slot's visual is removed but the gear is still recorded, so
        /// an off-hand item beside a two-handed weapon keeps its data without being drawn.
        /// </summary>
        public void EquipStuff(Gear desc, bool attachVisual)
        {
            var gearSlot = desc.GearSlot;
            if(attachVisual)
            {
                var visualGUID = desc.VisualGUID;
                // Gear without a visual GUID clears the slot's visual but is still recorded in the
                // equipment component.
                if(string.IsNullOrEmpty(visualGUID))
                {
                    VisualComponent.UnEquipSlot(gearSlot);
                    if(HasEquipment)
                        m_characterEquipment.EquipStuff(gearSlot, desc);
                    return;
                }

                StuffVisual visual = StuffVisual.LoadStuffVisual(visualGUID);

                VisualComponent.EquipSlot(gearSlot);
                EquipStuffVisual(visual);

                if(gearSlot == GearSlot.MainHand)
                {
                    OnWeaponEquipped(visual.m_gearType);
                }
            }
            else
            {
                VisualComponent.UnEquipSlot(gearSlot);
            }

            if(HasEquipment)
                m_characterEquipment.EquipStuff(gearSlot, desc);
        }

        /// <summary>
        /// Array index i maps to GearSlot value i+1, so a null at index 2 unequips (GearSlot)3; the
        /// array order must follow the enum starting from value 1.
        /// </summary>
        public void EquipStuff(Gear[] descs)
        {
            for(int i = 0; i < descs.Length; ++i)
            {
                if(descs[i] != null)
                {
                    var attachVisual = CanAttachVisual(descs, descs[i]);
                    EquipStuff(descs[i], attachVisual);
                }
                else
                {
                    UnEquipSlot((GearSlot)(i+1));
                }
            }
        }

        /// <summary>
        /// Off-hand gear gets no visual when any item in the same array is two-handed; gear for
        /// every other slot may always show.
        /// </summary>
        protected bool CanAttachVisual(Gear[] equipment, Gear gear)
        {
            if(gear.GearSlot == GearSlot.OffHand)
            {
                foreach(var equipped in equipment)
                {
                    if(GearSystemData.IsTwoHandedWeapon(equipped))
                        return false;
                }
            }
            return true;
        }

        public virtual void UnEquipSlot(GearSlot gearSlot)
        {
            VisualComponent.UnEquipSlot(gearSlot);
            if(HasEquipment)
                m_characterEquipment.UnEquipSlot(gearSlot);
        }

        private void EquipStuffVisual(StuffVisual visual)
        {
            VisualComponent.EquipStuff(visual);
        }

        public abstract bool HasShadow
        {
            get;
        }

        public abstract bool HasEquipment
        {
            get;
        }

        public abstract Material CharacterMaterial
        {
            get;
        }

        protected virtual void OnWeaponEquipped(GearType gearType)
        {
            VisualComponent.SetWeaponType(gearType);
        }
    }
}
