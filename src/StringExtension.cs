/*
 * Picks Korean postpositions by whether a word's last syllable ends in a final consonant.
 */
using System.Linq;

public static class StringExtension
{
    public static bool isExistBottom(this char character)
    {
        // Hangul syllables come in runs of 28 per initial and vowel pair, the first having no
        // final consonant: '가' gives 0, so false, and '각' gives 1, so true. Other characters go
        // through the same arithmetic unchecked.
        if ((character - '가') % 28 == 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public static string GetEulReul(this string word)
    {
        // An empty word yields an empty string.
        if (word.Length > 0)
        {
            if (isExistBottom(word.Last()))
            {
                return "을";
            }
            else
            {
                return "를";
            }
        }
        return string.Empty;
    }

    public static string GetGaI(this string word)
    {
        if (word.Length > 0)
        {
            if (isExistBottom(word.Last()))
            {
                return "이";
            }
            else
            {
                return "가";
            }
        }
        return string.Empty;
    }
}
