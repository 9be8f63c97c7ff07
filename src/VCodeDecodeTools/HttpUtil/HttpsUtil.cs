/*
 * Turns a dictionary into a form body and posts it synchronously through one static HttpClient
 * shared by all calls, handing back the response text whatever its HTTP status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
namespace HttpUtil
{
    public class HttpsUtil
    {
        private static readonly HttpClient client = new HttpClient();

        //表单参数，值按UTF-8做URL编码
        public static String GetParam(Dictionary<String, String> data)
        {
            return String.Join("&", data.Select(p => p.Key + "=" + WebUtility.UrlEncode(p.Value)));
        }

        //POST表单，返回应答内容；设了环境变量GATEWAY_URL时，改发到它的地址（保留url的路径）
        public static String SendUrl(String url, String param)
        {
            String gateway = Environment.GetEnvironmentVariable("GATEWAY_URL");
            if (!String.IsNullOrEmpty(gateway))
                url = new Uri(new Uri(gateway), new Uri(url).PathAndQuery).ToString();
            StringContent content = new StringContent(param, Encoding.UTF8, "application/x-www-form-urlencoded");
            return client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
        }
    }
}
