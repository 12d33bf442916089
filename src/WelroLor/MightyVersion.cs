/*
 * Build version data kept in a ScriptableObject asset and read through static properties. Each
 * property loads the instance lazily from Resources on first access. When no asset exists, a new
 * in-memory instance is created, and its defaults "0", "0.0.0" and an empty author are returned.
 * SetVersionInfo writes the fields of a given instance.
 */
using UnityEngine;

namespace WelroLor
{
  [System.Serializable]
  public class MightyVersion : ScriptableObject
  { 
    const string RESOURCE_PATH = "MightyVersion";
    public const string ASSET_PATH = "Assets/Resources/MightyVersion.asset";

    [SerializeField]
    string perforceRevision = "0";
    [SerializeField]
    string gameVersion = "0.0.0";
    [SerializeField]
    string buildAuthor = string.Empty;

    
    /// <summary>
    /// Kept once loaded and never cleared, so later changes to the asset are not reloaded in the
    /// same run.
    /// </summary>
    static MightyVersion instance = null;

    public static string PerforceRevision
    {
      get
      {
        InitializeInstance();
        return instance.perforceRevision;
      }
    }

    public static string GameVersion
    {
      get
      {
        InitializeInstance();
        return instance.gameVersion;
      }
    }

    public static string BuildAuthor
    {
      get
      {
        InitializeInstance();
        return instance.buildAuthor;
      }
    }

    /// <summary>
    /// The arguments come in the order version, revision, author, which differs from the order the
    /// fields are declared in.
    /// </summary>
    public void SetVersionInfo(string version, string revision, string author)
    {
      perforceRevision = revision;
      gameVersion = version;
      buildAuthor = author;
    }

    public static void InitializeInstance()
    {
      if (instance != null)
        return;

      // Resources.Load finds the asset by name inside a Resources folder, which matches
      // ASSET_PATH.
      instance = Resources.Load<MightyVersion>(RESOURCE_PATH);
      if (instance == null)
      {
        instance = ScriptableObject.CreateInstance<MightyVersion>();
      }
    }
  }
}
