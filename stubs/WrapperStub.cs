// STAND-IN: not the real wrapper service. A small server on 127.0.0.1 that makes, for real, the call a
// CWraperParam describes (method from sAction, headers, query strings, body) and answers with a
// CWraperResult. It serves only addresses on this machine.
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class WrapperStub : StubServer
    {
        public WrapperStub() : base(null)
        {
            Routes["/api/WraperAPIUploadString"] = Call;
        }

        protected override JToken Refusal(string why)
        {
            return new JObject { ["ErrorCode"] = 400, ["sResult"] = "ERROR", ["sError"] = why };
        }

        JToken Call(StubRequest r)
        {
            Uri url = new Uri((string)r.Body["sURL"]);
            if (!url.IsLoopback)
                throw Refuse(403, "only addresses on this machine are served");
            WebClient client = new WebClient();
            client.Encoding = System.Text.Encoding.UTF8;
            JArray keys = r.Body["HederKey"] as JArray, vals = r.Body["HederVal"] as JArray;
            for (int i = 0; keys != null && i < keys.Count; i++)
                client.Headers[(string)keys[i]] = (string)vals[i];
            keys = r.Body["QueryKey"] as JArray;
            vals = r.Body["QueryVal"] as JArray;
            for (int i = 0; keys != null && i < keys.Count; i++)
                client.QueryString.Add((string)keys[i], (string)vals[i]);
            if (r.Body["ContentType"] != null)
                client.Headers["Content-Type"] = (string)r.Body["ContentType"];
            try
            {
                string result = (string)r.Body["sAction"] == "DownloadString"
                    ? client.DownloadString(url)
                    : client.UploadString(url, (string)r.Body["sJson"] ?? "");
                return new JObject { ["ErrorCode"] = 0, ["sResult"] = result, ["sError"] = "" };
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response == null)
                    return new JObject { ["ErrorCode"] = -1, ["sResult"] = "ERROR", ["sError"] = e.Message };
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    return new JObject { ["ErrorCode"] = (int)response.StatusCode, ["sResult"] = "ERROR", ["sError"] = reader.ReadToEnd() };
            }
        }
    }
}
