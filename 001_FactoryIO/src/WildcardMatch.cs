/*
 * Tests a string against a pattern where '?' stands for one character and '*' for any run,
 * including an empty one. EqualsWildcard records whether the pattern has '?' (1), '*' (2) or both
 * (3), rejects on length, then uses plain equality, a position-by-position check, or a star
 * search. The star search checks the literal text before the first '*' and after the last,
 * reverses the middles of both strings, and finds each star-separated piece in turn. The
 * three-argument overload lowercases both strings first.
 */
using System.Collections.Generic;

public static class WildcardMatch {
    public static bool EqualsWildcard(this string text, string wildcardString) {
        var equal = true;
        // Each scan breaks at its first hit, so each bit is added at most once.
        byte wildcardType = 0;
        var start1 = 0;
        var end1 = 0;
        var start2 = 0;
        var end2 = 0;
        var lastWildPos = 0;
        var newList = new List<char[]>();

        if(text == null || wildcardString == null) {
            return false;
        }

        var tlen = text.ToCharArray();
        var wlen = wildcardString.ToCharArray();

        for(int i = 0; i < wlen.Length; i++) {
            if(wlen[i] == '?') {
                wildcardType += 1;
                break;
            }
        }
        for(int i = 0; i < wlen.Length; i++) {
            if(wlen[i] == '*') {
                wildcardType += 2;
                break;
            }
        }

        // Without '*' the lengths must match. With '*' the text must be at least as long as the
        // non-star characters, pattern length minus star count (Split yields one piece more than
        // there are stars); 'a*b*c' needs 3. This keeps the prefix and suffix indexes inside the
        // text and the middle lengths non-negative.
        if(wildcardType == 0 || wildcardType == 1) {
            if(tlen.Length != wlen.Length) {
                return false;
            }
        }
        else if(tlen.Length < wlen.Length - (wildcardString.Split('*').Length - 1)) {
            return false;
        }

        switch(wildcardType) {
            case 0:
                equal = text == wildcardString;
                break;
            case 1:
                // Each position must match or be '?'; a mismatch is recorded and the loop
                // continues.
                for(int i = 0; i < text.Length; i++) {
                    if(tlen[i] != wlen[i] && wlen[i] != '?') {
                        equal = false;
                    }
                }
                break;
            case 2:
                // Checks the prefix; start2 becomes its length.
                for(int i = 0; i < wlen.Length; i++) {
                    if(wlen[i] != '*') {
                        if(wlen[i] != tlen[i]) {
                            return false;
                        }
                    }
                    else {
                        start2 = i;
                        break;
                    }
                }
                // Checks from the end; end2 becomes the count of characters after the last '*'.
                for(int i = 0; i < wlen.Length; i++) {
                    if(wlen[wlen.Length - 1 - i] != '*') {
                        if(wlen[wlen.Length - 1 - i] != tlen[tlen.Length - 1 - i]) {
                            return false;
                        }
                    }
                    else {
                        end2 = i;
                        break;
                    }
                }

                // The middles, stored reversed. Text 'abXcdYef' with 'ab*cd*ef' gives start2 = 2,
                // end2 = 2, sub1 'YdcX', sub2 '*dc*'.
                var sub1 = new char[tlen.Length - start2 - end2];
                var sub2 = new char[wlen.Length - start2 - end2];
                for(int i = 0; i < sub1.Length; i++) {
                    sub1[i] = tlen[tlen.Length - (1 + i) - end2];
                }
                for(int i = 0; i < sub2.Length; i++) {
                    sub2[i] = wlen[wlen.Length - (1 + i) - end2];
                }

                // Splits sub2 at each '*' into non-empty pieces; adjacent stars yield none, and
                // '*dc*' yields 'dc'.
                for(int i = 0; i < sub2.Length; i++) {
                    if(sub2[i] == '*') {
                        if(i - start1 > 0) {
                            var l = new char[i - start1];
                            for(int j = 0; j < l.Length; j++) {
                                l[j] = sub2[start1 + j];
                            }
                            newList.Add(l);
                        }
                        start1 = i + 1;
                    }
                }

                // end1 is the search position in sub1. On a mismatch it moves one step and the
                // piece restarts (j = -1 becomes 0); on a full match it jumps past the piece. In
                // the example 'dc' fails at 'Y', matches at 1, and end1 reaches 3.
                for(int i = 0; i < newList.Count; i++) {
                    for(int j = 0; j < newList[i].Length; j++) {
                        // Fails once the rest of the piece cannot fit in what remains of sub1.
                        if(newList[i].Length - 1 - j > sub1.Length - 1 - end1) {
                            return false;
                        }
                        if(newList[i][j] != sub1[end1 + j]) {
                            end1 += 1;
                            j = -1;
                        }
                        else if(j == newList[i].Length - 1) {
                            end1 += newList[i].Length;
                        }
                    }
                }

                break;
            case 3:
                // As in case 2, except that '?' in the prefix, suffix or a piece accepts any
                // character.
                for(int i = 0; i < wlen.Length; i++) {
                    if(wlen[i] != '*') {
                        if(wlen[i] != tlen[i] && wlen[i] != '?') {
                            return false;
                        }
                    }
                    else {
                        start2 = i;
                        break;
                    }
                }
                for(int i = 0; i < wlen.Length; i++) {
                    if(wlen[wlen.Length - 1 - i] != '*') {
                        if(wlen[wlen.Length - 1 - i] != tlen[tlen.Length - 1 - i] && wlen[wlen.Length - 1 - i] != '?') {
                            return false;
                        }
                    }
                    else {
                        end2 = i;
                        break;
                    }
                }

                sub1 = new char[tlen.Length - start2 - end2];
                sub2 = new char[wlen.Length - start2 - end2];
                for(int i = 0; i < sub1.Length; i++) {
                    sub1[i] = tlen[tlen.Length - (1 + i) - end2];
                }
                for(int i = 0; i < sub2.Length; i++) {
                    sub2[i] = wlen[wlen.Length - (1 + i) - end2];
                }

                for(int i = 0; i < sub2.Length; i++) {
                    if(sub2[i] == '*') {
                        if(i - start1 > 0) {
                            var l = new char[i - start1];
                            for(int j = 0; j < l.Length; j++) {
                                l[j] = sub2[start1 + j];
                            }
                            newList.Add(l);
                        }
                        start1 = i + 1;
                    }
                }

                for(int i = 0; i < newList.Count; i++) {
                    for(int j = 0; j < newList[i].Length; j++) {
                        if(newList[i].Length - 1 - j > sub1.Length - 1 - end1) {
                            return false;
                        }
                        if(newList[i][j] != '?' && newList[i][j] != sub1[end1 + j]) {
                            end1 += 1;
                            j = -1;
                        }
                        else if(j == newList[i].Length - 1) {
                            end1 += newList[i].Length;
                        }
                    }
                }
                break;
        }
        return equal;
    }

    public static bool EqualsWildcard(this string text, string wildcardString, bool ignoreCase) {
        if(ignoreCase) {
            // Lowercases both strings, then runs the case-sensitive matcher.
            return EqualsWildcard(text.ToLower(), wildcardString.ToLower());
        }
        return EqualsWildcard(text, wildcardString);
    }
}
