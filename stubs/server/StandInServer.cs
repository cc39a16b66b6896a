// Stand-in for Google's sign-in (approves at once), token and Admin Directory servers, and Microsoft's sign-in (an
// id_token signed with the client secret). Args: prefix, data file, client secret.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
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
            var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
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
                // Accepts any unused code without checking the client id, secret or redirect URI,
                // unlike Google's token endpoint.
                response.StatusCode = codes.Remove(form["code"] ?? "") && tokens.Add(id) ? 200 : 400;
                body = response.StatusCode == 200 ? (object)new { access_token = id, token_type = "Bearer", expires_in = 3600 } : new { error = "invalid_grant" };
            }
            else if (path == "/common/oauth2/v2.0/authorize")
            {
                response.StatusCode = 200;
                body = "<form method='post'>Name <input name='name'> User name <input name='username'> <button>Sign in</button></form>";
                if (form["username"] != null)
                {
                    // Carries no iss claim and is signed with HS256 using the client secret,
                    // unlike Microsoft's sign-in, which signs with published RS256 keys.
                    var token = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(json.Serialize(new { aud = query["client_id"],
                        tid = "census", sub = id, name = form["name"], unique_name = form["username"], exp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600 })));
                    token += "." + Base64Url(new HMACSHA256(Encoding.UTF8.GetBytes(args[2])).ComputeHash(Encoding.UTF8.GetBytes(token)));
                    body = "<form method='post' action='" + query["redirect_uri"] + "'><input name='id_token' value='" + token + "'><input name='state' value='"
                        + HttpUtility.HtmlAttributeEncode(query["state"]) + "'></form><script>document.forms[0].submit()</script>";
                }
            }
            else if (query["key"] != null || tokens.Contains((context.Request.Headers["Authorization"] ?? "").Replace("Bearer ", "")))
            {
                var customer = query["customer"] ?? path.Split('/')[5];
                var list = path.Substring(path.LastIndexOf('/') + 1);
                response.StatusCode = customers.ContainsKey(customer) ? 200 : 404;
                body = response.StatusCode == 200 ? ((Dictionary<string, object>)customers[customer])[list] : null;
            }
            var bytes = Encoding.UTF8.GetBytes(body as string ?? json.Serialize(body));
            response.ContentType = body is string ? "text/html" : "application/json";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }

    static string Base64Url(byte[] bytes)
    {
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
