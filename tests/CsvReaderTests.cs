/*
 * Tests CsvReader.ReadText with the CsvValueReader helpers. Each line reaches a callback as a list
 * of fields, read in order by helpers that each return the index just past the fields they used. A
 * false return from the callback stops reading. A default passed to a helper replaces a field that
 * cannot be parsed.
 */
using System.Collections.Generic;
using Mighty.Tools.Utils;
using UnityEngine;
using Xunit;

public class CsvReaderTests
{
    [Fact]
    public void ReadsTypedRowsSkipsCommentsAndStopsWhenTheCallbackSaysSo()
    {
        // Fields split on semicolons, and the blank line and the text after -- are skipped. The
        // callback sees Goblin and then Troll. Troll's boss flag makes the callback return false,
        // so Dragon is never read.
        const string text = "-- name;level;speed;boss;position;rotation\n" +
                            "Goblin;3;1.5;false;1;2;3;0;0;0;1 -- common\n" +
                            "\n" +
                            "Troll;7;0.25;true;4;5;6;0;0;0;1\n" +
                            "Dragon;99;9;true;0;0;0;0;0;0;1\n";
        var rows = new List<(string, int, float, bool, Vector3, Quaternion)>();
        new CsvReader().ReadText(text, line =>
        {
            int pos = CsvValueReader.ReadString(line, 0, out string name);
            pos = CsvValueReader.ReadInteger(line, pos, out int level);
            pos = CsvValueReader.ReadFloat(line, pos, out float speed);
            pos = CsvValueReader.ReadBoolean(line, pos, out bool boss);
            // A Vector3 uses three fields and a Quaternion four, so with the first four fields
            // that is eleven, and pos must end at line.Count.
            pos = CsvValueReader.ReadVector3(line, pos, out Vector3 position);
            pos = CsvValueReader.ReadQuaternion(line, pos, out Quaternion rotation);
            Assert.Equal(line.Count, pos);
            rows.Add((name, level, speed, boss, position, rotation));
            return !boss;
        });

        Assert.Equal(2, rows.Count);
        Assert.Equal(("Goblin", 3, 1.5f, false), (rows[0].Item1, rows[0].Item2, rows[0].Item3, rows[0].Item4));
        Assert.Equal(new Vector3(4, 5, 6), rows[1].Item5);
        Assert.Equal(1f, rows[1].Item6.w);
        Assert.True(rows[1].Item4);
    }

    [Fact]
    public void DefaultsStandInForUnreadableValues()
    {
        var line = new List<string> { "x", "", "maybe" };
        // Each helper falls back to its last argument when its field cannot be parsed.
        CsvValueReader.ReadInteger(line, 0, out int i, 7);
        CsvValueReader.ReadFloat(line, 1, out float f, 2.5f);
        CsvValueReader.ReadBoolean(line, 2, out bool b, true);
        Assert.Equal((7, 2.5f, true), (i, f, b));
        Assert.Throws<System.FormatException>(() => CsvValueReader.ReadInteger(line, 0, out int _));
    }
}
