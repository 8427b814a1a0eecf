using System.Collections.Generic;
using UnityEngine;

// Straight-line vector letters. Each glyph sits in a box 4 cells wide and 6
// high with (0, 0) at the bottom-left; Draw.Text scales a cell to size/6 and
// advances 6 cells a character, leaving a 2-cell gap between glyphs.
public static class VectorFont {
    /// <summary>
    /// One row per character: the character, a space, then its strokes separated by '|'. A stroke
    /// is a polyline of points separated by spaces, each point two digits x then y, so "00 46" is
    /// one line from the bottom-left corner to the top-right.
    /// </summary>
    static readonly string[] Table = {
        "A 00 04 26 44 40|03 43",
        "B 00 06 36 45 44 33 03|33 42 41 30 00",
        "C 45 36 16 05 01 10 30 41",
        "D 00 06 26 44 42 20 00",
        "E 46 06 00 40|03 33",
        "F 46 06 00|03 33",
        "G 45 36 16 05 01 10 30 41 43 23",
        "H 00 06|40 46|03 43",
        "I 16 36|26 20|10 30",
        "J 46 41 30 10 01 02",
        "K 00 06|46 03 40",
        "L 06 00 40",
        "M 00 06 23 46 40",
        "N 00 06 40 46",
        "O 10 01 05 16 36 45 41 30 10",
        "P 00 06 36 45 44 33 03",
        "Q 10 01 05 16 36 45 41 30 10|22 40",
        "R 00 06 36 45 44 33 03|23 40",
        "S 01 10 30 41 42 33 13 04 05 16 36 45",
        "T 06 46|26 20",
        "U 06 01 10 30 41 46",
        "V 06 20 46",
        "W 06 00 23 40 46",
        "X 06 40|00 46",
        "Y 06 23 46|23 20",
        "Z 06 46 00 40",
        "0 10 01 05 16 36 45 41 30 10|01 45",
        "1 15 26 20|10 30",
        "2 05 16 36 45 44 00 40",
        "3 05 16 36 45 44 33 13|33 42 41 30 10 01",
        "4 42 02 36 30",
        "5 46 06 04 34 43 41 30 10 01",
        "6 45 36 16 05 01 10 30 41 42 33 03",
        "7 06 46 20",
        "8 13 04 05 16 36 45 44 33 13 02 01 10 30 41 42 33",
        "9 01 10 30 41 45 36 16 05 04 13 43",
        ". 10 20 21 11 10",
        ", 12 22 21 10",
        ": 11 21 22 12 11|14 24 25 15 14",
        "' 26 24",
        "- 13 33",
        "+ 03 43|25 21",
        "/ 00 46",
        "( 36 24 22 30",
        ") 16 24 22 10",
    };

    // Parsed once, the first time any glyph is asked for.
    static Dictionary<char, Vector2[][]> glyphs;

    /// <summary>
    /// The strokes of one character, or null where it has none (space, or a character missing
    /// from the table), which Draw.Text leaves as a gap. Lower case reads as upper case.
    /// </summary>
    public static Vector2[][] Get(char ch) {
        if (glyphs == null) Parse();
        glyphs.TryGetValue(char.ToUpperInvariant(ch), out Vector2[][] g);
        return g;
    }

    /// <summary>
    /// Width of a string in cells: 6 a character, less the 2-cell gap after the last, so "AB" is
    /// 10 and an empty string 0.
    /// </summary>
    public static int Width(string s) {
        return string.IsNullOrEmpty(s) ? 0 : s.Length * 6 - 2;
    }

    static void Parse() {
        glyphs = new Dictionary<char, Vector2[][]>();
        foreach (string row in Table) {
            string[] strokes = row.Substring(2).Split('|');
            var g = new Vector2[strokes.Length][];
            for (int i = 0; i < strokes.Length; i++) {
                string[] pts = strokes[i].Split(' ');
                g[i] = new Vector2[pts.Length];
                for (int k = 0; k < pts.Length; k++)
                    g[i][k] = new Vector2(pts[k][0] - '0', pts[k][1] - '0');
            }
            glyphs[row[0]] = g;
        }
    }
}
