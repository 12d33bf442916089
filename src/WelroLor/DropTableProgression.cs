/*
 * Holds drop table progress for saving: per table, and per drop description identified by ID and
 * amount, it keeps the picked count, draws since the last pick and two timestamps.
 * DropTableProgression finds or creates the table entry and DropTableSavedData finds or creates
 * the description entry, so SaveData inserts or updates. AssignData writes the saved values back
 * onto a live description.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Rendavio;

namespace WelroLor
{
    // This class contains all the save data for the DropTableManager
    [System.Serializable]
    public class DropDescriptionSavedData
    {
        public string ID;
        public uint   Amount;

        /// <summary>
        /// Counts are bytes, so SaveData keeps only their low eight bits (0 to 255).
        /// </summary>
        public byte   PickedCount;
        public byte   DrawCountSincePicked;
        /// <summary>
        /// DateTime values in ToBinary form, which also keeps the DateTime kind; AssignData decodes
        /// them with FromBinary.
        /// </summary>
        public long   ReplacementTime;
        public long   GuarantedTime;                      

        public DropDescriptionSavedData(string id, uint amount)
        {
            ID = id;
            Amount = amount;
        }

        public void SetData(byte pickedCount, byte drawCount, long replacementTime, long guarantedTime)
        {
            PickedCount = pickedCount;
            DrawCountSincePicked = drawCount;
            ReplacementTime = replacementTime;
            GuarantedTime = guarantedTime;
        }

        public void AssignData(DropDescription descr)
        {
            descr.PickedCount = PickedCount;
            descr.DrawCountSincePicked = DrawCountSincePicked;
            descr.ReplacementTime = DateTime.FromBinary(ReplacementTime);
            descr.GuarantedTime = DateTime.FromBinary(GuarantedTime);
        }
    }

    [System.Serializable]
    public class DropTableSavedData
    {
        public string ID;
        public List<DropDescriptionSavedData> DropDescriptions = new List<DropDescriptionSavedData>();

        public DropTableSavedData(string id)
        {
            ID = id;
        }

        public DropDescriptionSavedData GetDropDescriptionSavedData(DropDescription descr)
        {
            for (int i = 0; i < DropDescriptions.Count; ++i)
            {
                DropDescriptionSavedData savedDescr = DropDescriptions[i];
                // A description matches only when both ID and Amount are equal, so the same ID
                // with two amounts gets two entries.
                if (descr.ID == savedDescr.ID && descr.Amount == savedDescr.Amount)
                    return savedDescr;
            }
            return null;
        }

        public void SaveData(DropDescription descr)
        {
            DropDescriptionSavedData data = GetDropDescriptionSavedData(descr);
            if(data == null)
            {
                data = new DropDescriptionSavedData(descr.ID, descr.Amount);
                DropDescriptions.Add(data);
            }

            // Overwrites all four values on every save.
            data.SetData((byte)descr.PickedCount, (byte) descr.DrawCountSincePicked, descr.ReplacementTime.ToBinary(), descr.GuarantedTime.ToBinary());
        }
    }

    [System.Serializable]
    public class DropTableProgression
    {
        public List<DropTableSavedData> DropTables = new List<DropTableSavedData>();

        public DropTableProgression(){}

        public DropTableSavedData GetDropTableSavedData(string id)
        {
            // Linear search by table id; returns null when the id has no entry yet.
            for (int i = 0; i < DropTables.Count; ++i )
            {
                DropTableSavedData data = DropTables[i];
                if (id == data.ID)
                    return data;
            }
            return null;
        }

        public void SaveData(string id, DropDescription descr)
        {
            DropTableSavedData dropTableData = GetDropTableSavedData(id);
            if(dropTableData == null)
            {
                dropTableData = new DropTableSavedData(id);
                DropTables.Add(dropTableData);
            }

            dropTableData.SaveData(descr);
            
        }
    }
}
