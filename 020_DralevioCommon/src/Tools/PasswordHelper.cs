/*
 * Builds random passwords from lowercase, uppercase and digit sets using a cryptographic
 * generator; NextInt supplies unbiased integers, and the final three characters favour sets that
 * have not been used yet.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dralevio.Common.Tools
{
    public class PasswordHelper
    {
        public static string GeneratePassword(int passwordLength = 15)
        {
            StringBuilder sb = new StringBuilder(passwordLength);
            String[] letters = { "abcdefghijkmnopqrstuvwxyz", "ABCDEFGHJKLMNPRSTUVWXYZ", "23456789" };
            int[] letterCount = new int[3];
            int[] selected = new int[3];
            for (int i = 0; i < 3; i++)
                letterCount[i] = letters[i].Length;
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < passwordLength - 3; i++)
                {
                    int index = NextInt(random, 3);
                    sb.Append(letters[index][NextInt(random, letterCount[index])]);
                    // Per-set counts let the final loop find sets that have not been used yet.
                    selected[index]++;
                }
                // Fills the final three slots; with passwordLength below 3 only this loop runs, so
                // three characters still result.
                for (int i = passwordLength - 3; i < passwordLength; i++)
                {
                    int index = NextInt(random, 1000);
                    // Checks up to four consecutive sets for an unused one; e.g. index 500 starts
                    // at set 2 and, if that set is unused, appends "23456789"[500 % 8], which is
                    // '6'.
                    for (int j = 0; j < 4; j++)
                    {
                        if (selected[index % 3] == 0)
                            break;
                        index++;
                    }
                    sb.Append(letters[index % 3][index % letterCount[index % 3]]);
                    selected[index % 3]++;
                }
            }
            return sb.ToString();
        }

        private static int NextInt(RandomNumberGenerator random, int maxValue)
        {
            byte[] buffer = new byte[4];
            // Draws at or above limit are retried so each remainder is equally likely.
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxValue);
            uint value;
            do
            {
                random.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);
            return (int)(value % (uint)maxValue);
        }
    }
}
