/*
 * Confirms a pre-signing by sending the pre-signing unique code joined to an SMS code, encrypted
 * under the envelope's key. The parameters are signed with the .pfx file, posted, and the reply's
 * signature is verified with the .cer file. On S the reply carries its own envelope. That envelope
 * is RSA-decrypted with the .pfx file, a new key is taken from it, and that key decrypts the
 * returned protocol_no. The digest excludes signature on both the outgoing and the returned side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using SecurityUtil;
using Util;
namespace DEMO
{
    [TestClass]
    public class ConfirmSign
    {
        [TestMethod]
        public void ConfirmSignTest()
        {
            //PFX证书绝对路径
            string pfxPath = "D:\\CER_EN_DECODE\\AgreementPay\\bfkey_100025773@@200001173.pfx";
            //CER证书绝对路径
            string cerPath = "D:\\CER_EN_DECODE\\AgreementPay\\bfkey_100025773@@200001173.cer";
            //密码【dgtl_envlp】
            String dgtl_envlp = "4f66405c4f66405c";
            // The envelope plaintext is "01|" and the 16-character key, 19 characters. The same
            // key literal encrypts unique_code below.
            dgtl_envlp = "01|" + dgtl_envlp;
            Console.WriteLine("密码dgtl_envlp：" + dgtl_envlp);
            dgtl_envlp = RSAUtil.EncryptRSAByCer(dgtl_envlp, cerPath);//加密
            //确认签约
            //【预签约唯一码+短信验证码】
            String smsCode = "123456";
            // The plaintext is the code, a pipe and the six-digit SMS code, for example ending
            // "|123456".
            String unique_code = "201801301353473000179|"+smsCode;
            Console.WriteLine("预签约唯一码+短信验证码："+unique_code);
            unique_code = CAES.Encrypt(unique_code, "4f66405c4f66405c");
            Console.WriteLine("AES【UniqueCode】结果:" + unique_code);
            //确认签约请求
            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("send_time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            data.Add("msg_id", Tools.getId("TISN")); //加入20位随机数
            data.Add("version", "4.0.0.0");
            data.Add("terminal_id", "200001173");
            data.Add("txn_type", "02");
            //商户号
            data.Add("member_id", "100025773");
            data.Add("dgtl_envlp", dgtl_envlp); //第1步所得密文
            // unique_code is the last field added before hashing, so it is covered by the
            // signature.
            data.Add("unique_code", unique_code);//预签约唯一码
            //a、 按第九节顺序规则组成的字符串用 SHA-1算法做摘要。
            string beforeSha1 = Tools.coverMap2String(data);
            Console.WriteLine("SHA-1摘要字串：" + beforeSha1);
            String sha1 = SHA1.Sha1X16(beforeSha1, "UTF-8");
            Console.WriteLine("SHA-1摘要结果：" + sha1);
            //b、 SHA-1摘要结果用RSA加密生成签名Hex文本。
            String signature = SignatureUtils.encryptByRSA(sha1, pfxPath, "your_pfx_password");
            // Added after the digest, so signature is never part of what it signs.
            data.Add("signature", signature);
            Console.WriteLine("RSA签名结果：" + signature);
            String result = HttpUtil.HttpsUtil.SendUrl("https://vgw.symenex.com/cutpayment/protocol/backTransRequest",HttpUtil.HttpsUtil.GetParam(data));
            Console.WriteLine("请求返回:" + result);
            //验签
            Dictionary<String, String> data2 = Tools.getParmters(result);
            if (!data2.ContainsKey("signature"))
                throw new IOException("[signature] parameter is not present");
            String returnSign = data2["signature"];
            data2.Remove("signature");
            beforeSha1 = Tools.coverMap2String(data2);
            Console.WriteLine("返回SHA-1摘要字串：" + beforeSha1);
            sha1 = SHA1.Sha1X16(beforeSha1, "UTF-8");
            Console.WriteLine("返回SHA-1摘要结果：" + sha1);
            // Verification uses the .cer file against a digest rebuilt without signature, the same
            // shape the request used.
            if (SignatureUtils.verifySignature(cerPath, sha1, returnSign))
            {
                Console.WriteLine("验签结果：Yes");
            }
            else
            {
                Console.WriteLine("验签结果：No");
                Console.ReadKey();
                 
                // On failure the test waits for a key press and returns early, skipping the
                // envelope and protocol_no handling.
                return;
            }

            if (!data2.ContainsKey("resp_code"))
            {
                throw new Exception("[" + "resp_code" + "] parameter is not present");
            }
            // Only an S reply is unpacked. Other codes reach the final line with no outcome
            // printed.
            if (data2["resp_code"].Equals("S"))
            {
                // The returned key, not the one sent, protects protocol_no, so the reply's
                // envelope must be present. It is decrypted with the .pfx file rather than the
                // .cer file.
                if (!data2.ContainsKey("dgtl_envlp"))
                {
                    throw new Exception("[" + "dgtl_envlp" + "] parameter is not present");
                }
                //解密dgtl_envlp
                String dgtl_envlpNew = RSAUtil.DecryptRSAByPfx(data2["dgtl_envlp"], pfxPath, "your_pfx_password");
                Console.WriteLine("返回数字信封：" + dgtl_envlpNew);
                //获取密文中的securityKey
                String securityKeyNew = Tools.getSecurityKey(dgtl_envlpNew);
                // protocol_no is read with the indexer, which throws KeyNotFoundException if the
                // field is missing. It is decrypted with the key taken from the returned envelope.
                Console.WriteLine("返回的AESkey:" + securityKeyNew);
                //解密
                Console.WriteLine("签约协议号:" + CAES.Decrypt(data2["protocol_no"], securityKeyNew));
            }
            Console.WriteLine("完成");
        }
    }
}
