/*
 * Round-trips a Savable through SaveManager and the BinaryFormatter file it writes. It covers a
 * first-time load with no file, dirty tracking, forced saves, converters run on files from older
 * save versions, corrupt files, and saving when the manager is destroyed. ReadFile reads the file
 * directly, so each check sees what is actually on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Rendavio;
using UnityEngine;
using Xunit;

public class SaveManagerTests
{
    [Serializable]
    public class ProgressData : SavableData
    {
        public int Score;
        /// <summary>
        /// Each converter appends a tag here, so a test can see which converters ran and in what
        /// order.
        /// </summary>
        public List<string> Conversions = new List<string>();
    }

    /// <summary>
    /// The file name given here must match SavePath below.
    /// </summary>
    [SavableFileName("TestProgress.sav")]
    public class Progress : Savable
    {
        public int Score;
        public bool FirstTime;
        public ProgressData Loaded;

        /// <summary>
        /// Only Score is written; Loaded keeps the data read back so its Conversions list can be
        /// inspected.
        /// </summary>
        public override SavableData GetSavableObject() { return new ProgressData { Score = Score }; }
        public override void SetupFromSavableObject(SavableData source) { Loaded = (ProgressData)source; Score = Loaded.Score; }
        public override void SetupFirstTime() { FirstTime = true; }
        /// <summary>
        /// Adding 1 marks a save made at destroy time, which the last test reads back as 5 + 1 = 6.
        /// </summary>
        public override void PrepareSaveOnDestroy() { Score += 1; }

        public override void RegisterSaveConverters(SaveManager saveManager)
        {
            // Each converter is keyed by a save version index. The older-save test shows that a
            // converter runs only when its index is at or above the version stored in the file.
            saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_5_1_RC8_PetSystem, d => ((ProgressData)d).Conversions.Add("pets"));
            saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_6_0_RC2_LevelDescriptorRefacto, d => ((ProgressData)d).Conversions.Add("levels"));
            saveManager.RegisterSaveConverter(SaveManager.SaveVersionIndex.SV_0_6_1_RC2_Tutorial_Skill, d => ((ProgressData)d).Conversions.Add("skills"));
        }
    }

    static string SavePath { get { return Path.Combine(Application.persistentDataPath, "TestProgress.sav"); } }

    static ProgressData ReadFile()
    {
        using (FileStream fs = File.OpenRead(SavePath))
            return (ProgressData)new BinaryFormatter().Deserialize(fs);
    }

    [Fact]
    public void SavesAPlayersDataAndLoadsItBack()
    {
        TestSetup.FreshPlayer();
        var manager = new GameObject("Save").AddComponent<SaveManager>();
        var progress = new Progress();

        // With no file on disk, loadSavable still returns true and calls SetupFirstTime.
        Assert.True(manager.loadSavable(progress));
        Assert.True(progress.FirstTime);
        Assert.False(manager.IsSaveExisting<Progress>());
        progress.Score = 42;
        manager.RegisterSavable(progress);
        manager.SaveAll();

        Assert.True(manager.IsSaveExisting<Progress>());
        // Saving clears the dirty flag.
        Assert.False(progress.IsDirty);
        ProgressData file = ReadFile();
        // Each written file is stamped with the application version and SaveVersionIndex.Count. A
        // file stamped with Count runs no converters on load.
        Assert.Equal((Application.version, (int)SaveManager.SaveVersionIndex.Count), (file.m_versionAtSave, file.m_saveVersion));

        // Clean savables are not written again; a forced save is.
        progress.Score = 43;
        manager.SaveAll();
        Assert.Equal(42, ReadFile().Score);
        Assert.True(manager.Save(progress, true));
        Assert.Equal(43, ReadFile().Score);

        var loaded = new Progress();
        Assert.True(manager.loadSavable(loaded));
        Assert.Equal(43, loaded.Score);
        Assert.False(loaded.FirstTime);
        Assert.False(loaded.IsDirty);
        Assert.Empty(loaded.Loaded.Conversions);
    }

    [Fact]
    public void AnOlderSaveGoesThroughTheConvertersFromItsVersionOnAndIsSavedAgain()
    {
        TestSetup.FreshPlayer();
        var manager = new GameObject("Save").AddComponent<SaveManager>();
        // A file stamped with the level-descriptor index runs that converter and the
        // tutorial-skill one after it, but not the earlier pet converter.
        var old = new ProgressData { Score = 7, m_saveVersion = (int)SaveManager.SaveVersionIndex.SV_0_6_0_RC2_LevelDescriptorRefacto };
        using (FileStream fs = File.Create(SavePath))
            new BinaryFormatter().Serialize(fs, old);

        var progress = new Progress();
        Assert.True(manager.loadSavable(progress));

        Assert.Equal(new[] { "levels", "skills" }, progress.Loaded.Conversions);
        Assert.Equal(7, progress.Score);
        // Once converted, the data is saved again at the current version, so the converters will
        // not run on the next load.
        Assert.Equal((int)SaveManager.SaveVersionIndex.Count, ReadFile().m_saveVersion);
    }

    [Fact]
    public void ACorruptSaveIsReportedAsAFailedLoad()
    {
        TestSetup.FreshPlayer();
        var manager = new GameObject("Save").AddComponent<SaveManager>();
        File.WriteAllText(SavePath, "not a save");

        var progress = new Progress();
        Assert.False(manager.loadSavable(progress));
        // A file that fails to deserialize makes loadSavable return false. It is not treated as a
        // first-time load.
        Assert.False(progress.FirstTime);
    }

    [Fact]
    public void SavablesRegisteredForDestroyAreSavedWhenTheManagerGoes()
    {
        TestSetup.FreshPlayer();
        var manager = new GameObject("Save").AddComponent<SaveManager>();
        // IsDirty is false, yet the destroy-time save still writes the file.
        var progress = new Progress { Score = 5, IsDirty = false };
        manager.RegisterSavableOnDestroy(progress);

        UnityEngine.Object.Destroy(manager.gameObject);
        // Destroy is deferred to the end of the frame, so nothing has been written yet.
        Assert.False(File.Exists(SavePath));
        PlayerLoop.RunFrame();

        Assert.Equal(6, ReadFile().Score);
    }
}
