/*
 * Checks that SerializableDictionary survives a binary save and load through SaveManager, and that
 * the engine's object cloning copies it. In the save case it sits inside a SavableData; in the
 * cloning case it is a serialized field of a MonoBehaviour.
 */
using System;
using System.IO;
using Rendavio;
using UnityEngine;
using Xunit;

// The engine stand-in is one shared world: tests that run frames or make objects do not run side by side.
[Collection("Engine")]
public class SerializableDictionaryTests
{
    [Serializable]
    public class ScoresData : SavableData
    {
        public SerializableDictionary<string, int> Scores = new SerializableDictionary<string, int>();
    }

    [SavableFileName("SerializableDictionaryTest.sav")]
    public class Scores : Savable
    {
        public SerializableDictionary<string, int> Values = new SerializableDictionary<string, int>();

        public override SavableData GetSavableObject()
        {
            var data = new ScoresData();
            // The pairs are copied into a new dictionary, so the saved data does not share the
            // live one.
            foreach (var pair in Values) data.Scores.Add(pair.Key, pair.Value);
            return data;
        }

        public override void SetupFromSavableObject(SavableData source)
        {
            // The loaded dictionary is adopted as it is, so the counts and lookups below read the
            // deserialized object itself.
            Values = ((ScoresData)source).Scores;
        }
    }

    public class ScoreBoard : MonoBehaviour
    {
        /// <summary>
        /// The field is public and also marked SerializeField, so Instantiate copies it through the
        /// engine's serialization.
        /// </summary>
        [SerializeField]
        public SerializableDictionary<int, string> Names = new SerializableDictionary<int, string>();
    }

    [Fact]
    public void SurvivesABinarySaveAndLoad()
    {
        PlayerLoop.Reset();
        SaveManager saveManager = new GameObject("Save").AddComponent<SaveManager>();
        string path = Application.persistentDataPath + "/SerializableDictionaryTest.sav";
        // Deleting first means a file left by an earlier run cannot satisfy the checks. The file
        // is deleted again at the end.
        File.Delete(path);

        var scores = new Scores();
        scores.Values["castle"] = 3;
        scores.Values["rift"] = 12;
        // Passing true forces the write even though the savable was never registered or marked
        // dirty.
        saveManager.Save(scores, true);
        Assert.True(File.Exists(path));

        var loaded = new Scores();
        Assert.True(saveManager.loadSavable(loaded));
        Assert.Equal(2, loaded.Values.Count);
        Assert.Equal(12, loaded.Values["rift"]);
        Assert.Equal(3, loaded.Values["castle"]);
        File.Delete(path);
    }

    [Fact]
    public void EngineCopyGoesThroughTheKeyAndValueLists()
    {
        PlayerLoop.Reset();
        ScoreBoard board = new GameObject("Board").AddComponent<ScoreBoard>();
        board.Names[1] = "first";
        board.Names[7] = "seventh";

        ScoreBoard copy = UnityEngine.Object.Instantiate(board.gameObject).GetComponent<ScoreBoard>();

        // NotSame shows the clone received its own dictionary rather than the original reference,
        // with both entries rebuilt.
        Assert.NotSame(board.Names, copy.Names);
        Assert.Equal(2, copy.Names.Count);
        Assert.Equal("seventh", copy.Names[7]);
    }
}
