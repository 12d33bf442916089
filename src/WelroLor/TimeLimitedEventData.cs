/*
 * Serializable config base that creates its matching runtime event.
 */
using System;
using UnityEngine.Serialization;

namespace WelroLor
{
    [Serializable]
    public abstract class TimeLimitedEventData
    {
        public abstract TimeLimitedEvent GenerateTimeLimitedEvent();
    }
}
