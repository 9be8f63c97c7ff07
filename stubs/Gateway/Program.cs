// 支付网关的替身（stand-in）：本机访问不到真实网关，CI和演示都发到这里。
// 用法：dotnet run --project stubs/Gateway -- <证书目录> [端口]
// 启动时在证书目录生成（若没有）演示用的PFX/CER密钥对，之后用同一对密钥解密、验签请求，加密、签名应答；
// 签发的唯一码、协议号和订单只存在内存里，停掉即丢。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SecurityUtil;
using Util;

String dir = args.Length > 0 ? args[0] : ".";
String port = args.Length > 1 ? args[1] : "8089";
//演示里的Windows路径，在Linux上就是工作目录里的一个文件名
String pfxPath = Path.Combine(dir, "D:\\CER_EN_DECODE\\AgreementPay\\bfkey_100025773@@200001173.pfx");
String cerPath = Path.Combine(dir, "D:\\CER_EN_DECODE\\AgreementPay\\bfkey_100025773@@200001173.cer");
String password = "your_pfx_password";
if (!File.Exists(pfxPath) || !File.Exists(cerPath))
{
    using (RSA rsa = RSA.Create(2048))
    {
        CertificateRequest request = new CertificateRequest("CN=100025773", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
        File.WriteAllBytes(pfxPath, cert.Export(X509ContentType.Pfx, password));
        File.WriteAllBytes(cerPath, cert.Export(X509ContentType.Cert));
    }
}

Dictionary<String, String> signCodes = new Dictionary<String, String>();  //预签约唯一码 -> 卡号
Dictionary<String, String> protocols = new Dictionary<String, String>();  //协议号 -> 卡号
Dictionary<String, String> payCodes = new Dictionary<String, String>();   //预支付唯一码 -> 交易流水号|金额
Dictionary<String, String> orders = new Dictionary<String, String>();     //交易流水号 -> 结果
int seq = 0;
Func<String> newNo = () => DateTime.Now.ToString("yyyyMMddHHmmss") + (++seq).ToString("D8");

HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("网关替身已启动：http://127.0.0.1:" + port + "/cutpayment/protocol/backTransRequest");
while (true)
{
    HttpListenerContext ctx = listener.GetContext();
    String answer;
    try
    {
        if (ctx.Request.HttpMethod != "POST" || ctx.Request.Url.AbsolutePath != "/cutpayment/protocol/backTransRequest")
            throw new Exception("not found");
        Dictionary<String, String> data = new Dictionary<String, String>();
        foreach (KeyValuePair<String, String> p in Tools.getParmters(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd()))
            data[p.Key] = WebUtility.UrlDecode(p.Value);
        answer = Handle(data);
        ctx.Response.StatusCode = 200;
    }
    catch (Exception e)
    {
        answer = e.Message;
        ctx.Response.StatusCode = 400;
    }
    byte[] body = Encoding.UTF8.GetBytes(answer);
    ctx.Response.ContentType = "text/plain; charset=utf-8";
    ctx.Response.OutputStream.Write(body, 0, body.Length);
    ctx.Response.Close();
}

String Handle(Dictionary<String, String> data)
{
    //验签
    if (!data.ContainsKey("signature"))
        throw new Exception("[signature] parameter is not present");
    String sign = data["signature"];
    data.Remove("signature");
    if (!SignatureUtils.verifySignature(cerPath, SecurityUtil.SHA1.Sha1X16(Tools.coverMap2String(data), "UTF-8"), sign))
        throw new Exception("signature verification failed");
    //解密数字信封和加密字段
    String key = data.ContainsKey("dgtl_envlp") ? Tools.getSecurityKey(RSAUtil.DecryptRSAByPfx(data["dgtl_envlp"], pfxPath, password)) : null;
    foreach (String f in new[] { "acc_info", "unique_code", "acc_no", "protocol_no", "card_info" })
        if (data.ContainsKey(f) && data[f] != "")
            data[f] = CAES.Decrypt(data[f], key);

    String resp_code = "F";
    Dictionary<String, String> secret = new Dictionary<String, String>();  //要加密返回的字段
    Dictionary<String, String> resp = new Dictionary<String, String>();
    String[] code;
    switch (data["txn_type"])
    {
        case "01": //预签约
            secret["unique_code"] = newNo();
            signCodes[secret["unique_code"]] = data["acc_info"].Split('|')[0];
            resp_code = "S";
            break;
        case "02": //确认签约：唯一码|短信验证码，收不到短信，验证码非空即可
            code = data["unique_code"].Split('|');
            if (code.Length > 1 && code[1] != "" && signCodes.Remove(code[0], out String card))
            {
                secret["protocol_no"] = newNo();
                protocols[secret["protocol_no"]] = card;
                resp_code = "S";
            }
            break;
        case "03": //查询绑定
            secret["protocols"] = String.Join(";", protocols.Where(p => p.Value == data["acc_no"]).Select(p => p.Key));
            resp_code = "S";
            break;
        case "04": //解绑
            if (protocols.Remove(data["protocol_no"]))
                resp_code = "S";
            break;
        case "05": //预支付
            if (protocols.ContainsKey(data["protocol_no"]))
            {
                secret["unique_code"] = newNo();
                payCodes[secret["unique_code"]] = data["trans_id"] + "|" + data["txn_amt"];
                resp_code = "S";
            }
            break;
        case "06": //确认支付
            code = data["unique_code"].Split('|');
            if (code.Length > 1 && code[1] != "" && payCodes.Remove(code[0], out String order))
            {
                resp["trans_id"] = order.Split('|')[0];
                orders[resp["trans_id"]] = "S";
                resp_code = "S";
            }
            break;
        case "07": //查询订单
            if (orders.ContainsKey(data["orig_trans_id"]))
            {
                resp["trans_id"] = data["orig_trans_id"];
                resp_code = orders[data["orig_trans_id"]];
            }
            break;
        case "08": //直接支付
            if (protocols.ContainsKey(data["protocol_no"]))
            {
                resp["trans_id"] = data["trans_id"];
                orders[data["trans_id"]] = "S";
                resp_code = "S";
            }
            break;
    }

    //应答：新的数字信封，加密字段，最后签名
    String keyNew = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8));
    resp["resp_code"] = resp_code;
    resp["txn_type"] = data["txn_type"];
    resp["msg_id"] = data["msg_id"];
    resp["dgtl_envlp"] = RSAUtil.EncryptRSAByCer("01|" + keyNew, cerPath);
    foreach (KeyValuePair<String, String> p in secret)
        resp[p.Key] = CAES.Encrypt(p.Value, keyNew);
    String result = Tools.coverMap2String(resp);
    return result + "&signature=" + SignatureUtils.encryptByRSA(SecurityUtil.SHA1.Sha1X16(result, "UTF-8"), pfxPath, password);
}
