/*
 * Loads tables of int, long, float and double constants from an embedded manifest resource and
 * serves them by index. It also turns byte blobs into arrays with BinaryFormatter. Both paths pass
 * their input through ResourceDecryptor.Decrypt, which reads an XOR-masked header and then may
 * DES-decrypt the payload, pass it to bk.nf, or copy it as is into a rewound MemoryStream. When no
 * key is embedded, Decrypt checks an RSA signature over the SHA-1 hash of that output. The store
 * is built once, on first access to ConstantStore, and reads its four sections in a fixed order:
 * ints, longs, floats, doubles.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

internal class ConstantTable
{
    /// <summary>
    /// Throws if index is outside the loaded table, and also throws when that section had no
    /// entries, because Load then leaves the array null.
    /// </summary>
    public static int GetInt32(int index)
    {
        return ConstantTable.ConstantStore.Instance.IntValues[index];
    }

    public static long GetInt64(int index)
    {
        return ConstantTable.ConstantStore.Instance.LongValues[index];
    }

    public static float GetSingle(int index)
    {
        return ConstantTable.ConstantStore.Instance.FloatValues[index];
    }

    public static double GetDouble(int index)
    {
        return ConstantTable.ConstantStore.Instance.DoubleValues[index];
    }

    /// <summary>
    /// Touching ConstantStore here also runs its static constructor, so the first call loads the
    /// constant tables even if none are read.
    /// </summary>
    public static Array Deserialize(byte[] data)
    {
        return ConstantTable.ConstantStore.Deserialize(data);
    }

    /// <summary>
    /// Builds the resource name by XORing each character with 94; the backward loop gives the same
    /// result as a forward one, since each character is handled on its own.
    /// </summary>
    public static string DecodeText()
    {
        char[] array = "7\a\u0004$".ToCharArray();
        for (int num = array.Length - 1; num >= 0; num--)
        {
            checked
            {
                array[num] = (char)(94 ^ (int)array[num]);
            }
        }
        return new string(array);
    }

    private delegate string NameProvider();

    private class ConstantStore
    {
        private static readonly ConstantTable.NameProvider resourceName;

        internal static readonly ConstantTable.ConstantStore Instance;

        internal int[] IntValues;

        internal long[] LongValues;

        internal float[] FloatValues;

        internal double[] DoubleValues;

        /// <summary>
        /// resourceName must be assigned before Instance is built, because the private constructor
        /// invokes it; swapping these two lines would leave it null during construction.
        /// </summary>
        static ConstantStore()
        {
            ConstantStore.resourceName = new ConstantTable.NameProvider(ConstantTable.DecodeText);
            ConstantStore.Instance = new ConstantTable.ConstantStore();
        }

        private ConstantStore()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // If the named resource is absent, GetManifestResourceStream returns null and the
            // BinaryReader inside Decrypt throws.
            Stream stream = ResourceDecryptor.Decrypt(assembly.GetManifestResourceStream(ConstantStore.resourceName.Invoke()));
            this.Load(stream);
        }

        private void Load(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            // Each section's count is stored XOR-masked with its own constant; a count of zero or
            // less after unmasking skips the section and leaves its array null.
            int count = reader.ReadInt32() ^ 131129274;
            if (count > 0)
            {
                this.IntValues = new int[count];
                // The pre-decrement fills from the end, so stored order is reversed: with count 3,
                // the three reads land at indices 2, 1, 0.
                while (--count >= 0)
                {
                    this.IntValues[count] = reader.ReadInt32() ^ 417165860;
                }
            }

            count = reader.ReadInt32() ^ 825966091;
            if (count > 0)
            {
                this.LongValues = new long[count];
                while (--count >= 0)
                {
                    // The int mask is widened to long with sign extension, so because it is
                    // negative it also flips all upper 32 bits.
                    this.LongValues[count] = reader.ReadInt64() ^ -1982166671;
                }
            }

            count = reader.ReadInt32() ^ 1391164857;
            if (count > 0)
            {
                this.FloatValues = new float[count];
                while (--count >= 0)
                {
                    byte[] floatBytes = reader.ReadBytes(4);
                    // Only the first of the four bytes is unmasked; BitConverter then reads them
                    // in the machine's byte order.
                    floatBytes[0] = (byte)(floatBytes[0] ^ 34);
                    this.FloatValues[count] = BitConverter.ToSingle(floatBytes, 0);
                }
            }

            count = reader.ReadInt32() ^ 1809904849;
            if (count > 0)
            {
                this.DoubleValues = new double[count];
                while (--count >= 0)
                {
                    byte[] doubleBytes = reader.ReadBytes(8);
                    // As with floats, only one byte is unmasked, here index 2 of eight.
                    doubleBytes[2] = (byte)(doubleBytes[2] ^ 103);
                    this.DoubleValues[count] = BitConverter.ToDouble(doubleBytes, 0);
                }
            }
        }

        /// <summary>
        /// Only the decrypted stream is disposed here. The cast throws InvalidCastException if the
        /// payload is not an array.
        /// </summary>
        internal static Array Deserialize(byte[] data)
        {
            MemoryStream memoryStream = new MemoryStream(data);
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            MemoryStream memoryStream2 = ResourceDecryptor.Decrypt(memoryStream);
            Array result;
            try
            {
                result = (Array)binaryFormatter.Deserialize(memoryStream2);
            }
            finally
            {
                if (memoryStream2 != null)
                {
                    memoryStream2.Dispose();
                }
            }
            return result;
        }
    }
}

[Obfuscation(Feature = "dead code", Exclude = true, StripAfterObfuscation = false)]
internal class ResourceDecryptor
{
    /// <summary>
    /// Four-byte tags compared inside RSA key blobs; the first three bytes are shared, and the last
    /// byte tells a public-key blob from a private-key one.
    /// </summary>
    private static byte[] PublicKeyMagic;

    private static byte[] PrivateKeyMagic;

    static ResourceDecryptor()
    {
        ResourceDecryptor.PublicKeyMagic = new byte[4];
        ResourceDecryptor.PrivateKeyMagic = new byte[4];
        ResourceDecryptor.PublicKeyMagic[0] = (ResourceDecryptor.PrivateKeyMagic[0] = (byte)82);
        ResourceDecryptor.PublicKeyMagic[1] = (ResourceDecryptor.PrivateKeyMagic[1] = (byte)83);
        ResourceDecryptor.PublicKeyMagic[2] = (ResourceDecryptor.PrivateKeyMagic[2] = (byte)65);
        ResourceDecryptor.PublicKeyMagic[3] = 49;
        ResourceDecryptor.PrivateKeyMagic[3] = 50;
    }

    /// <summary>
    /// Input layout: a ushort header length, that many masked header bytes, a 4-byte XOR key
    /// applied cyclically (byte i uses key[i % 4]), then the payload up to end of stream.
    /// </summary>
    public static MemoryStream Decrypt(Stream source)
    {
        BinaryReader binaryReader = new BinaryReader(source);
        DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider();
        ushort headerLength = binaryReader.ReadUInt16();
        byte[] header = new byte[headerLength];
        binaryReader.Read(header, 0, headerLength);
        byte[] headerKey = new byte[4];
        binaryReader.Read(headerKey, 0, 4);
        for (int i = 0; i < headerLength; i++)
        {
            header[i] = (byte)(header[i] ^ headerKey[i % 4]);
        }

        BinaryReader headerReader = new BinaryReader(new MemoryStream(header, false));
        // Header fields in order: a string that is read and discarded, encrypted flag, compressed
        // flag, signature length and bytes, key-included flag, key length, then, only when
        // encrypted, the key if included and a byte-length-prefixed IV.
        headerReader.ReadString();
        bool encrypted = headerReader.ReadBoolean();
        bool compressed = headerReader.ReadBoolean();
        int signatureLength = headerReader.ReadInt32();
        byte[] signature = new byte[signatureLength];
        headerReader.Read(signature, 0, signatureLength);
        bool keyIncluded = headerReader.ReadBoolean();
        int keyLength = headerReader.ReadByte();
        byte[] key = new byte[keyLength];
        RSACryptoServiceProvider rsa = null;

        if (!keyIncluded)
        {
            // Without an embedded key, the assembly must carry a 160-byte public key or this
            // throws. The DES key is copied from offset 12 of that blob with byte 5's high bit
            // set, and the same blob supplies the RSA verification key.
            byte[] publicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
            if (publicKey == null || publicKey.Length != 160)
            {
                throw new InvalidOperationException();
            }
            Buffer.BlockCopy(publicKey, 12, key, 0, keyLength);
            key[5] |= 128;
            rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(ResourceDecryptor.ReadRsaParameters(publicKey));
        }

        // When keyIncluded is true but encrypted is false, key is allocated but never filled or
        // used.
        if (encrypted)
        {
            if (keyIncluded)
            {
                headerReader.Read(key, 0, keyLength);
            }
            int ivLength = headerReader.ReadByte();
            byte[] iv = new byte[ivLength];
            headerReader.Read(iv, 0, ivLength);
            dESCryptoServiceProvider.IV = iv;
            dESCryptoServiceProvider.Key = key;
        }

        // Four paths: decrypt, then either bk.nf or a plain copy; or, unencrypted, bk.nf or a
        // plain copy straight from the source.
        MemoryStream output = new MemoryStream();
        if (encrypted)
        {
            CryptoStream cryptoStream = new CryptoStream(binaryReader.BaseStream, dESCryptoServiceProvider.CreateDecryptor(), CryptoStreamMode.Read);
            try
            {
                if (compressed)
                {
                    bk.nf(cryptoStream, output);
                }
                else
                {
                    ResourceDecryptor.CopyStream(cryptoStream, output);
                }
            }
            finally
            {
                if (cryptoStream != null)
                {
                    cryptoStream.Dispose();
                }
            }
        }
        else if (compressed)
        {
            bk.nf(binaryReader.BaseStream, output);
        }
        else
        {
            ResourceDecryptor.CopyStream(binaryReader.BaseStream, output);
        }

        // The signature is only checked on the public-key path. Hashing reads from position 0 to
        // the end, so the stream is rewound again afterwards for the caller.
        if (rsa != null)
        {
            output.Position = 0L;
            if (!ResourceDecryptor.VerifySignature(rsa, output, signature))
            {
                throw new InvalidOperationException();
            }
        }
        output.Position = 0L;
        return output;
    }

    /// <summary>
    /// Compares expected against data starting at offset; the caller must make sure data is long
    /// enough.
    /// </summary>
    private static bool Matches(byte[] data, byte[] expected, int offset)
    {
        for (int i = 0; i < expected.Length; i++)
        {
            if (data[i + offset] != expected[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A 160-byte blob is treated as public, any other length as private. A magic mismatch returns
    /// default parameters with every field null. Fields are reversed because the blob stores them
    /// little-endian while RSAParameters expects big-endian. Public example: the magic sits at 20,
    /// the exponent at 28 to 31, and the modulus at 32 to 159, ending exactly at 160.
    /// </summary>
    private static RSAParameters ReadRsaParameters(byte[] blob)
    {
        bool isPublicKey = blob.Length == 160;
        if (isPublicKey && !ResourceDecryptor.Matches(blob, ResourceDecryptor.PublicKeyMagic, 20))
        {
            return default(RSAParameters);
        }
        if (!isPublicKey && !ResourceDecryptor.Matches(blob, ResourceDecryptor.PrivateKeyMagic, 8))
        {
            return default(RSAParameters);
        }

        RSAParameters parameters = default(RSAParameters);
        int offset = isPublicKey ? 20 : 8;
        offset += 8;
        int size = 4;
        parameters.Exponent = ResourceDecryptor.Slice(blob, offset, size);
        Array.Reverse(parameters.Exponent);
        offset += size;
        size = 128;
        parameters.Modulus = ResourceDecryptor.Slice(blob, offset, size);
        Array.Reverse(parameters.Modulus);
        if (isPublicKey)
        {
            return parameters;
        }

        // Private blobs continue after the modulus with P, Q, DP, DQ and InverseQ at 64 bytes
        // each, then D at 128 bytes.
        offset += size;
        size = 64;
        parameters.P = ResourceDecryptor.Slice(blob, offset, size);
        Array.Reverse(parameters.P);
        offset += size;
        size = 64;
        parameters.Q = ResourceDecryptor.Slice(blob, offset, size);
        Array.Reverse(parameters.Q);
        offset += size;
        size = 64;
        parameters.DP = ResourceDecryptor.Slice(blob, offset, size);
        Array.Reverse(parameters.DP);
        offset += size;
        size = 64;
        parameters.DQ = ResourceDecryptor.Slice(blob, offset, size);
        Array.Reverse(parameters.DQ);
        offset += size;
        size = 64;
        parameters.InverseQ = ResourceDecryptor.Slice(blob, offset, size);
        Array.Reverse(parameters.InverseQ);
        offset += size;
        size = 128;
        parameters.D = ResourceDecryptor.Slice(blob, offset, size);
        Array.Reverse(parameters.D);
        return parameters;
    }

    /// <summary>
    /// Returns a copy of c bytes starting at b, or null when a is null or shorter than b + c; the
    /// checked sum throws OverflowException on overflow.
    /// </summary>
    private static byte[] Slice(byte[] a, int b, int c)
    {
        byte[] result;
        if (a != null)
        {
            if (a.Length >= checked(b + c))
            {
                byte[] array = new byte[checked(c - 1 + 1)];
                Array.Copy(a, b, array, 0, c);
                result = array;
                return result;
            }
        }
        result = null;
        return result;
    }

    /// <summary>
    /// Copies in 4096-byte chunks until Read returns 0, leaving both streams positioned at their
    /// ends.
    /// </summary>
    private static void CopyStream(Stream source, Stream destination)
    {
        byte[] array = new byte[4096];
        int num;
        while ((num = source.Read(array, 0, array.Length)) > 0)
        {
            destination.Write(array, 0, num);
        }
    }

    /// <summary>
    /// Hashes data from its current position to the end, so callers must rewind it first.
    /// </summary>
    private static bool VerifySignature(RSACryptoServiceProvider rsa, Stream data, byte[] signature)
    {
        SHA1CryptoServiceProvider sHA1CryptoServiceProvider = new SHA1CryptoServiceProvider();
        byte[] rgbHash = sHA1CryptoServiceProvider.ComputeHash(data);
        return rsa.VerifyHash(rgbHash, null, signature);
    }
}
