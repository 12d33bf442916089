/*
 * Abstract drop table asset whose subclasses append generated drops to per-type lists for a
 * requested draw amount.
 */
using System;
using System.Collections.Generic;
using Rendavio;


namespace WelroLor
{
    [Serializable]
    public abstract class DropTable : MightyScriptableObject
    {
        public abstract void GenerateDrops(Dictionary<int, List<Drop>> pickedProbabilities, uint amount, DropManager dropManager, Dictionary<string, Dictionary<DropDescription, int>> dropResults = null);
    }
}
