/*
 * Pins the exact outputs the client and gateway must agree on: fixed vectors for AES and SHA-1, a
 * freshly made key pair for the RSA envelope and signature round trips, and literal strings for
 * sorting, parsing and encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using SecurityUtil;
using Util;
namespace DEMO
{
    //演示所依赖的加解密、拼串规则
    [TestClass]
    public class RulesTest
    {
        [TestMethod]
        public void CAESMatchesOpenSsl()
        {
            //printf '6222000000000000000|张三' | openssl enc -aes-128-ecb -K <hex of 4f66405c4f66405c>
            String hex = "15c3be3670d3dd25fc25ce3f185caff10b1a62ba77160f56db71677d0892f52a";
            Assert.AreEqual(hex, CAES.Encrypt("6222000000000000000|张三", "4f66405c4f66405c"));
            Assert.AreEqual("6222000000000000000|张三", CAES.Decrypt(hex, "4f66405c4f66405c"));
        }

        [TestMethod]
        public void Sha1X16OfUtf8()
        {
            Assert.AreEqual("94679de7f96fee0e98898ea69e84b268311b37c7", SecurityUtil.SHA1.Sha1X16("协议支付", "UTF-8"));
        }

        [TestMethod]
        public void EnvelopeAndSignatureWithKeyPair()
        {
            String dir = Directory.CreateTempSubdirectory().FullName;
            String pfxPath = Path.Combine(dir, "test.pfx");
            String cerPath = Path.Combine(dir, "test.cer");
            using (RSA rsa = RSA.Create(2048))
            {
                // Throwaway self-signed 2048-bit certificate valid from yesterday to tomorrow;
                // exporting it as PFX and CER gives the matching private and public key files.
                X509Certificate2 cert = new CertificateRequest("CN=test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
                File.WriteAllBytes(pfxPath, cert.Export(X509ContentType.Pfx, "pwd"));
                File.WriteAllBytes(cerPath, cert.Export(X509ContentType.Cert));
            }
            Assert.AreEqual("01|4f66405c4f66405c", RSAUtil.DecryptRSAByPfx(RSAUtil.EncryptRSAByCer("01|4f66405c4f66405c", cerPath), pfxPath, "pwd"));
            // The Sha1X16OfUtf8 digest serves as the string to sign; a different string must then
            // fail against the same signature.
            String signature = SignatureUtils.encryptByRSA("94679de7f96fee0e98898ea69e84b268311b37c7", pfxPath, "pwd");
            Assert.IsTrue(SignatureUtils.verifySignature(cerPath, "94679de7f96fee0e98898ea69e84b268311b37c7", signature));
            Assert.IsFalse(SignatureUtils.verifySignature(cerPath, "0000000000000000000000000000000000000000", signature));
            Directory.Delete(dir, true);
        }

        [TestMethod]
        public void ToolsKeyValueRules()
        {
            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("b", "2");
            data.Add("_c", "");
            data.Add("a", "1");
            data.Add("B", "3");
            // Ordinal order puts 'B' (0x42) before '_' (0x5F) before 'a' and 'b'; the empty value
            // stays as '_c='.
            Assert.AreEqual("B=3&_c=&a=1&b=2", Tools.coverMap2String(data));
            Dictionary<String, String> parsed = Tools.getParmters("resp_code=S&risk=x=y");
            Assert.AreEqual("S", parsed["resp_code"]);
            // Only the first '=' splits, so the value keeps its own '='.
            Assert.AreEqual("x=y", parsed["risk"]);
            Assert.AreEqual("4f66405c4f66405c", Tools.getSecurityKey("01|4f66405c4f66405c"));
        }

        [TestMethod]
        public void FormAndJsonEncoding()
        {
            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("name", "a b&张");
            // The key is left as is; in the value the space becomes '+', '&' becomes %26 and the
            // character its three UTF-8 bytes.
            Assert.AreEqual("name=a+b%26%E5%BC%A0", HttpUtil.HttpsUtil.GetParam(data));
            Dictionary<String, Object> map = new Dictionary<String, Object>();
            map.Add("userEmail", "");
            map.Add("goodsCategory", "06");
            Assert.AreEqual("{\"userEmail\":\"\",\"goodsCategory\":\"06\"}", ToXMLJSONUtil.ToXMLJSON.ObjectToXmlJson(map, "JSON"));
        }
    }
}
