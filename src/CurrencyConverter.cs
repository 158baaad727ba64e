/*
 * Formats large doubles for display by grouping digits in threes. The count of thousand-groups
 * picks a unit of 1000^n, and the value is shown to one decimal in that unit with a letter suffix;
 * ToCurrency instead gives a plain comma-grouped whole number.
 */
using System;
using UnityEngine;

public static class CurrencyConverter {
    public static int GetThreeZeroCount(this double value) {
        string numberString = value.ToString("0.");
        int digitCount = numberString.Length;
        // Example: 12345.6 formats as "12346", which has 5 digits, so (5-1)/3 = 1; 999 gives 0 and
        // 1000 gives 1.
        int threeZeroCount = (digitCount - 1) / 3;
        return threeZeroCount;
    }

    public static double ToExtensionCurrency(this double value) {
        value = Math.Round(value, 1);
        int threeZeroCount = GetThreeZeroCount(value);
        double standard = Math.Pow(1000, threeZeroCount);
        // Example: 12345 has one group, so the unit is 1000; 12.345 rounds to 12.3, and the result
        // is 12300.
        double result = Math.Round(value / standard, 1) * standard;
        return result;
    }

    public static string ToExtensionCurrencyString(this double value) {
        int threeZeroCount = GetThreeZeroCount(value);
        double standard = Math.Pow(1000, threeZeroCount);
        double result = Math.Round(value / standard, 1);
        // Groups 1–26 map to A–Z, and 27 onward map to a, b and so on. Example: 1234567 has 2
        // groups, so the unit is 1e6 and the output is "1.2 B".
        string resultString = (threeZeroCount > 26) ? result.ToString() + " " + (char)('a' + (threeZeroCount - 27)) :
            (threeZeroCount > 0) ? result.ToString() + " " + (char)('A' + (threeZeroCount - 1)) : result.ToString();
        return resultString;
    }

    public static string ToExtensionCurrencyString(this CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble value) {
        return ((double)value).ToExtensionCurrencyString();
    }

    public static string ToCurrency(this double value) {
        return value.ToString("#,##0");
    }

    public static string ToCurrency(this CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble value) {
        return ((double)value).ToCurrency();
    }

    public static string ToCurrency(this long value) {
        return value.ToString("#,##0");
    }
}
