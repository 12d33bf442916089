/*
 * Names two material aliases: Environment at 0 and Firehole at 1.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    public enum MightyMaterialAlias
    {
        Environment,
        Firehole,
    }
}
