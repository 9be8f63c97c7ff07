/*
 * Text encrypted with a certificate's public key comes back through the other method with the
 * matching PKCS#12 private key; each call reloads its key from file.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace SecurityUtil
{
    public class RSAUtil
    {
        //用CER证书公钥加密（PKCS#1 v1.5），返回小写Hex
        public static String EncryptRSAByCer(String text, String cerPath)
        {
            using (RSA rsa = X509CertificateLoader.LoadCertificateFromFile(cerPath).GetRSAPublicKey())
            {
                // A 2048-bit key allows at most 245 plaintext bytes and yields 512 hex characters.
                return Convert.ToHexStringLower(rsa.Encrypt(Encoding.UTF8.GetBytes(text), RSAEncryptionPadding.Pkcs1));
            }
        }

        //用PFX证书私钥解密Hex密文
        public static String DecryptRSAByPfx(String hex, String pfxPath, String password)
        {
            using (RSA rsa = X509CertificateLoader.LoadPkcs12FromFile(pfxPath, password).GetRSAPrivateKey())
            {
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromHexString(hex), RSAEncryptionPadding.Pkcs1));
            }
        }
    }
}
