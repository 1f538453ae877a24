using System;
using System.Text;

namespace MyHRDAL
{
    /// <summary>
    /// Decodes the Base64 body of HrNet.cfg and HrNetR.cfg.
    /// </summary>
    public class MyBASE64
    {
        public static string Decode64(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
