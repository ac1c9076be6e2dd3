/*
 * Copies a string into a ushort native array and parses a character slice as a double without
 * building managed strings. TryParseDouble trims whitespace and one leading sign, then validates
 * the rest in one pass. During that pass it records the positions of the dot, the exponent marker
 * and the first exponent digit. It then sums the integer, fraction and exponent digits from those
 * positions.
 */
using System;
using Unity.Collections;

public static class NativeArrayStringExtensions
{
    /// <summary>
    /// Writes only when the array can hold the whole string; otherwise nothing is written. Elements
    /// past the string's length stay as they were.
    /// </summary>
    public static void CopyTo(this string str, NativeArray<ushort> c)
    {
        if (c.Length >= str.Length)
        {
            for (int i = 0; i < str.Length; i++)
            {
                c[i] = str[i];
            }
        }
    }

    /// <summary>
    /// Accepts digits, at most one dot before any exponent, and an e or E that needs a mantissa
    /// digit before it and a sign or digit right after it.
    /// </summary>
    public static bool TryParseDouble(this ArrayString.Slice slice, out double val)
    {
        val = 0;
        int start = -1;
        bool sawSign = false;
        int i = 0;
        for (; i < slice.Length; i++)
        {
            var c = slice[i];
            if (c == ' ' || c == '\t' || c == '\n' || c == '\r') continue;
            if (c == '+')
            {
                i++;
                break;
            }
            else if (c == '-')
            {
                i++;
                sawSign = true;
                break;
            }
            else break;
        }
        // A second sign, as in "--1", is left inside the range and fails validation below.
        start = i;
        int end = -1;
        for (end = slice.Length - 1; end >= start; end--)
        {
            var c = slice[end];
            if (c == ' ' || c == '\t' || c == '\n' || c == '\r') continue;
            break;
        }
        // end is now exclusive; if only whitespace follows start, it equals start.
        end++;

        // validate remainder
        int dotPos = -1;
        int expStart = -1;
        // -2 means no exponent yet, so no pos can satisfy inE == pos - 1 before an e is seen.
        int inE = -2;
        bool expNegative = false;
        bool noDigitYet = true;
        for (int pos = start; pos < end; pos++)
        {
            var c = slice[pos];
            if (c == '.')
            {
                // begin decimal mode
                if (dotPos == -1 && inE == -2) dotPos = pos;
                else return false; // fail already encountered
            }
            else if (c == 'e' || c == 'E')
            {
                // begin exponent mode
                if (noDigitYet) return false; // fail can't start with e
                else if (inE == -2) inE = pos;
                else return false; // fail already encountered
            }
            else if (c == '+' && inE == pos - 1)
            {
                if (pos + 1 >= end) return false; // fail cannot end with exponent sign
                expStart = pos + 1;
            }
            else if (c == '-' && inE == pos - 1)
            {
                if (pos + 1 >= end) return false; // fail cannot end with exponent sign
                expStart = pos + 1;
                expNegative = true;
            }
            else if (char.IsDigit(c))
            {
                if (inE == pos - 1) expStart = pos;
                else noDigitYet = false;
            }
            else
            {
                // fail
                return false;
            }
        }
        // if we started exponent mode, at least one exponent char should have been found, otherwise fail
        if (inE >= 0 && expStart < 0)
        {
            return false; // failed to find positive, negative, or number after the e or E token
        }

        // parse exponent
        double exp = 0d;
        if (expStart >= 0)
        {
            int currMul = 1;
            for (int it = end - 1; it >= expStart; it--)
            {
                // Digits are read right to left with a growing power of ten, so exponent "12"
                // gives 2 + 1*10 = 12.
                exp += Char.GetNumericValue(slice[it]) * currMul;
                currMul *= 10;
            }
            if (expNegative) exp *= -1;
        }

        // parse decimal
        double decVal = 0d;
        if (dotPos >= 0)
        {
            double currLogMul = 0.1;
            int until = end;
            if (inE > 0) until = inE;
            for (int it = dotPos + 1; it < until; it++)
            {
                decVal += Char.GetNumericValue(slice[it]) * currLogMul;
                currLogMul *= 0.1;
            }
        }

        // parse whole value
        double wholeValue = 0d;
        int lastIt = end;
        if (inE >= 0) lastIt = inE;
        // Validation only allows the dot before the e, so when both exist the dot is what ends the
        // integer part.
        if (dotPos >= 0) lastIt = dotPos;
        if (lastIt > start)
        {
            double currMul = 1;
            for (int it = lastIt - 1; it >= start; it--)
            {
                wholeValue += Char.GetNumericValue(slice[it]) * currMul;
                currMul *= 10;
            }
        }
        // Example "-1.5e-3": whole 1, fraction 0.5 (digits between dot and e), exponent -3, so 1.5
        // * 10^-3 = 0.0015, then negated by sawSign to -0.0015.
        val = (wholeValue + decVal) * Math.Pow(10, exp);
        if (sawSign) val *= -1;
        return true;
    }
}
