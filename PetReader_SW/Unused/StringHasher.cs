/*
 * Computes a 32-bit FNV-1a hash of a string, one UTF-16 char at a time; null hashes to 0.
 */
using System;

internal sealed class StringHasher
{
    internal static UInt32 ComputeStringHash(string s)
    {
        UInt32 val = 0;
        if (s != null)
        {
            val = 2166136261;
            for (int i = 0; i < s.Length; i++)
                val = (s[i] ^ val) * 16777619;
        }
        return val;
    }
}
