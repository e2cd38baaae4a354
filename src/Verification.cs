/*
 * Compares an expected and an actual byte array position by position and returns one VError per
 * differing byte, in address order. The overloads differ only in what else they report: a per-byte
 * XOR map, a total of flipped bits, or a progress figure. All of them throw ArgumentException when
 * the lengths differ. The first three stop with OverwriteException at the first byte where the
 * actual value sets a bit the expected one lacks.
 */
using System;
using System.Collections.Generic;

namespace Fenbevel
{
    public static class Verification
    {
        /// <summary>
        /// Also fills xored with exp XOR act for each differing byte, leaving zero elsewhere, and
        /// sets progress.
        /// </summary>
        public static List<VError> getList(byte[] exp, byte[] act, out byte[] xored, ref float progress)
        {
            if (exp.Length != act.Length)
            {
                throw new ArgumentException("Не совпадает размерность массивов.");
            }

            var ret = new List<VError>();
            xored = new byte[exp.Length];

            int biterrh = 0;
            for (uint i = 0; i < act.Length; i++)
            {
                var p = VError.Get(i, exp[i], act[i]);
                if (p != null)
                {
                    if (p.isOverwritten)
                    {
                        // Thrown before the list and map are finished, so the caller gets no
                        // partial result.
                        throw new OverwriteException();
                    }
                    xored[i] = (byte)(exp[i] ^ act[i]);
                    ret.Add(p);
                    biterrh += p.bitErrors;
                }
            }
            var ok = exp.Length * 8 - biterrh;
            // Integer arithmetic gives a result from 0 to 90. For example, 2 bytes with 3 flipped
            // bits give ok = 13 and 13 * 90 / 16 = 73, stored as 73.0. Empty arrays divide by zero
            // and throw DivideByZeroException.
            progress = ok * 90 / (exp.Length * 8);
            return ret;

        }
        /// <summary>
        /// Same check, but reports the total of flipped bits in biterrors, replacing its old value.
        /// </summary>
        public static List<VError> getList(byte[] exp, byte[] act, ref int biterrors, ref float progress)
        {
            if (exp.Length != act.Length)
            {
                throw new ArgumentException("Не совпадает размерность массивов.");
            }

            var ret = new List<VError>();
            int biterrh = 0;
            for (uint i = 0; i < act.Length; i++)
            {
                var p = VError.Get(i, exp[i], act[i]);
                if (p != null)
                {
                    if (p.isOverwritten)
                    {
                        throw new OverwriteException();
                    }
                    ret.Add(p);
                    biterrh += p.bitErrors;
                }
            }
            biterrors = biterrh;
            var ok = exp.Length * 8 - biterrh;
            progress = ok * 90 / (exp.Length * 8);
            
            return ret;

        }
        /// <summary>
        /// Adds flipped bits onto the caller's biterrors without resetting it, so pass 0 for a
        /// fresh count; it computes no progress.
        /// </summary>
        public static List<VError> getList(byte[] exp, byte[] act, out byte[] xored, ref int biterrors)
        {
            if (exp.Length != act.Length)
            {
                throw new ArgumentException("Не совпадает размерность массивов.");
            }

            var ret = new List<VError>();
            xored = new byte[exp.Length];
            for (uint i = 0; i < act.Length; i++)
            {
                var p = VError.Get(i, exp[i], act[i]);
                if (p != null)
                {
                    if (p.isOverwritten)
                    {
                        throw new OverwriteException();
                    }
                    xored[i] = (byte)(exp[i] ^ act[i]);
                    ret.Add(p);
                    biterrors += p.bitErrors;
                }
            }
            return ret;

        }

        /// <summary>
        /// Here data is the actual image and sample the expected one. biterrors is reset to 0, and
        /// overwritten bits are listed like any other difference instead of throwing.
        /// </summary>
        public static List<VError> getList(byte[] data, byte[] sample, ref int biterrors)
        {
            if(data.Length != sample.Length)
            {
                throw new ArgumentException("Не совпадает размерность массивов.");
            }

            var ret = new List<VError>();
            biterrors = 0;

            for(uint i = 0; i < sample.Length; i++)
            {
                var p = VError.Get(i, sample[i], data[i]);
                if(p != null)
                {
                    ret.Add(p);
                    biterrors += p.bitErrors;
                }
            }

            return ret;

        }
    }
}
