/*
 * Stores one reverb preset as a Unity asset and copies it onto an AudioReverbFilter. Each
 * serialized float is edited in the inspector and exposed through a plain get/set property. Apply
 * then writes all fourteen values onto the filter in one call, so the filter changes only when
 * Apply runs, not when a property is set.
 */
using UnityEngine;

public class RoomAudioInfo : ScriptableObject
{
    /// <summary>
    /// Each Range attribute only bounds the inspector slider. The property setters store whatever
    /// they are given, so a value set from code outside these ranges goes straight to the filter in
    /// Apply.
    /// </summary>
    [SerializeField]
    [Range(-10000.0f, 0)]
    private float m_dryLevel;
    public float DryLevel
    {
        get { return m_dryLevel; }
        set { m_dryLevel = value; }
    }

    [SerializeField]
    [Range(0.1f, 2.0f)]
    private float m_decayHFRatio;
    public float DecayHFRatio
    {
        get { return m_decayHFRatio; }
        set { m_decayHFRatio = value; }
    }

    [SerializeField]
    [Range(0.1f, 20.0f)]
    private float m_decayTime;
    public float DecayTime
    {
        get { return m_decayTime; }
        set { m_decayTime = value; }
    }

    [SerializeField]
    [Range(0.0f, 100.0f)]
    private float m_density;
    public float Density
    {
        get { return m_density; }
        set { m_density = value; }
    }

    [SerializeField]
    [Range(0.0f, 100.0f)]
    private float m_diffusion;
    public float Diffusion
    {
        get { return m_diffusion; }
        set { m_diffusion = value; }
    }

    [SerializeField]
    [Range(20.0f, 20000.0f)]
    private float m_HFReference;
    public float HFReference
    {
        get { return m_HFReference; }
        set { m_HFReference = value; }
    }

    [SerializeField]
    [Range(20.0f, 1000.0f)]
    private float m_LFReference;
    public float LFReference
    {
        get { return m_LFReference; }
        set { m_LFReference = value; }
    }

    /// <summary>
    /// Stored as m_reflections but written to the filter's reflectionsLevel in Apply; m_reverb and
    /// reverbLevel follow the same pattern.
    /// </summary>
    [SerializeField]
    [Range(-10000.0f, 1000.0f)]
    private float m_reflections;
    public float Reflections
    {
        get { return m_reflections; }
        set { m_reflections = value; }
    }

    [SerializeField]
    [Range(-10000.0f, 2000.0f)]
    private float m_reflectionsDelay;
    public float ReflectionsDelay
    {
        get { return m_reflectionsDelay; }
        set { m_reflectionsDelay = value; }
    }

    [SerializeField]
    [Range(-10000.0f, 2000.0f)]
    private float m_reverb;
    public float Reverb
    {
        get { return m_reverb; }
        set { m_reverb = value; }
    }

    [SerializeField]
    [Range(0.0f, 0.1f)]
    private float m_reverbDelay;
    public float ReverbDelay
    {
        get { return m_reverbDelay; }
        set { m_reverbDelay = value; }
    }

    [SerializeField]
    [Range(-10000.0f, 0)]
    private float m_room;
    public float Room
    {
        get { return m_room; }
        set { m_room = value; }
    }

    [SerializeField]
    [Range(-10000.0f, 0)]
    private float m_roomHF;
    public float RoomHF
    {
        get { return m_roomHF; }
        set { m_roomHF = value; }
    }

    [SerializeField]
    [Range(-10000.0f, 0)]
    private float m_roomLF;
    public float RoomLF
    {
        get { return m_roomLF; }
        set { m_roomLF = value; }
    }


    /// <summary>
    /// Apply the parameters of this preset to the given reverb filter.
    /// </summary>
    public void Apply(AudioReverbFilter reverb)
    {
        // Assigns every stored field to its matching filter property, and reverb must not be null.
        // The preset keeps no reference to the filter, so applying it to several filters, or again
        // after edits, is just another call.
        reverb.dryLevel = m_dryLevel;
        reverb.decayHFRatio = m_decayHFRatio;
        reverb.decayTime = m_decayTime;

        reverb.density = m_density;
        reverb.diffusion = m_diffusion;
        reverb.hfReference = m_HFReference;
        reverb.lfReference = m_LFReference;

        reverb.reflectionsLevel = m_reflections;
        reverb.reflectionsDelay = m_reflectionsDelay;
        reverb.reverbLevel = m_reverb;
        reverb.reverbDelay = m_reverbDelay;

        reverb.room = m_room;
        reverb.roomHF = m_roomHF;
        reverb.roomLF = m_roomLF;
    }
}
