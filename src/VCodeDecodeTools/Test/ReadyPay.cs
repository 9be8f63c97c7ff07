/*
 * Pre-authorizes a payment of txn_amt against a signed protocol. The protocol number is
 * AES-encrypted with the key sealed in an RSA-encrypted envelope, and a risk-control object is
 * serialized to JSON as a single field. All fields are signed with the .pfx file and posted. The
 * reply's signature is checked with the .cer file, and on S the returned envelope is decrypted
 * with the .pfx file to recover the key that decrypts unique_code. The signature is never part of
 * its own digest on either side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using SecurityUtil;
using Util;
using ToXMLJSONUtil;
namespace DEMO
{
    [TestClass]
    public class ReadyPay
    {
        [TestMethod]
        public void ReadyPayTest()
        {
            //PFX证书绝对路径
            string pfxPath = "D:\\CER_EN_DECODE\\AgreementPay\\bfkey_100025773@@200001173.pfx";
            //CER证书绝对路径
            string cerPath = "D:\\CER_EN_DECODE\\AgreementPay\\bfkey_100025773@@200001173.cer";
            //密码【dgtl_envlp】
            String dgtl_envlp = "4f66405c4f66405c";
            // The envelope plaintext is "01|" plus the 16-character key, 19 characters. The same
            // key literal encrypts protocol_no.
            dgtl_envlp = "01|" + dgtl_envlp;
            Console.WriteLine("密码dgtl_envlp：" + dgtl_envlp);
            dgtl_envlp = RSAUtil.EncryptRSAByCer(dgtl_envlp, cerPath);//加密
            //签约协议号
            String protocol_no = "2018031318444720000117300244";
            Console.WriteLine("银行卡号：" + protocol_no);
            // The protocol number is encrypted with the key carried in the envelope.
            protocol_no = CAES.Encrypt(protocol_no, "4f66405c4f66405c");
            Console.WriteLine("签约协议号AES结果:" + protocol_no);
            // return_url stays empty but is still added and signed as an empty value.
            String return_url = "";
            //风控参数，见参数字典
            //风控参数建议填写允许值
            //非必填字段系统默认填写值“X”

            Dictionary<String, String> data = new Dictionary<String, String>();
            data.Add("send_time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            data.Add("msg_id", Tools.getId("TISN")); //加入20位随机数
            data.Add("version", "4.0.0.0");
            data.Add("terminal_id", "200001173");
            data.Add("txn_type", "05");
            //商户号
            data.Add("member_id", "100025773");
            // trans_id is generated anew on each run with the "TID" prefix, so repeated runs send
            // distinct transaction ids.
            data.Add("trans_id", Tools.getId("TID"));
            data.Add("dgtl_envlp", dgtl_envlp); //第1步所得密文
            data.Add("user_id", "117300110");
            //签约协议号
            data.Add("protocol_no", protocol_no);
            //交易金额
            data.Add("txn_amt", "100");
            //风控参数
            Dictionary<String, Object> dataMap = new Dictionary<String, Object>();
            // Every risk field is added even when its value is the empty string, so the serialized
            // JSON carries those keys with empty values.
            dataMap.Add("recharge_mobile", "13800000000");
            dataMap.Add("goodsCategory", "06");
            dataMap.Add("userLoginId", "bofootest");
            dataMap.Add("userEmail", "");
            dataMap.Add("userMobile", "13800000000");
            dataMap.Add("registerUserName", "大圣");
            dataMap.Add("identifyState", "1");
            dataMap.Add("userIdNo", "110101199001011234");
            dataMap.Add("registerTime", "20170223113233");
            dataMap.Add("registerIp", "10.0.0.0");
            dataMap.Add("chName", "10.0.0.0");
            dataMap.Add("chIdNo", "");
            dataMap.Add("chCardNo", "");
            dataMap.Add("chMobile", "");
            dataMap.Add("chPayIp", "203.0.113.10");
            dataMap.Add("deviceOrderNo", "");
            dataMap.Add("gameName", "13800000000");
            dataMap.Add("userAcctId", "13800000000");
            dataMap.Add("rechargeType", "0");
            dataMap.Add("gameProdType", "02");
            dataMap.Add("gameAcctId", "");
            dataMap.Add("gameLoginTime", "20");
            dataMap.Add("gameOnlineTime", "100");
            // The whole map becomes one string value. Any change to a risk value changes risk_item
            // and therefore the signature.
            var risk_item = ToXMLJSON.ObjectToXmlJson(dataMap, "JSON");
            data.Add("risk_item", risk_item);
            // return_url is the last field before hashing, so it too falls inside the digest.
            data.Add("return_url", return_url);

            //a、 按第九节顺序规则组成的字符串用 SHA-1算法做摘要。
            string beforeSha1 = Tools.coverMap2String(data);
            Console.WriteLine("SHA-1摘要字串：" + beforeSha1);
            // The digest is taken before signature joins the dictionary, so the signature covers
            // every field except itself.
            String sha1 = SHA1.Sha1X16(beforeSha1, "UTF-8");
            Console.WriteLine("SHA-1摘要结果：" + sha1);
            //b、 SHA-1摘要结果用RSA加密生成签名Hex文本。
            String signature = SignatureUtils.encryptByRSA(sha1, pfxPath, "your_pfx_password");
            data.Add("signature", signature);
            Console.WriteLine("RSA签名结果：" + signature);
            String result = HttpUtil.HttpsUtil.SendUrl("https://vgw.symenex.com/cutpayment/protocol/backTransRequest",HttpUtil.HttpsUtil.GetParam(data));
            Console.WriteLine("请求返回:" + result);
            //验签
            Dictionary<String, String> data2 = Tools.getParmters(result);
            if (!data2.ContainsKey("signature"))
                throw new IOException("[signature] parameter is not present");
            String returnSign = data2["signature"];
            // Dropping signature from the reply before rebuilding matches how the request digest
            // was formed.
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
                // On a failed check the test waits for a key press and returns without unpacking
                // the reply.
                return;
            }

            if (!data2.ContainsKey("resp_code"))
            {
                throw new Exception("[" + "resp_code" + "] parameter is not present");
            }
            // Only an S reply is decrypted. Other codes reach the final line with no outcome
            // printed.
            if (data2["resp_code"].Equals("S"))
            {
                if (!data2.ContainsKey("dgtl_envlp"))
                {
                    throw new Exception("[" + "dgtl_envlp" + "] parameter is not present");
                }
                // The reply envelope is decrypted with the .pfx file, and the key extracted from
                // it replaces the one sent.
                String dgtl_envlpNew = RSAUtil.DecryptRSAByPfx(data2["dgtl_envlp"], pfxPath, "your_pfx_password");
                Console.WriteLine("返回数字信封：" + dgtl_envlpNew);
                String securityKeyNew = Tools.getSecurityKey(dgtl_envlpNew);
                Console.WriteLine("返回的AESkey:" + securityKeyNew);
                // unique_code is read with the indexer, which throws KeyNotFoundException if the
                // reply lacks it.
                Console.WriteLine("预支付唯一码:" + CAES.Decrypt(data2["unique_code"], securityKeyNew));
            }
            Console.WriteLine("完成");
        }
    }
}
