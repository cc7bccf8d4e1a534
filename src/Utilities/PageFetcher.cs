/*
 * Looks up a URL by setting name in the application settings, sends a GET request to it and
 * returns the whole response body as a string.
 */
using System.IO;
using System.Net;
using System.Text;
using App.Properties;

namespace App.Utilities
{
    public class PageFetcher
    {
        /// <summary>
        /// 按应用程序设置中同名的地址获取页面内容
        /// </summary>
        /// <param name="name">设置名称</param>
        /// <returns>页面内容（UTF-8）</returns>
        public string Get(string name)
        {
            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create((string)AppSettings.Instance[name]);
            httpReq.Method = "GET";
            // The body is decoded as UTF-8 whatever charset the response declares.
            using (HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse())
            using (StreamReader reader = new StreamReader(httpResp.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
