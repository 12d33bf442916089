/*
 * Asset holding the four buff effects used by the cheats: invincibility, one-shot attack, MaxCHC
 * and MaxCHD.
 */
using JetBrains.Annotations;
using UnityEngine;
using Rendavio;

namespace WelroLor.Cheats
{
    public class MightyCheatsData : MightyScriptableObject
    {
        public BuffEffect      InvincibilityBuffData;
        public BuffEffect      OneShotAttackBuffData;
        public BuffEffect      MaxCHCBuffData;
        public BuffEffect      MaxCHDBuffData;
    }
}
