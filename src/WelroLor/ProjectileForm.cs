/*
 * Serialized settings for a projectile action: the behavior tree that emits projectiles, their
 * definitions, attachment to the caster and an optional decal.
 */
using BehaviorDesigner.Runtime;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	[Serializable]
	public class ProjectileForm : ActionForm
	{
		public ExternalBehaviorTree m_ProjectileEmitterSequence;
		public List< ProjectileDefinition > m_ProjectileDefinitions;
		public bool m_Attached;
		public Vector3 m_AttachmentOffsetFactor;
		public GameObject m_decal;
        public bool m_killOffScreen = true;

        public override float TargetingDistance
		{
			get
			{
				// The targeting distance is the tree's maximum-lifetime variable, which must exist
				// as a SharedFloat for this cast to succeed.
				SharedFloat maxLifetime = (SharedFloat)m_ProjectileEmitterSequence.GetVariable( ProjectileEmitterConst.BehaviorTree.LifeMaxReference );
				return maxLifetime.Value;
			}
		}

		public override ActionFormLogic CreateActionFormLogic()
		{
			return new ProjectileFormLogic( this );
		}
	}
}
