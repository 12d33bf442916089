using System.Collections.Generic;
using Mighty.Tools.Utils;
using UnityEngine;

/// <summary>
/// Comma-separated data files (TextAssets) read through the project's CsvReader; blank lines and
/// "--" comment lines are skipped.
/// </summary>
public static class CSVParser
{
    private const char c_separator = ',';

    /// <summary>
    /// One array of fields per row.
    /// </summary>
    public static List<string[]> ParseCSVFileToStringArray(TextAsset csvFile)
    {
        List<string[]> rows = new List<string[]>();

        CsvReader reader = new CsvReader(c_separator);
        reader.ReadTextAsset(csvFile, line =>
        {
            string[] fields = new string[line.Count];
            for (int i = 0; i < line.Count; ++i)
            {
                fields[i] = line[i].Trim();
            }

            rows.Add(fields);
            return true;
        });

        return rows;
    }

    /// <summary>
    /// The first field of each row.
    /// </summary>
    public static List<string> ParseCSVFileToStringList(TextAsset csvFile)
    {
        List<string> values = new List<string>();

        foreach (string[] row in ParseCSVFileToStringArray(csvFile))
        {
            values.Add(row[0]);
        }

        return values;
    }
}
