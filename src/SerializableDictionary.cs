using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// A Dictionary the engine can serialise: its pairs go through the key and value lists before
/// serialisation and come back from them after. Binary saves store it as the Dictionary they are.
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField]
    private List<TKey> m_keys = new List<TKey>();

    [SerializeField]
    private List<TValue> m_values = new List<TValue>();

    public SerializableDictionary()
    {
    }

    public SerializableDictionary(int capacity) : base(capacity)
    {
    }

#pragma warning disable SYSLIB0051
    protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
#pragma warning restore SYSLIB0051

    public void OnBeforeSerialize()
    {
        if (m_keys == null)
        {
            m_keys = new List<TKey>();
        }

        if (m_values == null)
        {
            m_values = new List<TValue>();
        }

        m_keys.Clear();
        m_values.Clear();

        foreach (KeyValuePair<TKey, TValue> pair in this)
        {
            m_keys.Add(pair.Key);
            m_values.Add(pair.Value);
        }
    }

    public void OnAfterDeserialize()
    {
        // Readers that fill the entries directly (JSON, binary) leave the lists empty: keep the entries.
        if (m_keys == null || m_values == null || (m_keys.Count == 0 && m_values.Count == 0))
        {
            return;
        }

        Clear();

        if (m_keys.Count != m_values.Count)
        {
            Debug.LogError("SerializableDictionary: " + m_keys.Count + " keys for " + m_values.Count + " values.");
        }

        int count = Math.Min(m_keys.Count, m_values.Count);

        for (int i = 0; i < count; ++i)
        {
            this[m_keys[i]] = m_values[i];
        }
    }
}
