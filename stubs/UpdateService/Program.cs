// Stand-in for the vendor's update web service (a SOAP .asmx service), for trying the program's web
// jobs on this machine: it is not the vendor's service. It answers the two calls the program sends,
// ValidateConnection and GetUpdates, from catalog.xml, and serves the patch files in patches/.
// Start: dotnet run --project stubs/UpdateService -- <port>   (8080 when no port is given)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
string folder = AppContext.BaseDirectory;
XElement catalog = XElement.Load(Path.Combine(folder, "catalog.xml"));
XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
XNamespace action = "http://www.BelneLia.example/UpdateCenter/UpdatesAction";

var listener = new HttpListener();
listener.Prefixes.Add($"http://localhost:{port}/");
listener.Start();
Console.WriteLine($"Update service stand-in on http://localhost:{port}/eucservice/AspenProductUpdateService.asmx");

while (true)
{
    HttpListenerContext context = listener.GetContext();
    try
    {
        Answer(context);
    }
    catch (Exception ex)
    {
        Console.WriteLine(ex.Message);
        context.Response.StatusCode = 500;
    }
    context.Response.Close();
}

void Answer(HttpListenerContext context)
{
    HttpListenerRequest request = context.Request;
    HttpListenerResponse response = context.Response;
    Console.WriteLine($"{request.HttpMethod} {request.RawUrl}");

    if (request.Url.AbsolutePath == "/download")
    {
        string file = Path.Combine(folder, "patches", Path.GetFileName(request.QueryString["filename"].Trim('"')));
        if (!File.Exists(file))
        {
            response.StatusCode = 404;
            return;
        }
        byte[] bytes = File.ReadAllBytes(file);
        response.ContentType = "application/octet-stream";
        response.OutputStream.Write(bytes, 0, bytes.Length);
        return;
    }

    if (request.Url.AbsolutePath != "/eucservice/AspenProductUpdateService.asmx" || request.HttpMethod != "POST")
    {
        response.StatusCode = 404;
        return;
    }

    // Both calls need the catalogue's user, sent as Basic credentials after a 401 asks for them.
    if (!IsCatalogueUser(request.Headers["Authorization"]))
    {
        response.StatusCode = 401;
        response.AddHeader("WWW-Authenticate", "Basic realm=\"UpdateService\"");
        return;
    }

    string soapAction = (request.Headers["SOAPAction"] ?? "").Trim('"');
    XElement body;
    if (soapAction.EndsWith("/ValidateConnection"))
    {
        body = new XElement(action + "ValidateConnectionResponse", new XElement(action + "ValidateConnectionResult", "0"));
    }
    else if (soapAction.EndsWith("/GetUpdates"))
    {
        XDocument call = XDocument.Load(request.InputStream);
        string productCode = call.Descendants().First(e => e.Name.LocalName == "productCode").Value;
        Version productVersion = Version.Parse(call.Descendants().First(e => e.Name.LocalName == "productVersion").Value);
        body = new XElement(action + "GetUpdatesResponse", new XElement(action + "GetUpdatesResult", "0"));
        XElement patch = catalog.Elements("patch")
            .Where(p => string.Equals((string)p.Attribute("productCode"), productCode, StringComparison.OrdinalIgnoreCase)
                        && Version.Parse((string)p.Attribute("version")) > productVersion)
            .OrderByDescending(p => Version.Parse((string)p.Attribute("version")))
            .FirstOrDefault();
        if (patch != null)
            body.Add(PatchElements(patch));
    }
    else
    {
        response.StatusCode = 500;
        return;
    }

    byte[] answer = Encoding.UTF8.GetBytes(new XDocument(new XElement(soap + "Envelope",
        new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", body))).ToString());
    response.ContentType = "text/xml; charset=utf-8";
    response.OutputStream.Write(answer, 0, answer.Length);
}

bool IsCatalogueUser(string authorization)
{
    if (authorization == null || !authorization.StartsWith("Basic "))
        return false;
    string[] user = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':', 2);
    return user.Length == 2 && user[0] == (string)catalog.Attribute("user") && user[1] == (string)catalog.Attribute("password");
}

// The program HTML-decodes the whole answer before it parses it, so each text is encoded once more.
XElement[] PatchElements(XElement patch)
{
    string file = (string)patch.Attribute("file");
    string url = $"http://localhost:{port}/download?filename=\"{file}\"&sig={Convert.ToHexString(Encoding.UTF8.GetBytes(file))[..8]}";
    XElement Text(string name, string value) => new XElement(action + name, WebUtility.HtmlEncode(value));
    return new[]
    {
        Text("Title", (string)patch.Attribute("title")),
        Text("ProductName", (string)patch.Attribute("productName")),
        Text("Version", (string)patch.Attribute("version")),
        Text("PackageURL", url),
        Text("PackageSize", new FileInfo(Path.Combine(folder, "patches", file)).Length.ToString()),
        Text("ixreRioVersion", (string)patch.Attribute("ixreRioVersion")),
        Text("PatchKBURL", (string)patch.Attribute("kbUrl")),
    };
}
