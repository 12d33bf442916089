/*
 * Marks fields with a boolean flag that is stored when the attribute is constructed.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class BuiltInUnityAttribute : Attribute {
    public BuiltInUnityAttribute(bool state) {
        IsBuiltInUnitySettings = state;
    }

    bool IsBuiltInUnitySettings { get; set;}
}
