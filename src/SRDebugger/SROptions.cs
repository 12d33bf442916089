using SRF;
using UnityEngine;
using SRDebugger.Internal;

namespace SRDebugger
{
    /// <summary>
    /// Called when debug action has completed.
    /// </summary>
    /// <param name="success">True if successful.</param>
    public delegate void ActionCompleteCallback(bool success);
}
