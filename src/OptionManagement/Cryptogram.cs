/*
 * Turns a short string into Base64 of a random IV followed by AES ciphertext, and turns that back
 * into the string, using one 256-bit key derived once per process. Both methods report any failure
 * by returning false instead of throwing, and they assign dest only when they succeed.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace OptionManagement
{
    /// <summary>
    /// Encrypts a short text (a stored password) to Base64 and back, with AES under the program's key.
    /// </summary>
    public class Cryptogram
    {
        /// <summary>
        /// Derived with PBKDF2 from fixed inputs, so every run of the program gets the same 32
        /// bytes and text encrypted in an earlier run still decrypts.
        /// </summary>
        private static readonly byte[] Key = new Rfc2898DeriveBytes("OptionManagement.Cryptogram", Encoding.ASCII.GetBytes("DSS-Opt1"), 1000).GetBytes(32);

        public bool ExecEncrypt(string src, ref string dest)
        {
            try
            {
                using (Aes aes = Aes.Create())
                using (MemoryStream ms = new MemoryStream())
                {
                    aes.Key = Key;
                    aes.GenerateIV();
                    // The IV goes first so that ExecDecrypt can read it back from the first block.
                    // For a three-byte password the result is 16 IV bytes plus one padded 16-byte
                    // block, which is 44 Base64 characters.
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(src);
                        cs.Write(plain, 0, plain.Length);
                    }
                    // Read only after the CryptoStream is disposed, because disposing it writes
                    // the final padded block.
                    dest = Convert.ToBase64String(ms.ToArray());
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ExecDecrypt(string src, ref string dest)
        {
            try
            {
                byte[] data = Convert.FromBase64String(src);
                using (Aes aes = Aes.Create())
                {
                    byte[] iv = new byte[aes.BlockSize / 8];
                    // Data shorter than one block makes this copy throw, and a wrong key or
                    // damaged data can make TransformFinalBlock throw; either way the method
                    // returns false.
                    Array.Copy(data, iv, iv.Length);
                    aes.Key = Key;
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                        dest = Encoding.UTF8.GetString(plain);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
