/*
 * Each Browser holds its own HttpClient and cookie container, so every instance is a separate
 * session on the site at port 8080. Get and Post both end in Load, which waits for the response
 * and keeps the final URL and its HTML. Post reads the form from that HTML and posts to that URL,
 * so it needs a page loaded first. Tests run one at a time, as they share the site, its order
 * table and its Web.config.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the running site the way a browser does: keeps the session cookie, follows redirects, and
// posts the page's form back with its fields (hidden ones included) and the values the caller sets.
public class Browser
{
    readonly HttpClient http;
    public string Html = "";
    public string Url = "";

    /// <summary>
    /// When forwardedFor is given, it goes on every request as X-Forwarded-For, with a Via header,
    /// as if through a proxy. The socket binds to the from address on port 0, letting the system
    /// pick the port, so the site sees the request come from that address, for example 127.0.0.2.
    /// </summary>
    public Browser(string? forwardedFor = null, string from = "127.0.0.1")
    {
        var handler = new SocketsHttpHandler
        {
            CookieContainer = new CookieContainer(),
            ConnectCallback = async (context, token) =>
            {
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                socket.Bind(new IPEndPoint(IPAddress.Parse(from), 0));
                await socket.ConnectAsync(context.DnsEndPoint, token);
                return new NetworkStream(socket, true);
            }
        };
        http = new HttpClient(handler)
        {
            BaseAddress = new Uri("http://127.0.0.1:8080/"), Timeout = TimeSpan.FromMinutes(2)
        };
        if (forwardedFor == null) return;
        http.DefaultRequestHeaders.Add("Via", "1.1 proxy");
        http.DefaultRequestHeaders.Add("X-Forwarded-For", forwardedFor);
    }

    public Browser Get(string page) => Load(http.GetAsync(page));

    public Browser Post(params (string Name, string Value)[] values)
    {
        var fields = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(Html, "<input [^>]*>"))
        {
            // A missing attribute gives an empty string, since a failed match's group is empty;
            // only double-quoted attributes preceded by a space are found.
            string Attribute(string name) => WebUtility.HtmlDecode(Regex.Match(input.Value, $" {name}=\"([^\"]*)\"").Groups[1].Value);
            string type = Attribute("type");
            // As in a browser, unticked radios and checkboxes are left out, and so are buttons: a
            // button is sent only when the caller names it.
            if (type is "hidden" or "text" or "password" || (type is "radio" or "checkbox" && input.Value.Contains(" checked=")))
                fields[Attribute("name")] = Attribute("value");
        }
        // The caller's values go in last, so they replace the form's own.
        foreach (var (name, value) in values) fields[name] = value;
        return Load(http.PostAsync(Url, new FormUrlEncodedContent(fields)));
    }

    public Browser LogIn(string user, string password) =>
        Get("Login.aspx").Post(("txtUsername", user), ("txtPwd", password), ("btnLogin", "登录"));

    Browser Load(Task<HttpResponseMessage> request)
    {
        var response = request.Result;
        // The request message is the last one sent after HttpClient follows redirects, so Url is
        // where the site ended up, for example Login.aspx when a page sends there.
        Url = response.RequestMessage!.RequestUri!.ToString();
        Html = response.Content.ReadAsStringAsync().Result;
        return this;
    }
}
