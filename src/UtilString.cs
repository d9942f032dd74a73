/*
 * Static string helpers for chopping text into fixed-size chunks, capitalizing a word, and joining
 * path segments.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public class UtilString {
    public static string[] Chop(string value, int length) {
        // Ceiling division: 10 characters with length 4 gives 3 chunks of 4, 4 and 2. An empty
        // string gives an empty array, and a length of 0 throws DivideByZeroException.
        int loopCount = (value.Length + length - 1) / length;
        string[] resultArray = new string[loopCount];
        int valueLength = value.Length;
        for (int i = 0; i < loopCount; i++) {
            // it's crucial that you use <length> instead of i * length
            // since Mathf.Min won't work correctly used this way
            resultArray[i] = value.Substring(i * length, Mathf.Min(length, valueLength));
            valueLength -= length;
        }
        return resultArray;
    }
    public static string UpperFirst(string text) {
        // Upper-cases the first character and lower-cases the rest, so "hELLO" becomes "Hello". An
        // empty string throws on text[0].
        return char.ToUpper(text[0]) + (text.Length > 1 ? text.Substring(1).ToLower() : string.Empty);
    }
    public static string CombinePaths(params string[] paths) {
        if (paths == null) {
            throw new ArgumentNullException("paths");
        }
        // Folds left with Path.Combine, so a rooted later segment replaces everything before it.
        // An empty array throws InvalidOperationException.
        return paths.Aggregate(Path.Combine);
    }
}
