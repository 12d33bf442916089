/*
 * Drives the shared AudioMixer's reverb from where the human player stands. Awake builds a map
 * from each of four room shape flag combinations to a slot in m_RoomAudioInfo, and Start hands the
 * component to the game's audio either at once or through a field. On each ManualUpdate,
 * SetAudioMixerReverb finds the room under the player and its two neighbours by index, and
 * ComputeRoomAudioFactors turns their distances from the player into weights. Each
 * SetAudioMixerReverb* method then writes one weighted sum of a RoomAudioInfo field into an
 * exposed mixer parameter.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.Audio;

namespace WelroLor
{
	public class GameAudioReverbComponent : MonoBehaviourExtended
	{
		/// <summary>
		/// Slot order of m_RoomAudioInfo; Count is not a room type but the slot total (4), used to
		/// size both the array and the shape map.
		/// </summary>
		private enum RoomAudioInfoIndex
		{
			SmallWithoutWalls,
			SmallWithWalls,
			BigWithoutWalls,
			BigWithWalls,
			Count
		}

		/// <summary>
		/// Names of exposed AudioMixer parameters; they must match the names exposed in the mixer
		/// asset, otherwise AudioMixer.SetFloat finds nothing to set and returns false, a result
		/// the Set methods below do not check.
		/// </summary>
		private const string AUDIO_MIXER_REVERB_REFLECTIONS = "Reverb_Reflections";
		private const string AUDIO_MIXER_REVERB_DECAY_TIME = "Reverb_Decay_Time";
		private const string AUDIO_MIXER_REVERB_ROOM = "Reverb_Room";
		private const string AUDIO_MIXER_REVERB_REVERB = "Reverb_Reverb";
		private const string AUDIO_MIXER_REVERB_LF_REFERENCE = "Reverb_LF_Reference";
		private const string AUDIO_MIXER_REVERB_HF_REFERENCE = "Reverb_HF_Reference";
		private const string AUDIO_MIXER_REVERB_DIFFUSION = "Reverb_Diffusion";
		private const string AUDIO_MIXER_REVERB_DRY_LEVEL = "Reverb_Dry_Level";
		private const string AUDIO_MIXER_REVERB_REVERB_DELAY = "Reverb_Reverb_Delay";
		private const string AUDIO_MIXER_REVERB_HF_RATIO = "Reverb_Decay_HF_Ratio";
		private const string AUDIO_MIXER_REVERB_ROOM_LF = "Reverb_Room_LF";
		private const string AUDIO_MIXER_REVERB_ROOM_HF = "Reverb_Room_HF";
		private const string AUDIO_MIXER_REVERB_REFLECT_DELAY = "Reverb_Reflect_Delay";
		private const string AUDIO_MIXER_REVERB_DENSITY = "Reverb_Density";

		/// <summary>
		/// Four reverb presets indexed by RoomAudioInfoIndex, filled in the inspector or
		/// overwritten through SetRoomAudioInfo.
		/// </summary>
		[SerializeField]
		private RoomAudioInfo[] m_RoomAudioInfo = new RoomAudioInfo[(int)RoomAudioInfoIndex.Count];
		/// <summary>
		/// Maps the int value of a combined RoomShapeType (size flag OR walls flag) to a
		/// RoomAudioInfoIndex slot; it is filled in Awake, so GetRoomValues depends on Awake having
		/// run, and a shape outside the four combinations has no key, so the indexer lookup would
		/// throw KeyNotFoundException.
		/// </summary>
		private Dictionary<int, int> m_RoomShapeTypeToRoomAudioInfoIndex;

		/// <summary>
		/// Property: m_AudioMixer.
		/// </summary>
		private AudioMixer m_AudioMixer
		{
			// Fetches the mixer from MainProcess's SharedAudio on every access; it yields null
			// when the MainProcess singleton is not created, and the SetFloat calls below use it
			// unchecked, so reverb updates need MainProcess to exist.
			get
			{
				if (SingletonMonoBehaviour<MainProcess>.IsCreated())
					return SingletonMonoBehaviour<MainProcess>.Instance.SharedAudio.AudioMixer;
				return null;
			}
		}

		/// <summary>
		/// MonoBehaviour: Awake event.
		/// </summary>
		private void Awake()
		{
			// Dictionary.Add throws on a duplicate key, so the four flag combinations added below
			// must give four distinct int values.
			this.m_RoomShapeTypeToRoomAudioInfoIndex = new Dictionary<int, int>((int)RoomAudioInfoIndex.Count);

			// Each entry names its slot explicitly, so the order of these Add calls does not have
			// to follow the enum order.
			this.m_RoomShapeTypeToRoomAudioInfoIndex.Add((int)(RoomInfo.RoomShapeType.Small | RoomInfo.RoomShapeType.WithWalls), (int)RoomAudioInfoIndex.SmallWithWalls);
			this.m_RoomShapeTypeToRoomAudioInfoIndex.Add((int)(RoomInfo.RoomShapeType.Small | RoomInfo.RoomShapeType.WithoutWalls), (int)RoomAudioInfoIndex.SmallWithoutWalls);
			this.m_RoomShapeTypeToRoomAudioInfoIndex.Add((int)(RoomInfo.RoomShapeType.Big | RoomInfo.RoomShapeType.WithWalls), (int)RoomAudioInfoIndex.BigWithWalls);
			this.m_RoomShapeTypeToRoomAudioInfoIndex.Add((int)(RoomInfo.RoomShapeType.Big | RoomInfo.RoomShapeType.WithoutWalls), (int)RoomAudioInfoIndex.BigWithoutWalls);
		}

		/// <summary>
		/// MonoBehaviour: Start event.
		/// </summary>
		private void Start()
		{
			MightyBaseGame game = SingletonMonoBehaviour<MightyBaseGame>.Instance;
			// Before the game's manual start has finished, the component is only assigned to the
			// game's GameAudioReverbComponent field; afterwards GameAudio registers it directly.
			if (game.IsManualStartDone)
			{
				game.GameAudio.RegisterAudioReverbComponent(this);
			}
			else
			{
				game.GameAudioReverbComponent = this;
			}
		}

		/// <summary>
		/// Public method: SetRoomAudioInfo().
		/// </summary>
		public void SetRoomAudioInfo(RoomAudioInfo[] roomAudioInfo)
		{
			// Copies entries slot by slot from index 0 for roomAudioInfo.Length entries: a shorter
			// array leaves the remaining slots as they were, an array longer than 4 throws
			// IndexOutOfRangeException, and a null array throws; PresetSoundData.RoomAudioInfo has
			// the matching 4 slots.
			for (int i = 0; i < roomAudioInfo.Length; ++i)
			{
				this.m_RoomAudioInfo[i] = roomAudioInfo[i];
			}
		}

		/// <summary>
		/// BaseBehaviour: ManualUpdate() event.
		/// </summary>
		public override void ManualUpdate()
		{
			// Recomputes and rewrites all fourteen mixer parameters on every call, with no check
			// for whether anything changed.
			this.SetAudioMixerReverb();
		}

		/// <summary>
		/// Private method: SetAudioMixerReverb().
		/// </summary>
		private void SetAudioMixerReverb()
		{
			// Needs a current level with a current floor and a human player; a null among them
			// throws here.
			EmptyMightyLevel level = SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel;
			HumanGamePlayer humanPlayer = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.HumanPlayer;

			// Rooms are addressed by index; a negative index or one the level has no room for is
			// turned into "no room" by GetRoomValues.
			int roomIndex = level.CurrentFloor.GetRoomIndexUnder(humanPlayer.transform.position);
			Vector3 humanPlayerPosition = humanPlayer.transform.position;
			// Distances start at float.MaxValue, the sentinel that marks a room as absent and
			// later gives it a weight of 0.
			RoomAudioInfo roomAudioInfoCurrent = null;
			float roomAudioDistanceCurrent = float.MaxValue;
			float roomAudioFactorCurrent = 0;
			RoomAudioInfo roomAudioInfoPrevious = null;
			float roomAudioDistancePrevious = float.MaxValue;
			float roomAudioFactorPrevious = 0;
			RoomAudioInfo roomAudioInfoNext = null;
			float roomAudioDistanceNext = float.MaxValue;
			float roomAudioFactorNext = 0;

			this.GetRoomValues(level, humanPlayerPosition, roomIndex, out roomAudioInfoCurrent, out roomAudioDistanceCurrent);
			// Without a usable current room nothing is written, so the mixer keeps the reverb
			// values it last received.
			if (roomAudioInfoCurrent == null)
				return;
			// Neighbours are the rooms at index -1 and +1, not the spatially nearest ones. Passing
			// the current info as the default gives a missing neighbour the current room's
			// RoomAudioInfo with a MaxValue distance, so it weighs 0 and the Set methods below
			// never read a null info.
			this.GetRoomValues(level, humanPlayerPosition, roomIndex - 1, out roomAudioInfoPrevious, out roomAudioDistancePrevious, roomAudioInfoCurrent);
			this.GetRoomValues(level, humanPlayerPosition, roomIndex + 1, out roomAudioInfoNext, out roomAudioDistanceNext, roomAudioInfoCurrent);
			// Example: distances 2, 1 and 3 give a total of 6 over 3 rooms, so the weights are
			// (1-2/6)/2 ≈ 0.333, (1-1/6)/2 ≈ 0.417 and (1-3/6)/2 = 0.25; the nearest room weighs
			// most.
			this.ComputeRoomAudioFactors(roomAudioDistancePrevious, roomAudioDistanceCurrent, roomAudioDistanceNext, out roomAudioFactorPrevious, out roomAudioFactorCurrent, out roomAudioFactorNext);
			// With a positive total distance the weights are non-negative and sum to 1, so each
			// written value lies between the smallest and largest of the three rooms' values for
			// that parameter.
			this.SetAudioMixerReverbReflections(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbDecayTime(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbRoom(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbReverb(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbLFReference(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbHFReference(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbDiffusion(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbDryLevel(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbReverbDelay(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbHFRatio(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbRoomLF(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbRoomHF(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbReflectionDelay(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
			this.SetAudioMixerReverbDensity(roomAudioInfoPrevious, roomAudioFactorPrevious, roomAudioInfoCurrent, roomAudioFactorCurrent, roomAudioInfoNext, roomAudioFactorNext);
		}

		/// <summary>
		/// Private method: GetRoomValues().
		/// </summary>
		private void GetRoomValues(EmptyMightyLevel stage, Vector3 playerPosition, int roomIndex, out RoomAudioInfo roomAudioInfo, out float roomAudioDistance, RoomAudioInfo roomAudioInfoDefault = null)
		{
			// Defaults are written first so every early return leaves valid out values: the
			// caller's default info (null for the current room) and the MaxValue sentinel
			// distance.
			roomAudioInfo = roomAudioInfoDefault;
			roomAudioDistance = float.MaxValue;

			// A negative index, such as the neighbour before room 0, is rejected before the level
			// is asked for a room.
			if (roomIndex < 0)
				return;

			MightyRoom room = stage.GetRoomByIndex(roomIndex);
			if (room == null)
				return;

			RoomInfo roomInfo = room.RoomInfo;
			RoomInfo.RoomShapeType roomShape = roomInfo.RoomShape;
			// A Null shape is handled like a missing room and keeps the defaults.
			if (roomShape == RoomInfo.RoomShapeType.Null)
				return;

			// Shape flags select a map key, which selects the slot; for example Big | WithWalls
			// resolves to BigWithWalls, slot 3.
			roomAudioInfo = this.m_RoomAudioInfo[this.m_RoomShapeTypeToRoomAudioInfoIndex[(int)roomShape]];
			// Distance is measured to the room's transform position rather than to its bounds.
			roomAudioDistance = Vector3.Distance(room.transform.position, playerPosition);
		}

		/// <summary>
		/// Private method: ComputeRoomAudioFactors().
		/// </summary>
		private void ComputeRoomAudioFactors(float roomAudioDistancePrevious, float roomAudioDistanceCurrent, float roomAudioDistanceNext, out float roomAudioFactorPrevious, out float roomAudioFactorCurrent, out float roomAudioFactorNext)
		{
			roomAudioFactorPrevious = 0;
			roomAudioFactorCurrent = 0;
			roomAudioFactorNext = 0;

			// Only rooms whose distance is not the MaxValue sentinel are counted and summed; the
			// caller only gets here with a valid current room, so the count is 1 to 3.
			uint distanceCount = 0;
			float distancesTotal = 0;

			if (roomAudioDistancePrevious != float.MaxValue)
			{
				++distanceCount;
				distancesTotal += roomAudioDistancePrevious;
			}

			if (roomAudioDistanceCurrent != float.MaxValue)
			{
				++distanceCount;
				distancesTotal += roomAudioDistanceCurrent;
			}

			if (roomAudioDistanceNext != float.MaxValue)
			{
				++distanceCount; ;
				distancesTotal += roomAudioDistanceNext;
			}

			this.ComputeRoomAudioFactor(distanceCount, distancesTotal, roomAudioDistancePrevious, out roomAudioFactorPrevious);
			this.ComputeRoomAudioFactor(distanceCount, distancesTotal, roomAudioDistanceCurrent, out roomAudioFactorCurrent);
			this.ComputeRoomAudioFactor(distanceCount, distancesTotal, roomAudioDistanceNext, out roomAudioFactorNext);			
		}

		/// <summary>
		/// Private method: ComputeRoomAudioFactor().
		/// </summary>
		private void ComputeRoomAudioFactor(uint distanceCount, float distanceTotal, float roomAudioDistance, out float roomAudioFactor)
		{
			roomAudioFactor = 0;

			// An absent room weighs 0, so the default info it carries adds nothing to the sums.
			if (roomAudioDistance == float.MaxValue)
				return;

			// A lone valid room takes the whole weight of 1; otherwise weight = (1 -
			// d/total)/(count-1), so two rooms at distances 1 and 3 (total 4) get 0.75 and 0.25.
			if (distanceCount == 1)
			{
				roomAudioFactor = 1;
			}
			else
			{
				roomAudioFactor = (1f - (roomAudioDistance / distanceTotal)) / (float)(distanceCount - 1);
			}			
		}
		
		/// <summary>
		/// Private method: SetAudioMixerReverbReflections().
		/// </summary>
		private void SetAudioMixerReverbReflections(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			// Weighted sum of the three rooms' Reflections values; each Set method below repeats
			// this pattern with its own RoomAudioInfo field and parameter name.
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_REFLECTIONS, roomAudioInfoPrevious.Reflections * roomAudioFactorPrevious + roomAudioInfoCurrent.Reflections * roomAudioFactorCurrent + roomAudioInfoNext.Reflections * roomAudioFactorNext);
		}
		
		/// <summary>
		/// Private method: SetAudioMixerReverbDecayTime().
		/// </summary>
		private void SetAudioMixerReverbDecayTime(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			// Blends DecayTime with the same three weights as every other parameter.
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_DECAY_TIME, roomAudioInfoPrevious.DecayTime * roomAudioFactorPrevious + roomAudioInfoCurrent.DecayTime * roomAudioFactorCurrent + roomAudioInfoNext.DecayTime * roomAudioFactorNext);
		}
		
		/// <summary>
		/// Private method: SetAudioMixerReverbRoom().
		/// </summary>
		private void SetAudioMixerReverbRoom(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_ROOM, roomAudioInfoPrevious.Room * roomAudioFactorPrevious + roomAudioInfoCurrent.Room * roomAudioFactorCurrent + roomAudioInfoNext.Room * roomAudioFactorNext);
		}

		/// <summary>
		/// Private method: SetAudioMixerReverbReverb().
		/// </summary>
		private void SetAudioMixerReverbReverb(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_REVERB, roomAudioInfoPrevious.Reverb * roomAudioFactorPrevious + roomAudioInfoCurrent.Reverb * roomAudioFactorCurrent + roomAudioInfoNext.Reverb * roomAudioFactorNext);
		}
		
		/// <summary>
		/// Private method: SetAudioMixerReverbLFReference().
		/// </summary>
		private void SetAudioMixerReverbLFReference(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_LF_REFERENCE, roomAudioInfoPrevious.LFReference * roomAudioFactorPrevious + roomAudioInfoCurrent.LFReference * roomAudioFactorCurrent + roomAudioInfoNext.LFReference * roomAudioFactorNext);
		}
		
		/// <summary>
		/// Private method: SetAudioMixerReverbHFReference().
		/// </summary>
		private void SetAudioMixerReverbHFReference(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_HF_REFERENCE, roomAudioInfoPrevious.HFReference * roomAudioFactorPrevious + roomAudioInfoCurrent.HFReference * roomAudioFactorCurrent + roomAudioInfoNext.HFReference * roomAudioFactorNext);			
		}

		/// <summary>
		/// Private method: SetAudioMixerReverbDiffusion().
		/// </summary>
		private void SetAudioMixerReverbDiffusion(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_DIFFUSION, roomAudioInfoPrevious.Diffusion * roomAudioFactorPrevious + roomAudioInfoCurrent.Diffusion * roomAudioFactorCurrent + roomAudioInfoNext.Diffusion * roomAudioFactorNext);
		}

		/// <summary>
		/// Private method: SetAudioMixerReverbDryLevel().
		/// </summary>
		private void SetAudioMixerReverbDryLevel(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_DRY_LEVEL, roomAudioInfoPrevious.DryLevel * roomAudioFactorPrevious + roomAudioInfoCurrent.DryLevel * roomAudioFactorCurrent + roomAudioInfoNext.DryLevel * roomAudioFactorNext);			
		}
		
		/// <summary>
		/// Private method: SetAudioMixerReverbReverbDelay().
		/// </summary>
		private void SetAudioMixerReverbReverbDelay(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_REVERB_DELAY, roomAudioInfoPrevious.ReverbDelay * roomAudioFactorPrevious + roomAudioInfoCurrent.ReverbDelay * roomAudioFactorCurrent + roomAudioInfoNext.ReverbDelay * roomAudioFactorNext);			
		}
		
		/// <summary>
		/// Private method: SetAudioMixerReverbHFRatio().
		/// </summary>
		private void SetAudioMixerReverbHFRatio(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			// Reads the DecayHFRatio field for the parameter named Reverb_Decay_HF_Ratio.
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_HF_RATIO, roomAudioInfoPrevious.DecayHFRatio * roomAudioFactorPrevious + roomAudioInfoCurrent.DecayHFRatio * roomAudioFactorCurrent + roomAudioInfoNext.DecayHFRatio * roomAudioFactorNext);						
		}
		
		/// <summary>
		/// Private method: SetAudioMixerReverbRoomLF().
		/// </summary>
		private void SetAudioMixerReverbRoomLF(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_ROOM_LF, roomAudioInfoPrevious.RoomLF * roomAudioFactorPrevious + roomAudioInfoCurrent.RoomLF * roomAudioFactorCurrent + roomAudioInfoNext.RoomLF * roomAudioFactorNext);						
		}
		
		/// <summary>
		/// Private method: SetAudioMixerReverbRoomHF().
		/// </summary>
		private void SetAudioMixerReverbRoomHF(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_ROOM_HF, roomAudioInfoPrevious.RoomHF * roomAudioFactorPrevious + roomAudioInfoCurrent.RoomHF * roomAudioFactorCurrent + roomAudioInfoNext.RoomHF * roomAudioFactorNext);									
		}

		/// <summary>
		/// Private method: SetAudioMixerReverbReflectionDelay().
		/// </summary>
		private void SetAudioMixerReverbReflectionDelay(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			// Reads the ReflectionsDelay field for the parameter named Reverb_Reflect_Delay.
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_REFLECT_DELAY, roomAudioInfoPrevious.ReflectionsDelay * roomAudioFactorPrevious + roomAudioInfoCurrent.ReflectionsDelay * roomAudioFactorCurrent + roomAudioInfoNext.ReflectionsDelay * roomAudioFactorNext);						
		}
		
		/// <summary>
		/// Private method: SetAudioMixerReverbDensity().
		/// </summary>
		private void SetAudioMixerReverbDensity(RoomAudioInfo roomAudioInfoPrevious, float roomAudioFactorPrevious, RoomAudioInfo roomAudioInfoCurrent, float roomAudioFactorCurrent, RoomAudioInfo roomAudioInfoNext, float roomAudioFactorNext)
		{
			// Density is the last of the fourteen writes made in each SetAudioMixerReverb call.
			this.m_AudioMixer.SetFloat(GameAudioReverbComponent.AUDIO_MIXER_REVERB_DENSITY, roomAudioInfoPrevious.Density * roomAudioFactorPrevious + roomAudioInfoCurrent.Density * roomAudioFactorCurrent + roomAudioInfoNext.Density * roomAudioFactorNext);			
		}
	}
}
