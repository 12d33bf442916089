/*
 * Affliction contract: Start on a GameCharacter with source stats, action report, tracking
 * markers, a ushort source id and modifiers, then Update, Stop or StopCosmetics on that character.
 * It also has queries for activity and progress, matching by source id or AfflictionData, and
 * registration of the progress, start and stop alteration watchers.
 */
using UnityEngine;

namespace WelroLor
{
	public interface IAffliction
	{
		bool IsActive();

		void Reset();

		float GetProgress();

		void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId, AfflictionDataModifiers afflictionDataModifiers);

		void Update(GameCharacter character);

		void Stop(GameCharacter character);

		void StopCosmetics(GameCharacter character);

		bool IsSharingSameSource(ushort sourceId);

		bool IsSharingSameData(AfflictionData afflictionData);

		void RegisterAlterationProgressChangedWatcher(OnAlterationProgressChanged watcher);

		void RegisterAlterationStartedWatcher(OnAlterationStarted watcher);

		void RegisterAlterationStoppedWatcher(OnAlterationStopped watcher);
	}
}
