/*
 * Encrypts and decrypts short strings with AES, using Base64 for the encrypted text.
 * EncryptForUser and DecryptForUser build the same key from a SHA-256 hash of GetClientID and the
 * same IV from an MD5 hash of the username. They then pass the bytes to the private block-by-block
 * Encrypt and Decrypt helpers. A string decrypts correctly only with the same username and machine
 * identity used to encrypt it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MivaVel
{
    class EncryptSupport
    {
        internal static string EncryptForUser(string username, string str)
        {
            SHA256 cksha256 = SHA256.Create();
            Aes aesAlg = Aes.Create();
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            
            byte[] clid = Encoding.UTF8.GetBytes(GetClientID());
            // SHA-256 yields 32 bytes, so the key is a 256-bit AES key tied to the values
            // GetClientID combines.
            clid = cksha256.ComputeHash(clid);
            aesAlg.Key = clid;
            
            clid = Encoding.UTF8.GetBytes(username);
            // MD5 yields 16 bytes, exactly the AES block size that the IV must match.
            clid = md5.ComputeHash(clid);
            aesAlg.IV = clid;

            // The appended newline marks where the text ends; DecryptForUser keeps only what
            // precedes the first newline.
            clid = Encoding.UTF8.GetBytes(str + "\n");
            clid = Encrypt(clid, 0, clid.Length, aesAlg.CreateEncryptor());

            return Convert.ToBase64String(clid);
        }

        internal static string DecryptForUser(string username, string str)
        {
            SHA256 cksha256 = SHA256.Create();
            Aes aesAlg = Aes.Create();
            MD5 md5 = System.Security.Cryptography.MD5.Create();

            byte[] clid = Encoding.UTF8.GetBytes(GetClientID());
            clid = cksha256.ComputeHash(clid);
            aesAlg.Key = clid;

            clid = Encoding.UTF8.GetBytes(username);
            clid = md5.ComputeHash(clid);
            aesAlg.IV = clid;


            clid = Convert.FromBase64String(str);
            clid = Decrypt(clid, aesAlg);

            string outstr = Encoding.UTF8.GetString(clid);
            string[] lines = outstr.Split('\n');
            // The decrypted buffer is as long as the ciphertext, so anything after the marker
            // newline is dropped here; a plaintext that itself held a newline comes back cut at
            // it.
            return lines[0];
        }

        private static byte[] Encrypt(byte[] src, int offsrc, int len, ICryptoTransform crypto)
        {
            // Rounds the output up to whole blocks: with 16-byte blocks and len 20, the loop
            // transforms bytes 0-15, then the final call pads the last 4 bytes to 16, filling all
            // 32.
            byte[] encrypted = new byte[((len + crypto.InputBlockSize - 1) / crypto.InputBlockSize) * crypto.InputBlockSize];
            int ix = 0;
            while (ix <= len - crypto.InputBlockSize)
            {
                ix += crypto.TransformBlock(src, offsrc + ix, crypto.InputBlockSize, encrypted, ix);
            }
            if (ix < len)
            {
                byte[] tmp = crypto.TransformFinalBlock(src, offsrc + ix, len - ix);
                Array.Copy(tmp, 0, encrypted, ix, tmp.Length);
                ix += tmp.Length;
            }
            return encrypted;
        }

        private static byte[] Decrypt(byte[] encrypted, Aes key)
        {
            ICryptoTransform crypto = key.CreateDecryptor();
            byte[] decrypted = new byte[encrypted.Length];
            int ix = 0;
            while (ix <= encrypted.Length - crypto.InputBlockSize)
            {
                ix += crypto.TransformBlock(encrypted, ix, encrypted.Length - ix, decrypted, ix);
            }
            if (ix < encrypted.Length)
            {
                byte[] tmp = crypto.TransformFinalBlock(encrypted, ix, encrypted.Length - ix);
                Array.Copy(tmp, 0, decrypted, ix, tmp.Length);
                ix += tmp.Length;
            }
            return decrypted;
        }

        private static string GetClientID()
        {
            return Environment.MachineName + "/" + Environment.UserName + "/" + 
                Environment.UserDomainName + "/" + Environment.OSVersion + "/" + Environment.ProcessorCount;
        }
    }
}
