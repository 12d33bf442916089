/*
 * Builds and updates a character's visual state from its child hierarchy: the Animator, skinned
 * renderers, one object per equipment slot, and equipment VFX. The constructor picks a bone root,
 * collects skinned renderers and maps each slot to an existing child object named after that slot.
 * EquipStuff routes a StuffVisual to one of two paths. EquipAttachment instantiates a new object
 * on a hand bone, while EquipArmor swaps the mesh on the slot's existing skinned renderer.
 * m_renderers and m_equipmentVfxs are shared lists that SetEquipmentVisible toggles, so the equip
 * code must keep them current.
 */
using Rendavio;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Visual representation of the character.
    /// Responsible for equipment, vfx and weapon graphics
    /// </summary>
    public class CharacterVisualComponent : CharacterBaseComponent
    {
        /// <summary>
        /// Animator parameter names; SetFloat and SetTrigger look parameters up by these strings,
        /// so they must match the names in the Animator controller.
        /// </summary>
        protected static class CharacterTriggers
        {
            public const string WeaponType = "WeaponType";
            public const string Spawn = "Spawn";
            public const string SpawnType = "SpawnType";
        }

        /// <summary>
        /// Bone paths relative to the bone root; both hands are looked up under m_boneRoot.
        /// </summary>
        readonly string MAIN_HAND_BONE = "Bip001/Bip001 Prop1";
        /// <summary>
        /// Parent bone for every attachment slot other than MainHand.
        /// </summary>
        readonly string OFF_HAND_BONE = "Bip001/Bip001 Prop2";
        protected Material m_material;
        protected Animator m_animator;
        protected Transform m_boneRoot;
        /// <summary>
        /// Starts with the character's skinned renderers; EquipAttachment adds each new
        /// attachment's renderer and removes the renderers of the object it replaces.
        /// </summary>
        protected List<Renderer> m_renderers;
        /// <summary>
        /// Holds only attachment VFX; VFX created by EquipArmor are not added here, so
        /// SetEquipmentVisible does not start or end them.
        /// </summary>
        List<ComposedVfx> m_equipmentVfxs;
        /// <summary>
        /// Integer playstyle from GearSystemData, kept so SetAnimatorWeaponType can push it again
        /// later, for example from StartSpawn.
        /// </summary>
        protected int m_currentWeaponType;
        //Equipment
        protected Dictionary<GearSlot, GameObject> m_visualEquipment;
        /// <summary>
        /// Resolved once in the constructor; null if the bone path is not found under m_boneRoot.
        /// </summary>
        protected Transform m_mainHandTransform;

        public CharacterVisualComponent(BaseCharacter character)
            : base(character)
        {
            m_animator = character.GetComponentInChildren<Animator>();
            // Characters with equipment take bones from the Animator's transform; all others use
            // the character's first child, so such a character needs at least one child.
            if (character.HasEquipment)
            {
                m_boneRoot = m_animator.transform;
            }
            else
            {
                m_boneRoot = character.transform.GetChild(0);
            }
            // This overload of GetComponentsInChildren skips inactive children, so skinned
            // renderers that are inactive at construction are never toggled.
            m_renderers = new List<Renderer>(character.GetComponentsInChildren<SkinnedMeshRenderer>());
            m_equipmentVfxs = new List<ComposedVfx>();
            m_material = character.CharacterMaterial;


            m_mainHandTransform = m_boneRoot.Find(MAIN_HAND_BONE);
            //Initialize VisualEquipment
            m_visualEquipment = new Dictionary<GearSlot, GameObject>();
            // Casts each value from 0 to 8 to GearSlot and looks for a child of transform whose
            // name is that enum member's name. A missing child stores null, so every seeded slot
            // has a key even when it is empty.
            for (int i = 0; i < 9; i++)
            {
                GearSlot slot = (GearSlot)i;
                Transform slotTransform = transform.Find(System.Enum.GetName(typeof(GearSlot), slot));

                if (slotTransform != null)
                    m_visualEquipment[slot] = slotTransform.gameObject;
                else
                    m_visualEquipment[slot] = null;
            }
        }
        public Dictionary<GearSlot, GameObject> VisualEquipment
        {
            get { return m_visualEquipment; }
        }

        public Transform MainHandTransform
        {
            get { return m_mainHandTransform; }
        }

        /// <summary>
        /// Makes the character visible/invisible
        /// </summary>
        /// <param name="isVisible"> true to be visible / false invisible</param>
        public void SetEquipmentVisible(bool isVisible)
        {
            // Set renderers in/visible
            for (int i = 0; i < m_renderers.Count; i++)
            {
                m_renderers[i].enabled = isVisible;
            }

            // Apply effect to equipment vfxs
            foreach (var vfx in m_equipmentVfxs)
            {
                // Renderers are simply enabled or disabled, but VFX are restarted with ActivateVFX
                // or stopped with EndVfx.
                if (isVisible)
                {
                    vfx.ActivateVFX();
                }
                else
                {
                    vfx.EndVfx();
                }
            }
        }

        /// <summary>
        /// Equip the specified visual
        /// </summary>
        /// <param name="visual">StuffVisual desired to be equipped.</param>
        public void EquipStuff(StuffVisual visual)
        {
            // Slots the constructor did not seed are ignored without error; GearSystemData decides
            // whether a slot is an attachment or armor.
            if (m_visualEquipment.ContainsKey(visual.m_gearSlot))
            {
                if (GearSystemData.IsAttachmentSlot(visual.m_gearSlot))
                {
                    EquipAttachment(visual);
                }
                else
                {
                    EquipArmor(visual);
                }
            }
        }

        /// <summary>
        /// Unequip a slot
        /// </summary>
        /// <param name="gearSlot"> the slot that should not be equiped </param>
        public void UnEquipSlot(GearSlot gearSlot)
        {
            // The indexer throws KeyNotFoundException for an unseeded slot. The object is only
            // deactivated, not destroyed, and the slot is set to null, so EquipArmor on this slot
            // throws until EquipSlot restores it.
            GameObject attachment = m_visualEquipment[gearSlot];
            if (attachment != null)
                attachment.SetActive(false);

            m_visualEquipment[gearSlot] = null;
        }
        /// <summary>
        /// Equip a default slot if nothing was previously equiped.
        /// </summary>
        /// <param name="gearSlot">Gear slot.</param>
        public void EquipSlot(GearSlot gearSlot)
        {
            // An occupied slot is left untouched; otherwise the named child is found again and
            // reactivated, which undoes UnEquipSlot.
            if (m_visualEquipment[gearSlot] != null)
                return;

            Transform slotTransform = transform.Find(System.Enum.GetName(typeof(GearSlot), gearSlot));

            if (slotTransform != null)
            {
                m_visualEquipment[gearSlot] = slotTransform.gameObject;
                slotTransform.gameObject.SetActive(true);
            }
            else
                m_visualEquipment[gearSlot] = null;
        }

        /// <summary>
        /// Replaces the slot's object. The old object's renderers and VFX, including inactive ones,
        /// leave the shared lists before it is destroyed, so SetEquipmentVisible never reaches
        /// destroyed components.
        /// </summary>
        void EquipAttachment(StuffVisual visual)
        {
            GearSlot slot = visual.m_gearSlot;
            // Destroy previous GameObject
            GameObject attachment = m_visualEquipment[slot];
            if (attachment != null)
            {
                foreach (Renderer oldRenderer in attachment.GetComponentsInChildren<Renderer>(true))
                    m_renderers.Remove(oldRenderer);
                foreach (ComposedVfx oldVfx in attachment.GetComponentsInChildren<ComposedVfx>(true))
                    m_equipmentVfxs.Remove(oldVfx);
                GameObject.Destroy(attachment);
            }

            // Instanciate new GameObject
            GameObject newAttachment = GameObject.Instantiate(visual.m_mesh);

            // Init
            Transform parent;
            // MainHand uses the bone cached in the constructor; every other attachment slot is
            // parented to the off-hand bone, looked up on each call.
            if (slot == GearSlot.MainHand)
                parent = MainHandTransform;
            else
                parent = m_boneRoot.Find(OFF_HAND_BONE);

            // The prefab root must carry a Renderer; it receives the character material and joins
            // the visibility list.
            Renderer attachmentRenderer = newAttachment.GetComponent<Renderer>();
            attachmentRenderer.sharedMaterial = m_material;
            m_renderers.Add(attachmentRenderer);

            Transform attachTransform = newAttachment.transform;
            // With worldPositionStays false, the prefab's local transform is kept under the bone,
            // and the next two lines then overwrite it with the visual's offset; m_localRotation
            // is read as Euler angles in degrees.
            attachTransform.SetParent(parent, false);
            attachTransform.localRotation = Quaternion.Euler(visual.m_localRotation);
            attachTransform.localPosition = visual.m_localPosition;

            // VFX
            if (visual.m_vfx)
            {
                // The VFX is parented to the attachment, so destroying the attachment later takes
                // the VFX with it; its list entry is removed first by the cleanup block above.
                var vfxGameObject = GameObject.Instantiate(visual.m_vfx, attachTransform, false);
                ComposedVfx vfx = vfxGameObject.GetComponent<ComposedVfx>();
                vfx.ActivateVFX();
                m_equipmentVfxs.Add(vfx);
            }

            // Stored so the next equip on this slot can find this object and clean it up.
            m_visualEquipment[slot] = newAttachment;
        }

        /// <summary>
        /// Armor reuses the object already in the slot: the reference prefab only supplies a mesh,
        /// which is copied onto the slot's SkinnedMeshRenderer. This throws if the prefab is null,
        /// the slot is empty, or either side lacks a SkinnedMeshRenderer.
        /// </summary>
        void EquipArmor(StuffVisual visual)
        {
            GameObject refObjectToEquip = visual.m_mesh;
            GearSlot slot = visual.m_gearSlot;

            if (null == refObjectToEquip)
                throw new System.ArgumentNullException("refObjectToEquip", "refObjectToEquip is null for slot" + slot.ToString());

            GameObject objectToEquip = m_visualEquipment[slot];

            if (null == objectToEquip)
                throw new System.Exception("m_visualEquipment has a null element for slot" + slot.ToString());

            SkinnedMeshRenderer skinnedMeshToEquip = objectToEquip.GetComponent<SkinnedMeshRenderer>();
            if (null == skinnedMeshToEquip)
                throw new System.Exception("No SkinnedMeshRenderer on  " + objectToEquip.name);

            SkinnedMeshRenderer refSkinnedMesh = refObjectToEquip.GetComponentInChildren<SkinnedMeshRenderer>();
            if (null == refSkinnedMesh)
                throw new System.Exception("No SkinnedMeshRenderer on object " + refObjectToEquip.name);

            // Mesh
            skinnedMeshToEquip.sharedMesh = refSkinnedMesh.sharedMesh;
            // Both assignments share references rather than copying, so the mesh asset and the
            // character material are shared with other users.
            skinnedMeshToEquip.sharedMaterial = m_material;

            // VFX
            ComposedVfx vfx = objectToEquip.GetComponentInChildren<ComposedVfx>();
            // Only the first ComposedVfx found under the slot object is removed before the new one
            // is added.
            if (vfx)
            {
                GameObject.Destroy(vfx.gameObject);
            }
            if (visual.m_vfx)
            {
                var vfxGameObject = GameObject.Instantiate(visual.m_vfx, objectToEquip.transform, false);
                ComposedVfx newvfx = vfxGameObject.GetComponent<ComposedVfx>();
                newvfx.ActivateVFX();
            }

        }

        public void SetWeaponType(GearType m_weaponType)
        {
            // The gear type is first mapped to a playstyle, and the Animator receives the
            // playstyle's integer value as a float.
            m_currentWeaponType = (int)GearSystemData.GetPlaystyleFromGearType(m_weaponType);
            SetAnimatorWeaponType();
        }

        public void SetAnimatorWeaponType()
        {
            m_animator.SetFloat(CharacterTriggers.WeaponType, (float)m_currentWeaponType);
        }

        public bool IsInTransition()
        {
            // Layer 0 is the Animator's base layer.
            return m_animator.IsInTransition(0);
        }

        /// <summary>
        /// Reapplies the weapon type and sets SpawnType to 1 for invoked spawns or 0 otherwise,
        /// then fires Spawn, so both floats are already set when the trigger is read.
        /// </summary>
        public void StartSpawn(bool invoked = false)
        {
            SetAnimatorWeaponType();
            m_animator.SetFloat(CharacterTriggers.SpawnType, invoked ? 1.0f : 0.0f);
            m_animator.SetTrigger(CharacterTriggers.Spawn);
        }
    }
}
