// Stand-in for UnityEngine.WWWForm (fields posted as application/x-www-form-urlencoded, as Unity does without binary data).
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public partial class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

        internal byte[] Encode()
        {
            var sb = new StringBuilder();
            foreach (var f in fields)
                sb.Append(sb.Length > 0 ? "&" : "").Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value));
            return Encoding.UTF8.GetBytes(sb.ToString());
        }
    }
}
