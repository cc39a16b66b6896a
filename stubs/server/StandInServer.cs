// Stand-in for Google's sign-in (approves at once), token and Admin Directory servers. Args: prefix, data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

class StandInServer
{
    static void Main(string[] args)
    {
        var json = new JavaScriptSerializer();
        var customers = (Dictionary<string, object>)json.DeserializeObject(File.ReadAllText(args[1]));
        var codes = new HashSet<string>();
        var tokens = new HashSet<string>();
        var listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        while (true)
        {
            var context = listener.GetContext();
            var path = context.Request.Url.AbsolutePath;
            var query = context.Request.QueryString;
            var response = context.Response;
            var id = Guid.NewGuid().ToString("N");
            response.StatusCode = 401;
            object body = null;
            if (path == "/o/oauth2/auth")
            {
                codes.Add(id);
                response.Redirect(query["redirect_uri"] + "?code=" + id + "&state=" + HttpUtility.UrlEncode(query["state"]));
            }
            else if (path == "/token")
            {
                var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                response.StatusCode = codes.Remove(form["code"] ?? "") && tokens.Add(id) ? 200 : 400;
                body = response.StatusCode == 200 ? (object)new { access_token = id, token_type = "Bearer", expires_in = 3600 } : new { error = "invalid_grant" };
            }
            else if (query["key"] != null || tokens.Contains((context.Request.Headers["Authorization"] ?? "").Replace("Bearer ", "")))
            {
                var customer = query["customer"] ?? path.Split('/')[5];
                var list = path.Substring(path.LastIndexOf('/') + 1);
                response.StatusCode = customers.ContainsKey(customer) ? 200 : 404;
                body = response.StatusCode == 200 ? ((Dictionary<string, object>)customers[customer])[list] : null;
            }
            var bytes = Encoding.UTF8.GetBytes(json.Serialize(body));
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
