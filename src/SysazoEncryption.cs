/*
 * Reversible hex encoding for stored license values. EncryptString XORs each character with 9000,
 * keeps the low byte as two uppercase hex digits and reverses the whole string, and DecryptString
 * undoes this: 'A' becomes "96" and back.
 */
using System;
using System.Linq;

namespace CleanUp
{
    public static class SysazoEncryption
    {
        public static string EncryptString(string input)
        {
            int strLen = input.Length;
            string pResult = string.Empty;


            for (int i = 0; i < strLen; i++)
            {
                // Only the low byte survives, so characters above 0xFF do not round-trip.
                byte nValue = (byte)(input[i] ^ 9000);
                pResult += nValue.ToString("X2");
            }

            pResult = new string(pResult.Reverse().ToArray());
            return pResult;
        }

        public static string DecryptString(string input)
        {
            input = new string(input.Reverse().ToArray());

            int strLen = input.Length;
            string sOutChar = "";

            while (input.Length > 0)
            {
                // An odd-length input leaves one final digit, which is parsed on its own.
                string sBytes = input.Length > 1 ? input.Substring(0, 2) : input;
                input = input.Length > 2 ? input.Substring(2) : "";

                byte nValue = (byte)(Convert.ToByte(sBytes, 16) ^ 9000);
                sOutChar += ((char)(nValue)).ToString();
            }

            return sOutChar;
        }
    }
}
