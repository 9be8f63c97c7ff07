/*
 * Helpers for the key=value&... format: time-based ids, the sorted signing string, response
 * parsing and envelope key extraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Util
{
    public class Tools
    {
        //前缀+1970年以来的毫秒数
        public static String getId(String prefix)
        {
            return prefix + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        //按键的ASCII顺序拼成 key=value&key=value
        public static String coverMap2String(Dictionary<String, String> data)
        {
            // Values go in raw, not URL-encoded, and empty values still appear as key=.
            return String.Join("&", data.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }

        //把返回的 key=value&key=value 拆成Dictionary
        public static Dictionary<String, String> getParmters(String result)
        {
            Dictionary<String, String> data = new Dictionary<String, String>();
            foreach (String pair in result.Split('&'))
            {
                String[] kv = pair.Split('=', 2);
                // A pair without '=' gets an empty value, and a repeated key keeps the last one.
                data[kv[0]] = kv.Length > 1 ? kv[1] : "";
            }
            return data;
        }

        //从数字信封 "01|key" 中取出AES密钥
        public static String getSecurityKey(String dgtl_envlp)
        {
            // Without '|' IndexOf gives -1, so the whole string comes back.
            return dgtl_envlp.Substring(dgtl_envlp.IndexOf('|') + 1);
        }
    }
}
