/*
 * Abstract strategies that decide, for a finished level, which castle data to read, which level
 * comes next, whether a retry is allowed and how quest objectives are reported. The story mode
 * reads castles from the metagame's story data and restricts next-level and retry choices until
 * the primary tutorial is completed. The tutorial mode keeps that logic, but always reads the
 * tutorial's first dungeon castle and never moves past the given level.
 */
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    public abstract class MightyDropOpeningMode
    {
        public abstract CastleData GetCastleData(LevelDescriptionData levelDescriptor);
        public abstract void RedirectToNextQuest(LevelDescriptionData levelDescriptor);
        public abstract LevelDescriptionData GetNextLevel(LevelDescriptionData levelDescriptor);
        public abstract bool IsRetryLevelAllowed(LevelDescriptionData levelDescriptor);
        public abstract void RetryLevel(LevelDescriptionData levelDescriptor);
        public abstract void GetQuestObjectives(LevelDescriptionData levelDescriptor,ref List<MenuQuestObjectives.QuestObjectiveReport> questObjectives);
        /// <summary>
        /// Shortcuts are allowed by default; the story mode ties this to completion of the primary
        /// tutorial.
        /// </summary>
        public virtual bool AreShortcutButtonsAllowed() { return true; }
    }

    public class MightyDropOpeningStoryMode : MightyDropOpeningMode
    {
        protected MightyMetagame m_mightyMetagame;
        public MightyDropOpeningStoryMode(MightyMetagame mightyMetagame) { m_mightyMetagame = mightyMetagame; }
        public override CastleData GetCastleData(LevelDescriptionData levelDescriptor)
        {
            return m_mightyMetagame.StoryData.GetCastle(levelDescriptor.CastleID);
        }
    
        public override void RedirectToNextQuest(LevelDescriptionData levelDescriptor)
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowStoryQuestBriefing(GetNextLevel(levelDescriptor));
        }

        /// <summary>
        /// With shortcuts allowed, the next story level is returned. Otherwise the next level is
        /// returned only when its QuestIndex is 2, and the given level is returned in every other
        /// case. Example: before the tutorial is done, a next level with QuestIndex 1 yields the
        /// given level, so RedirectToNextQuest briefs the same level again.
        /// </summary>
        public override LevelDescriptionData GetNextLevel(LevelDescriptionData levelDescriptor)
        {
            LevelDescriptionData nextLevelDescriptor = m_mightyMetagame.StoryData.GetNextLevel(levelDescriptor);
            if( AreShortcutButtonsAllowed() )
            { return nextLevelDescriptor;}
            else if ( nextLevelDescriptor.QuestIndex == 2 )
            { return nextLevelDescriptor; }
            else
            { return levelDescriptor; }
        }

        public override bool IsRetryLevelAllowed(LevelDescriptionData levelDescriptor)
        {
            return AreShortcutButtonsAllowed();
        }
        public override void RetryLevel(LevelDescriptionData levelDescriptor)
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowStoryQuestBriefing( levelDescriptor );
        }
        

        /// <summary>
        /// Appends one report per objective of the quest at QuestIndex, without clearing the list
        /// first, so the list must not be null. Objectives come through GetCastleData, so the
        /// tutorial mode reads them from the tutorial castle. Completion is looked up in the
        /// profile by castle ID, difficulty, quest index and objective index.
        /// </summary>
        public override void GetQuestObjectives(LevelDescriptionData levelDescriptor, ref List<MenuQuestObjectives.QuestObjectiveReport> questObjectives)
        {
            MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
            CastleData castleData = GetCastleData( levelDescriptor );
            byte questIndex = levelDescriptor.QuestIndex;
            int objectivesCount = castleData.Quests[ questIndex ].DungeonObjectives.Count;
            for (int i = 0; i < objectivesCount; ++i)
            {
                MenuQuestObjectives.QuestObjectiveReport objective;
                objective.Objective = castleData.Quests[ questIndex ].DungeonObjectives[i];
                objective.IsCompleted = profile.IsStoryQuestObjectiveUnlocked( levelDescriptor.CastleID, levelDescriptor.CastleDifficulty, questIndex,i );
                questObjectives.Add( objective );
            }
        }
        public override bool AreShortcutButtonsAllowed()
        {
            return SingletonMonoBehaviour<MightyTutorialManager>.Instance.IsPrimaryTutorialCompleted();
        }
    }

    public sealed class MightyDropOpeningTutorialMode : MightyDropOpeningStoryMode
    {
        /// <summary>
        /// RedirectToNextQuest, the retry rules and the shortcut check are inherited from the story
        /// mode.
        /// </summary>
        public MightyDropOpeningTutorialMode(MightyMetagame mightyMetagame) : base(mightyMetagame) { }
        public override CastleData GetCastleData(LevelDescriptionData levelDescriptor)
        {
            return SingletonMonoBehaviour<MightyTutorialManager>.Instance.TutorialsData.Primary_FirstDungeon.Castle;
        }
        /// <summary>
        /// Never advances, so the inherited RedirectToNextQuest shows the briefing of the same
        /// level.
        /// </summary>
        public override LevelDescriptionData GetNextLevel(LevelDescriptionData levelDescriptor)
        {
            return levelDescriptor;
        }
    }
}
