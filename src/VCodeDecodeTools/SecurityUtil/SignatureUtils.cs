/*
 * Signs and verifies with SHA-1 over the UTF-8 bytes of the given string, which callers pass as a
 * hex digest and which is thus hashed again, so both sides must use the identical string, letter
 * case included.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace SecurityUtil
{
    public class SignatureUtils
    {
        //SHA1withRSA签名（PFX私钥），返回小写Hex
        public static String encryptByRSA(String sha1, String pfxPath, String password)
        {
            using (RSA rsa = X509CertificateLoader.LoadPkcs12FromFile(pfxPath, password).GetRSAPrivateKey())
            {
                return Convert.ToHexStringLower(rsa.SignData(Encoding.UTF8.GetBytes(sha1), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            }
        }

        //用CER证书公钥验签
        public static bool verifySignature(String cerPath, String sha1, String signature)
        {
            using (RSA rsa = X509CertificateLoader.LoadCertificateFromFile(cerPath).GetRSAPublicKey())
            {
                // A non-hex signature string makes FromHexString throw rather than return false.
                return rsa.VerifyData(Encoding.UTF8.GetBytes(sha1), Convert.FromHexString(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
        }
    }
}
