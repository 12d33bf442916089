/*
 * Serializable drop entry holding a drop table name and an unsigned draw amount.
 */
using System;

namespace WelroLor
{
    [Serializable]
    public struct MightyDropDefinition
    {
        public string DropTableName;
        public uint DrawAmount;
    }
}
