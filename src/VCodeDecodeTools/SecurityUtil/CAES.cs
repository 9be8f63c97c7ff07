/*
 * Both methods build their cipher through Create, so a ciphertext decrypts only with the same key
 * string; Decrypt accepts hex of either letter case.
 */
using System;
using System.Security.Cryptography;
using System.Text;
namespace SecurityUtil
{
    //AES-128/ECB/PKCS7，密钥为16位字符串，密文为小写Hex
    public class CAES
    {
        public static String Encrypt(String text, String key)
        {
            using (Aes aes = Create(key))
            {
                return Convert.ToHexStringLower(aes.EncryptEcb(Encoding.UTF8.GetBytes(text), PaddingMode.PKCS7));
            }
        }

        public static String Decrypt(String hex, String key)
        {
            using (Aes aes = Create(key))
            {
                return Encoding.UTF8.GetString(aes.DecryptEcb(Convert.FromHexString(hex), PaddingMode.PKCS7));
            }
        }

        private static Aes Create(String key)
        {
            Aes aes = Aes.Create();
            // The key is the string's raw UTF-8 bytes; lengths other than 16, 24 or 32 bytes make
            // this setter throw.
            aes.Key = Encoding.UTF8.GetBytes(key);
            return aes;
        }
    }
}
