/*
 * Contract each time-limited event fulfils: restore from save, report activity, build its UI.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public abstract class TimeLimitedEvent
    {
        public abstract void SetupFromSave(TimeLimitedEventSave timeLimitedEventSave);

        public abstract bool IsActive();

        public abstract void InitializeUI();
    }
}
