/*
 * Hashes the text's bytes in the named encoding, so changing the encoding can change the digest.
 */
using System;
using System.Text;
namespace SecurityUtil
{
    public class SHA1
    {
        //SHA-1摘要，返回40位小写Hex
        public static String Sha1X16(String text, String encoding)
        {
            return Convert.ToHexStringLower(System.Security.Cryptography.SHA1.HashData(Encoding.GetEncoding(encoding).GetBytes(text)));
        }
    }
}
