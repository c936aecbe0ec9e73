/*
 * Splits on one character and, if fewer than minelems parts result, copies them into a longer
 * array whose extra entries stay null.
 */
using System;

namespace MivaVel
{
    class StringSupport
    {
        internal static string[] SplitString(string str, char chr, int minelems)
        {
            string[] bits = str.Split(chr);
            if (bits.Length < minelems)
            {
                string[] larger = new string[minelems];
                for (int idx = 0; idx < bits.Length; idx++)
                    larger[idx] = bits[idx];
                bits = larger;
            }
            return bits;
        }
    }
}
