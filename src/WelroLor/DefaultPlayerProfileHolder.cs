/*
 * Component that holds an inspector-assigned MightyPlayerProfile and exposes it read-only through
 * PlayerProfile.
 */
using UnityEngine;
using UnityEngine.Serialization;

using Rendavio;

namespace WelroLor
{
    public class DefaultPlayerProfileHolder : MonoBehaviour
    {
        [SerializeField]
        private MightyPlayerProfile DefaultPlayerProfile;

        public MightyPlayerProfile PlayerProfile
        {
            get
            {
                return DefaultPlayerProfile;
            }
        }
    }
}
