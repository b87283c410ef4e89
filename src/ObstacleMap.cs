/*
 * Parses a comma- and newline-separated text grid of integer penalties for a building footprint.
 * The grid is sized from Size, with SizeWidth used as the second size unless it is 0. Both axes
 * are stored reversed, so the last value of the last line lands at [0,0]. GetPenalty maps a
 * position relative to the building centre to a cell and returns 0 outside the grid. A malformed
 * map logs an error and stops, leaving any unparsed cells at 0.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class ObstacleMap
{
    [NotNull]
    public int[,] matrix;
    public int sizey;
    public int sizex;

    public ObstacleMap([NotNull] string obstacleMap, [NotNull] BuildingInfo buildingInfo, [NotNull] ObjectType type)
    {
        if (obstacleMap == null) throw new ArgumentNullException(nameof(obstacleMap));
        if (buildingInfo == null) throw new ArgumentNullException(nameof(buildingInfo));
        if (type == null) throw new ArgumentNullException(nameof(type));

        sizex = type.baseInfo.Size;
        // A SizeWidth of 0 means a square footprint.
        sizey = type.baseInfo.SizeWidth == 0 ? type.baseInfo.Size : type.baseInfo.SizeWidth;
        matrix = new int[sizex, sizey];

        var lines = obstacleMap.Trim().Split('\n');
        if (lines.Length != sizey)
        {
            var err = $"Invalid obstacle map line count: {lines.Length} != {sizey}";
            
            if (type.mod != null)
                type.mod.LogError(err);
            else Debug.LogException(new Exception(err));
            return;
        }

        var l = 0;
        foreach (var line in lines)
        {
            var words = line.Trim().Split(',');
            if (words.Length != sizex)
            {
                Debug.LogException(new Exception($"Invalid obstacle map element count: {words.Length} != {sizex}"));
                return;
            }

            var j = 0;
            foreach (var word in words)
            {
                try
                {
                    var num = ExtensionMethods.ToInt(word);
                    // Example with sizex 3 and sizey 2: the first word of the first line goes to
                    // [2,1].
                    matrix[sizex - j - 1, sizey - l - 1] = num;
                }
                catch (Exception e)
                {
                    Debug.LogException(new Exception($"Error parsing obstacle map element {word} {j} {l} {sizex} {sizey}", e));
                    return;
                }

                j++;
            }

            l++;
        }
    }

    public int GetPenalty(Vector3 relpos)
    {
        // Shifts the position to the grid corner and subtracts 0.1 so halves round down. With
        // sizex 3, relpos.x 0 gives round(1.4)=1, the middle column, and -1 gives 0. With sizex 2,
        // 0.5 gives 1 and -0.5 gives 0.
        var x = Mathf.RoundToInt(relpos.x + (float) sizex / 2f - 0.1f);
        var z = Mathf.RoundToInt(relpos.z + (float) sizey / 2f - 0.1f);
        try
        {
            return matrix[x, z];
        }
        catch (Exception)
        {
            // An index outside the matrix throws, which is caught and treated as no penalty.
            return 0;
        }
    }
}
