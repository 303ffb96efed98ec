/*
 * Wraps a Triple DES provider so callers can turn strings or byte arrays into ciphertext and back
 * with one shared key and IV. The key and IV come from fresh generation, from Base64 strings or
 * from raw bytes, and stay in the provider for every later Encrypt or Decrypt call. HexToByte and
 * ByteToHex convert ciphertext to and from text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WebAlvitoSecurity
{
    public class TripleDesClss
    {
        /// <summary>
        /// Mirrors the provider's key so the getter returns what the constructor or setter last
        /// gave; the IV field below works the same way.
        /// </summary>
        private Byte[] _Key;
        private Byte[] _IV;
        private TripleDESCryptoServiceProvider tDes;
        public TripleDesClss(Boolean generateKey,string pKeyb64,string pIVb64)
        {
            tDes = new TripleDESCryptoServiceProvider();
            // When generateKey is true, both Base64 arguments are ignored.
            if (generateKey)
            {
                tDes.GenerateKey();
                tDes.GenerateIV();
            }
            else
            {
                // The decoded bytes must have a length Triple DES accepts, 16 or 24 bytes for the
                // key and 8 for the IV, or the setter throws.
                tDes.Key = Convert.FromBase64String(pKeyb64);
                tDes.IV = Convert.FromBase64String(pIVb64);
            }
            _Key = tDes.Key;
            _IV = tDes.IV;
        }

        public TripleDesClss(Byte[] pKey, Byte[] pIV)
        {
            tDes = new TripleDESCryptoServiceProvider();
            tDes.Key = pKey;
            tDes.IV = pIV;
            _Key = tDes.Key;
            _IV = tDes.IV;
        }

        public Byte[] Encrypt(string strData)
        {
            Byte[] byteData = System.Text.Encoding.UTF8.GetBytes(strData);
            return this.Encrypt(byteData);
        }

        public Byte[] Encrypt(Byte[] data)
        {
            ICryptoTransform ictEncrypt = tDes.CreateEncryptor();
            MemoryStream msEncrypted = new MemoryStream();
            CryptoStream csEncrypted = new CryptoStream(msEncrypted, ictEncrypt, CryptoStreamMode.Write);
            csEncrypted.Write(data, 0, data.Length);
            // Writes the padded last block; without it the final block never reaches the stream.
            // With the default padding a 5-byte input gives 8 bytes and an 8-byte input gives 16.
            csEncrypted.FlushFinalBlock();
            // Rewinds so the read copies the ciphertext from its start.
            msEncrypted.Position = 0;
            byte[] encryptedBytes = new byte[msEncrypted.Length];
            msEncrypted.Read(encryptedBytes, 0, Convert.ToInt32(msEncrypted.Length));
            csEncrypted.Close();
            return encryptedBytes;
        }

        public string DecryptString(byte[] data)
        {
            ICryptoTransform ictDecrypt = tDes.CreateDecryptor();
            MemoryStream msDecrypted = new MemoryStream();
            CryptoStream csDecrypted = new CryptoStream(msDecrypted, ictDecrypt, CryptoStreamMode.Write);
            csDecrypted.Write(data, 0, data.Length);
            // Removes the padding; a wrong key or IV or altered data usually fails here with a
            // CryptographicException.
            csDecrypted.FlushFinalBlock();
            msDecrypted.Position = 0;
            byte[] decryptedBytes = new byte[msDecrypted.Length];
            msDecrypted.Read(decryptedBytes, 0, Convert.ToInt32(msDecrypted.Length));
            csDecrypted.Close();
            return System.Text.Encoding.UTF8.GetString(decryptedBytes);
        }

        public Byte[] Decrypt(Byte[] data)
        {
            ICryptoTransform ictDecrypt = tDes.CreateDecryptor();
            MemoryStream msDecrypted = new MemoryStream();
            CryptoStream csDecrypted = new CryptoStream(msDecrypted, ictDecrypt, CryptoStreamMode.Write);
            csDecrypted.Write(data, 0, data.Length);
            csDecrypted.FlushFinalBlock();
            msDecrypted.Position = 0;
            byte[] decryptedBytes = new byte[msDecrypted.Length];
            msDecrypted.Read(decryptedBytes, 0, Convert.ToInt32(msDecrypted.Length));
            csDecrypted.Close();
            return decryptedBytes;
        }

        public Byte[] Key
        {
            set
            {
                _Key = value;
                // Updates field and provider together so the getter matches what Encrypt and
                // Decrypt use.
                tDes.Key = value;
            }
            get
            {
                return _Key;
            }
        }

        public Byte[] IV
        {
            set
            {
                _IV = value;
                tDes.IV = value;
            }
            get
            {
                return _IV;
            }
        }

        public byte[] HexToByte(string Hex)
        {
            // Expects an even length: for "0AFF" this yields {0x0A, 0xFF}, while an odd length
            // makes Substring throw.
            byte[] result = new byte[Hex.Length / 2];
            for (int index = 0; index < Hex.Length; index += 2)
            {
                result[index / 2] = byte.Parse(Hex.Substring(index, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return (result);
        }

        public string ByteToHex(byte[] byteData)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in byteData)
            {
                // Two uppercase digits per byte, so {0x0A, 0xFF} becomes "0AFF".
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }
    }
}
