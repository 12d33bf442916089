using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A database asset under Resources, loaded once per path and kept. Subclasses say how a key
/// gives an asset (InternalGetAsset) and, when needed, how an asset is let go.
/// </summary>
public abstract class MightyDatabase<TKey, TItem, TAsset> : ScriptableObject
{
    private static readonly Dictionary<string, MightyDatabase<TKey, TItem, TAsset>> s_databases = new Dictionary<string, MightyDatabase<TKey, TItem, TAsset>>();

    public static MightyDatabase<TKey, TItem, TAsset> GetDatabase(string resourcePath)
    {
        MightyDatabase<TKey, TItem, TAsset> database;

        if (s_databases.TryGetValue(resourcePath, out database) && database != null)
        {
            return database;
        }

        database = Resources.Load(resourcePath, DatabaseType()) as MightyDatabase<TKey, TItem, TAsset>;

        if (database == null)
        {
            throw new System.Exception("Database not found in Resources: " + resourcePath);
        }

        s_databases[resourcePath] = database;
        return database;
    }

    /// <summary>
    /// The asset's own class: the one concrete subclass for these type arguments.
    /// </summary>
    private static System.Type DatabaseType()
    {
        System.Type baseType = typeof(MightyDatabase<TKey, TItem, TAsset>);

        foreach (System.Type type in baseType.Assembly.GetTypes())
        {
            if (!type.IsAbstract && baseType.IsAssignableFrom(type))
            {
                return type;
            }
        }

        return baseType;
    }

    public static TAsset GetAsset(TKey key, string resourcePath)
    {
        return GetDatabase(resourcePath).InternalGetAsset(key);
    }

    public static void ReleaseAsset(TAsset asset, string resourcePath)
    {
        GetDatabase(resourcePath).InternalReleaseAsset(asset);
    }

    protected abstract TAsset InternalGetAsset(TKey key);

    protected virtual void InternalReleaseAsset(TAsset asset)
    {
    }
}
