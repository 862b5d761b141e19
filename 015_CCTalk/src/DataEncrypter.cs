namespace CCTalk;

/// <summary>
/// Encrypts and decrypts CCTalk frame bytes using a numeric key.
/// </summary>
public static class DataEncrypter
{
    /// <summary>
    /// Bit positions used to calculate the feedback bit of each shift round.
    /// </summary>
    private static readonly byte[] TapTable = { 7, 4, 5, 3, 1, 2, 3, 2, 6, 1 };

    /// <summary>
    /// Number of shift rounds performed.
    /// </summary>
    private const int ShiftRounds = 12;

    /// <summary>
    /// Encrypts a part of a buffer in place.
    /// </summary>
    /// <param name="buffer">
    /// The buffer to encrypt.
    /// </param>
    /// <param name="offset">
    /// The index of the first byte to encrypt.
    /// </param>
    /// <param name="size">
    /// The number of bytes to encrypt.
    /// </param>
    /// <param name="key">
    /// The encryption key.
    /// </param>
    public static void EncryptData(byte[] buffer, int offset, int size, int key)
    {
        byte[] keyDigits = GetKeyDigits(key);

        var mask = (byte)~((16 * keyDigits[0]) + keyDigits[4]);
        for (var idx = 0; idx < size; idx++)
        {
            buffer[offset + idx] ^= mask;
        }

        for (var idx = 0; idx < size; idx++)
        {
            if ((keyDigits[3] & (1 << (idx % 4))) != 0)
            {
                buffer[offset + idx] = ReverseBits(buffer[offset + idx]);
            }
        }

        for (var round = 0; round < ShiftRounds; round++)
        {
            int carry = (buffer[offset + size - 1] & 1) != 0 ? 128 : 0;
            for (var idx = 0; idx < size; idx++)
            {
                if ((buffer[offset + idx] & (1 << TapTable[(keyDigits[1] + idx) % 10])) != 0)
                {
                    carry ^= 128;
                }
            }

            for (var idx = 0; idx < size; idx++)
            {
                int nextCarry = (buffer[offset + idx] & 1) != 0 ? 128 : 0;
                if (((keyDigits[5] ^ 99) & (1 << ((round + idx) % 8))) != 0)
                {
                    nextCarry ^= 128;
                }

                buffer[offset + idx] = (byte)((buffer[offset + idx] >> 1) + carry);
                carry = nextCarry;
            }
        }

        mask = (byte)((16 * keyDigits[2]) + keyDigits[2]);
        for (var idx = 0; idx < size; idx++)
        {
            buffer[offset + idx] ^= mask;
        }
    }

    /// <summary>
    /// Decrypts a part of a buffer in place.
    /// </summary>
    /// <param name="buffer">
    /// The buffer to decrypt.
    /// </param>
    /// <param name="offset">
    /// The index of the first byte to decrypt.
    /// </param>
    /// <param name="size">
    /// The number of bytes to decrypt.
    /// </param>
    /// <param name="key">
    /// The encryption key.
    /// </param>
    public static void DecryptData(byte[] buffer, int offset, int size, int key)
    {
        byte[] keyDigits = GetKeyDigits(key);

        var mask = (byte)((16 * keyDigits[2]) + keyDigits[2]);
        for (var idx = 0; idx < size; idx++)
        {
            buffer[offset + idx] ^= mask;
        }

        for (var round = ShiftRounds - 1; round >= 0; round--)
        {
            int carry = (buffer[offset] & 128) != 0 ? 1 : 0;
            for (var idx = 0; idx < size; idx++)
            {
                if ((buffer[offset + idx] & (1 << (TapTable[(keyDigits[1] + idx) % 10] - 1))) != 0)
                {
                    carry ^= 1;
                }
            }

            for (var idx = size - 1; idx >= 0; idx--)
            {
                int nextCarry = (buffer[offset + idx] & 128) != 0 ? 1 : 0;
                if (((keyDigits[5] ^ 99) & (1 << ((round + idx - 1) % 8))) != 0)
                {
                    nextCarry ^= 1;
                }

                buffer[offset + idx] = (byte)((buffer[offset + idx] << 1) + carry);
                carry = nextCarry;
            }
        }

        for (var idx = 0; idx < size; idx++)
        {
            if ((keyDigits[3] & (1 << (idx % 4))) != 0)
            {
                buffer[offset + idx] = ReverseBits(buffer[offset + idx]);
            }
        }

        mask = (byte)~((16 * keyDigits[0]) + keyDigits[4]);
        for (var idx = 0; idx < size; idx++)
        {
            buffer[offset + idx] ^= mask;
        }
    }

    /// <summary>
    /// Splits the key into its six lowest decimal digits, most significant first.
    /// </summary>
    private static byte[] GetKeyDigits(int key)
    {
        var keyDigits = new byte[6];
        for (var idx = 0; idx < 6; idx++)
        {
            keyDigits[5 - idx] = (byte)(key % 10);
            key /= 10;
        }

        return keyDigits;
    }

    /// <summary>
    /// Reverses the bit order of a byte.
    /// </summary>
    private static byte ReverseBits(byte value)
    {
        var reversed = 0;
        for (var bit = 0; bit < 8; bit++)
        {
            if ((value & (1 << bit)) != 0)
            {
                reversed += 128 >> bit;
            }
        }

        return (byte)reversed;
    }
}
