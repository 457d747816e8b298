// Stand-in for the audio format library's encryption: encrypts and decrypts the audio payload of a
// dictation file (DssFile layout) with a password through .NET's AES. The header stays readable and
// gets Encrypted=1, the salt and a password check value.
using System;
using System.IO;
using System.Security.Cryptography;

namespace DSS.DssFormat
{
    internal static class DssCryptMulti
    {
        private const int Iterations = 10000;

        /// <summary>Whether the file at path is an encrypted dictation file.</summary>
        public static bool IsEncrypted(string path, bool flag)
        {
            return DssFile.IsDssFile(path) && DssFile.Load(path).Encrypted;
        }

        /// <summary>Writes dest as src with its payload encrypted by password.</summary>
        public static DssCryptResult EncryptFile(string dest, string src, string password, DssCryptCallback callback, int userParam, bool flag)
        {
            if (!DssFile.IsDssFile(src))
            {
                return DssCryptResult.InvalidFile;
            }
            DssFile file = DssFile.Load(src);
            if (file.Encrypted)
            {
                return DssCryptResult.InvalidFile;
            }
            if (string.IsNullOrEmpty(password))
            {
                return DssCryptResult.InvalidPassword;
            }
            if (callback != null && callback(0, userParam) == 1)
            {
                return DssCryptResult.Cancel;
            }
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            using (Aes aes = CreateAes(password, salt, out byte[] check))
            using (ICryptoTransform enc = aes.CreateEncryptor())
            {
                byte[] plain = DssFile.ToBytes(file.Samples);
                file.Cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                file.Fields["Salt"] = Convert.ToBase64String(salt);
                file.Fields["Check"] = Convert.ToBase64String(check);
                file.Encrypted = true;
            }
            file.Save(dest);
            if (callback != null)
            {
                callback(100, userParam);
            }
            return DssCryptResult.Success;
        }

        /// <summary>Writes dest as src with its payload decrypted by password; a wrong password gives InvalidPassword.</summary>
        public static DssCryptResult DecryptFile(string dest, string src, string password, DssCryptCallback callback, int userParam, bool flag)
        {
            if (!DssFile.IsDssFile(src))
            {
                return DssCryptResult.InvalidFile;
            }
            DssFile file = DssFile.Load(src);
            if (!file.Encrypted || !file.Fields.ContainsKey("Salt") || !file.Fields.ContainsKey("Check"))
            {
                return DssCryptResult.InvalidFile;
            }
            if (string.IsNullOrEmpty(password))
            {
                return DssCryptResult.InvalidPassword;
            }
            if (callback != null && callback(0, userParam) == 1)
            {
                return DssCryptResult.Cancel;
            }
            using (Aes aes = CreateAes(password, Convert.FromBase64String(file.Fields["Salt"]), out byte[] check))
            {
                if (Convert.ToBase64String(check) != file.Fields["Check"])
                {
                    return DssCryptResult.InvalidPassword;
                }
                using (ICryptoTransform dec = aes.CreateDecryptor())
                {
                    file.Samples = DssFile.ToSamples(dec.TransformFinalBlock(file.Cipher, 0, file.Cipher.Length));
                }
            }
            file.Cipher = null;
            file.Encrypted = false;
            file.Fields.Remove("Salt");
            file.Fields.Remove("Check");
            file.Save(dest);
            if (callback != null)
            {
                callback(100, userParam);
            }
            return DssCryptResult.Success;
        }

        /// <summary>AES keyed from password and salt; check is a value derived alongside, to tell a wrong password.</summary>
        private static Aes CreateAes(string password, byte[] salt, out byte[] check)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                Aes aes = Aes.Create();
                aes.Key = kdf.GetBytes(32);
                aes.IV = kdf.GetBytes(16);
                check = kdf.GetBytes(16);
                return aes;
            }
        }
    }
}
