using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Base of the boss intro camera states. The spawners of the dungeon's last room are reported
	/// to it as they register; their spawned enemies are the ones the intro reveals: spawned with
	/// their renderers off, then shown, and all shown at the end of the intro.
	/// </summary>
	public abstract class AbstractBossIntroState : CameraMan
	{
		private readonly List<MightySpawner> m_lastRoomSpawners = new List<MightySpawner>();
		private readonly List<Enemy> m_hiddenEnemies = new List<Enemy>();

		protected AbstractBossIntroState(CameraManager manager, GameObject linkedEntity) : base(manager, linkedEntity)
		{
		}

		/// <summary>
		/// The enemies spawned so far by the last room's spawners, in spawner then spawn order.
		/// </summary>
		protected List<Enemy> m_enemies
		{
			get
			{
				var enemies = new List<Enemy>();
				foreach (MightySpawner spawner in m_lastRoomSpawners)
				{
					if (spawner == null || spawner.SpawnnedObjects == null)
						continue;
					foreach (ITrackedObject spawned in spawner.SpawnnedObjects)
					{
						Enemy enemy = (spawned == null) ? null : spawned.GetLinkedTransform().GetComponent<Enemy>();
						if (enemy != null)
							enemies.Add(enemy);
					}
				}
				return enemies;
			}
		}

		public void NotifySpawnerInLastRoom(MightySpawner spawner)
		{
			if (!m_lastRoomSpawners.Contains(spawner))
				m_lastRoomSpawners.Add(spawner);
		}

		protected void SpawnEnemyWithoutRender(Enemy enemy)
		{
			enemy.gameObject.SetActive(true);
			SetRenderersEnabled(enemy, false);
			if (!m_hiddenEnemies.Contains(enemy))
				m_hiddenEnemies.Add(enemy);
		}

		protected void ShowEnemy(Enemy enemy)
		{
			SetRenderersEnabled(enemy, true);
			m_hiddenEnemies.Remove(enemy);
		}

		protected void SpawnEnemiesWithoutRender()
		{
			foreach (Enemy enemy in m_enemies)
				SpawnEnemyWithoutRender(enemy);
		}

		protected void ShowEnemies()
		{
			foreach (Enemy enemy in m_enemies)
				ShowEnemy(enemy);
		}

		/// <summary>
		/// Ends the reveal: every enemy still hidden is shown.
		/// </summary>
		protected void EndEnemiesAnimations()
		{
			foreach (Enemy enemy in m_hiddenEnemies.ToArray())
			{
				if (enemy != null)
					ShowEnemy(enemy);
			}
			m_hiddenEnemies.Clear();
		}

		private static void SetRenderersEnabled(Enemy enemy, bool enabled)
		{
			foreach (Renderer renderer in enemy.GetComponentsInChildren<Renderer>(true))
				renderer.enabled = enabled;
		}
	}
}
