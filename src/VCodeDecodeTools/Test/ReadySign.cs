/*
 * Starts a signing by sending encrypted card details. The AES key is sealed in an RSA envelope
 * with the .cer file, and the pipe-joined card fields are encrypted with that same key. The
 * parameters are signed with the .pfx file and posted, and the reply's signature is verified with
 * the .cer file. On S the reply's envelope is decrypted with the .pfx file, and the key it yields
 * decrypts unique_code. Neither digest includes the signature.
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
    public class ReadySign
    {

        [TestMethod]
        public void ReadySignTest()
        {
            /* 环境准备 ========================================================================= */
            //PFX证书绝对路径
            string pfxPath = "D:\\CER_EN_DECODE\\AgreementPay\\bfkey_100025773@@200001173.pfx";
            //CER证书绝对路径
            string cerPath = "D:\\CER_EN_DECODE\\AgreementPay\\bfkey_100025773@@200001173.cer";

            /* 加密数据 ========================================================================= */
            //AES密钥
            String securityKey = "4f66405c4f66405c";
            //密码【dgtl_envlp】
            String dgtl_envlp = "01|" + securityKey;
            // The envelope is built from securityKey, so the key needs changing in one place for
            // both the envelope and the card encryption.
            Console.WriteLine("密码dgtl_envlp：" + dgtl_envlp);
            dgtl_envlp = RSAUtil.EncryptRSAByCer(dgtl_envlp, cerPath);//密文 将密文数据通过RSA加密

            //【卡信息】
            String plainAccNo_info = "6222000000000000000|张三|110101199001011234|13800000000||";
            Console.WriteLine("卡信息：" + plainAccNo_info);
            // The card string has six pipe-separated fields, and the last two are empty because it
            // ends in "||". The whole string is encrypted as one value.
            plainAccNo_info = CAES.Encrypt(plainAccNo_info, securityKey);
            Console.WriteLine("AES结果:" + plainAccNo_info);

            /* 请求 ========================================================================= */
            Dictionary<String, String> data = new Dictionary<String, String>();
            //请求时间
            data.Add("send_time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            //请求流水号，需保证唯一性，建议组成：日期（yymmdd）+10位流水。
            data.Add("msg_id", Tools.getId("TISN"));
            // Each field below is part of the signed string in whatever order coverMap2String
            // gives it.
            data.Add("version", "4.0.0.0");
            data.Add("terminal_id", "200001173");
            data.Add("txn_type", "01");
            //商户号
            data.Add("member_id", "100025773");
            data.Add("dgtl_envlp", dgtl_envlp); //第1步所得密文
            data.Add("user_id", "000000");
            //卡类型（枚举值：101 借记卡）
            data.Add("card_type", "101");
            //证件类型
            data.Add("id_card_type", "01");
            // acc_info is the last field added before hashing, so it is covered by the signature.
            data.Add("acc_info", plainAccNo_info);
            //a、 按第九节顺序规则组成的字符串用 SHA-1算法做摘要。
            string beforeSha1 = Tools.coverMap2String(data);
            Console.WriteLine("SHA-1摘要字串：" + beforeSha1);
            // The hash is taken before signature is added, so the signature never signs itself.
            String sha1 = SHA1.Sha1X16(beforeSha1, "UTF-8");
            Console.WriteLine("SHA-1摘要结果：" + sha1);
            //b、 SHA-1摘要结果用RSA加密生成签名Hex文本。
            String signature = SignatureUtils.encryptByRSA(sha1, pfxPath, "your_pfx_password");
            // signature is sent with the fields but lies outside the hashed string.
            data.Add("signature", signature);
            Console.WriteLine("RSA签名结果：" + signature);
            //发送请求
            String result = HttpUtil.HttpsUtil.SendUrl("https://vgw.symenex.com/cutpayment/protocol/backTransRequest",HttpUtil.HttpsUtil.GetParam(data));
            Console.WriteLine("请求返回:" + result);

            //验签
            Dictionary<String, String> data2 = Tools.getParmters(result);
            if (!data2.ContainsKey("signature"))
                throw new IOException("[signature] parameter is not present");
            String returnSign = data2["signature"];
            // The reply's signature is removed before rebuilding, as was done on the request side.
            data2.Remove("signature");
            beforeSha1 = Tools.coverMap2String(data2);
            Console.WriteLine("返回SHA-1摘要字串：" + beforeSha1);
            sha1 = SHA1.Sha1X16(beforeSha1, "UTF-8");
            Console.WriteLine("返回SHA-1摘要结果：" + sha1);
            if (SignatureUtils.verifySignature(cerPath, sha1, returnSign))
            {
                Console.WriteLine("验签结果：Yes");
            }
            else
            {
                Console.WriteLine("验签结果：No");
                Console.ReadKey();

                // A failed check waits for a key press and returns before resp_code is read.
                return;
            }

            if (!data2.ContainsKey("resp_code"))
            {
                throw new Exception("[" + "resp_code" + "] parameter is not present");
            }
            // This presence check runs for every reply whatever resp_code is, so a reply without
            // an envelope throws even when it is not S.
            if (!data2.ContainsKey("dgtl_envlp"))
            {
                throw new Exception("[" + "dgtl_envlp" + "] parameter is not present");
            }
            //获取是否成功
            if (data2["resp_code"].Equals("S"))
            {
                // The reply envelope is decrypted with the .pfx file, and the key taken from it,
                // not securityKey, is used for unique_code.
                String dgtl_envlpNew = RSAUtil.DecryptRSAByPfx(data2["dgtl_envlp"], pfxPath, "your_pfx_password");
                Console.WriteLine("返回数字信封：" + dgtl_envlpNew);
                String securityKeyNew = Tools.getSecurityKey(dgtl_envlpNew);
                Console.WriteLine("返回的AESkey:" + securityKeyNew);
                // unique_code is read with the indexer and throws KeyNotFoundException if missing.
                Console.WriteLine("唯一码:" + CAES.Decrypt(data2["unique_code"], securityKeyNew));
            }
            Console.WriteLine("完成");
        }
    }
}
