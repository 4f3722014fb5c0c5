/*
 * Encrypts and decrypts byte arrays with AES under a key held by the instance. The output is the
 * IV followed by the ciphertext, and Decrypt splits that same layout. CryptedDictionary passes a
 * dictionary through Serialization.ToBinXml before Encrypt and through FromBinXml after Decrypt.
 * Keys come from a byte array or a key file and can be produced with CreateNewKey.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO;

namespace ToolBox
{
    public class CryptedContainer
    {
        protected byte[] key;

        public CryptedContainer(byte[] key)
        {
            this.key = key;
        }

        public CryptedContainer(string keyFilename) : this (File.ReadAllBytes(keyFilename)) { }

        /// <summary>
        /// AesManaged uses CBC with PKCS7 padding and a fresh random IV per instance by default.
        /// For example, 20 input bytes pad to 32 bytes of ciphertext, giving 16 + 32 = 48 output
        /// bytes. The key must be 16, 24 or 32 bytes, or setting Key throws.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            var algorithm = new AesManaged();
            algorithm.Key = key;
            var encryptor = algorithm.CreateEncryptor();
            var dataCrypted = encryptor.TransformFinalBlock(data, 0, data.Length);
            MemoryStream outStream = new MemoryStream();
            outStream.Write(algorithm.IV, 0, algorithm.IV.Length);
            outStream.Write(dataCrypted, 0, dataCrypted.Length);
            outStream.Flush();
            return outStream.ToArray();
        }

        public byte[] Decrypt(byte[] dataCrypted)
        {
            var algorithm = new AesManaged();
            algorithm.Key = key;
            // The first 16 bytes, the AES block size, are read back as the IV; the rest is the
            // ciphertext.
            algorithm.IV = dataCrypted.Take(algorithm.IV.Length).ToArray();
            var decryptor = algorithm.CreateDecryptor();

            var dataDecrypted = decryptor.TransformFinalBlock(dataCrypted, algorithm.IV.Length, dataCrypted.Length - algorithm.IV.Length);
            return dataDecrypted;
        }

        /// <summary>
        /// AesManaged defaults to a 256-bit key, so the result is 32 random bytes.
        /// </summary>
        public static byte[] CreateNewKey()
        {
            var algorithm = new AesManaged();
            algorithm.GenerateKey();
            return algorithm.Key;
        }

        public static void StoreNewKeyInFile(string filename)
        {
            File.WriteAllBytes(filename, CreateNewKey());
        }
    }

    public class CryptedDictionary<TKey, TValue> : CryptedContainer
    {
        public CryptedDictionary(byte[] key) : base(key) { }
        public CryptedDictionary(string keyFilename) : base(keyFilename) { }

        public byte[] EncryptDict(Dictionary<TKey, TValue> dictionary)
        {
            return this.Encrypt(Serialization.ToBinXml(dictionary));
        }

        public Dictionary<TKey, TValue> DecryptDict(byte[] data)
        {
            data = this.Decrypt(data);
            return Serialization.FromBinXml<Dictionary<TKey, TValue>>(data);
        }
    }
}
