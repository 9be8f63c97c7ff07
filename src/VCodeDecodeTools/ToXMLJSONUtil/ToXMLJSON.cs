/*
 * Any type but exactly "JSON" throws NotSupportedException; otherwise System.Text.Json serializes
 * with default options.
 */
using System;
using System.Text.Json;
namespace ToXMLJSONUtil
{
    public class ToXMLJSON
    {
        //对象转JSON字串（只支持"JSON"）
        public static String ObjectToXmlJson(Object obj, String type)
        {
            if (type != "JSON")
                throw new NotSupportedException(type);
            return JsonSerializer.Serialize(obj);
        }
    }
}
