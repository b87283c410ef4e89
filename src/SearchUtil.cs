/*
 * Returns an index in an ascending float list for a given value, aimed at the first element
 * greater than it.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

public class SearchUtil {
    /// <summary>
    /// For [0, 5, 10], item 3 gives 1 and item -1 or 0 gives 0. Items 10 or 12, with no larger
    /// element, give 2, the last index.
    /// </summary>
    public static int BinarySearch([NotNull] in List<float> list, in float item) {
        var lower = 0;
        var upper = list.Count - 1;

        var mid = 0;

        /*
         * [0, (5), 10]
         * [0, 1, (2), 3, 4, 5, 6, 7, 8, (9), 10] # 5
         * [(0), 1, 2, 3, 4, (5), 6, 7, 8, 9, 10] # 5
         * [0, 1, 2, 3, (4), 5, 6, (7), 8, 9, 10] # 5
         * [0, 1, 2, (3), 4, 5, 6, 7, (8), 9, 10] # 5
         */

        try {
            do {
                mid = lower + ((upper - lower) / 2);

                if (item > list[mid]) {
                    lower = mid + 1;

                    if (lower >= list.Count) {
                        lower = list.Count - 1;
                    }
                }
                else {
                    if (mid == 0) {
                        return mid;
                    }

                    upper = mid - 1;
                }
            } while (lower != mid && upper != mid);

            // Steps forward past elements less than or equal to item, landing on the first larger
            // one when there is one.
            while (lower < list.Count - 1 && list[lower] <= item) {
                lower++;
            }

            if (list[lower] > item) {
                return lower;
            }

            if (list[upper] > item) {
                return upper;
            }

            return mid;
        }
        catch(Exception) {
            throw new ArgumentException($"{lower} {mid} {upper} {list.Count}");
        }
    }
}
