/*
 * Queries the status of an earlier transaction by its orig_trans_id. Unlike the other requests it
 * carries no envelope and no encrypted fields, only plain parameters signed with the .pfx file.
 * The reply's signature is verified with the .cer file, and resp_code is mapped to success,
 * pending or failure, with any other value raising an exception.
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
    public class QueryOrder
    {
        [TestMethod]
        public void QueryOrderTest()
        {
            //PFX证书绝对路径
            string pfxPath = "D:\\CER_EN_DECODE\\AgreementPay\\bfkey_100025773@@200001173.pfx";
            //CER证书绝对路径
            string cerPath = "D:\\CER_EN_DECODE\\AgreementPay\\bfkey_100025773@@200001173.cer";


            Dictionary<String, String> data = new Dictionary<String, String>();
            // send_time and orig_trade_date are each read from DateTime.Now at separate moments,
            // so they can differ by a second. Each uses the 19-character "yyyy-MM-dd HH:mm:ss"
            // form.
            data.Add("send_time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            data.Add("msg_id", Tools.getId("TISN")); //加入20位随机数
            data.Add("version", "4.0.0.0");
            data.Add("terminal_id", "200001173");
            // txn_type selects the operation. Every field added here, including it, is part of the
            // signed string.
            data.Add("txn_type", "07");
            //商户号
            data.Add("member_id", "100025773");
            //原交易流水号,需保证唯一性，建议组成：日期（yymmdd）+6位流水。
            data.Add("orig_trans_id", "TID1520991457756");

            //原交易请求日期
            data.Add("orig_trade_date",  DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            //a、 按第九节顺序规则组成的字符串用 SHA-1算法做摘要。
            string beforeSha1 = Tools.coverMap2String(data);
            Console.WriteLine("SHA-1摘要字串：" + beforeSha1);
            // The digest is computed before signature is added, so the signature does not sign
            // itself.
            String sha1 = SHA1.Sha1X16(beforeSha1, "UTF-8");
            Console.WriteLine("SHA-1摘要结果：" + sha1);
            //b、 SHA-1摘要结果用RSA加密生成签名Hex文本。
            String signature = SignatureUtils.encryptByRSA(sha1, pfxPath, "your_pfx_password");
            // signature is sent alongside the fields but was not part of the hashed string.
            data.Add("signature", signature);
            Console.WriteLine("RSA签名结果：" + signature);
            String result = HttpUtil.HttpsUtil.SendUrl("https://vgw.symenex.com/cutpayment/protocol/backTransRequest",HttpUtil.HttpsUtil.GetParam(data));
            Console.WriteLine("请求返回:" + result);
            //验签
            Dictionary<String, String> data2 = Tools.getParmters(result);
            if (!data2.ContainsKey("signature"))
                throw new IOException("[signature] parameter is not present");
            String returnSign = data2["signature"];
            // The reply's signature is removed before rebuilding the string, matching the request
            // side.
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
                // When verification fails the test waits for a key press and returns, never
                // reading resp_code.
                return;
            }

            if (!data2.ContainsKey("resp_code"))
            {
                throw new Exception("[" + "resp_code" + "] parameter is not present");
            }
            if (data2["resp_code"].Equals("S"))
            {
                // On S, a reply without trans_id throws KeyNotFoundException from the indexer.
                Console.WriteLine("支付成功！[trans_id:" + data2["trans_id"] + "]");
            }
            else if (data2["resp_code"].Equals("I"))
            {
                Console.WriteLine("处理中！");
            }
            else if (data2["resp_code"].Equals("F"))
            {
                Console.WriteLine("失败！");
            }
            else
            {
                throw new IOException("返回异常！");
            }
            Console.WriteLine("完成");
        }
    }
}
