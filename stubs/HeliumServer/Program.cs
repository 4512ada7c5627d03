// Stand-in for the Helium service host and its update endpoint: serves IHeliumService over
// BasicHttpBinding and answers the /status, /server and /restart requests that
// ClientHelper.ServerUpdate and ServerRestart send.
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;
using Lanvinia.Helium.Common;

namespace Lanvinia.Helium.Server
{
  static class Program
  {
    static readonly object hostLock = new object();
    static HeliumService service;
    static ServiceHost host;
    static Uri serviceUri;

    static string UpdateFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HeliumServer.update");
    static string VersionFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HeliumServer.version");

    /// <summary>
    /// The running version: the one an update last installed, else the program's own
    /// </summary>
    public static string Version => File.Exists(VersionFile) ? File.ReadAllText(VersionFile).Trim() : typeof(Program).Assembly.GetName().Version.ToString();

    static void Main(string[] args)
    {
      serviceUri = new Uri(args.Length > 0 ? args[0] : "http://localhost:8731/IHeliumService");
      string updateUri = (args.Length > 1 ? args[1] : "http://localhost:8732/HeliumUpdate").TrimEnd('/') + "/";
      service = new HeliumService();
      OpenHost();

      HttpListener listener = new HttpListener();
      listener.Prefixes.Add(updateUri);
      listener.Start();
      Console.WriteLine("Helium server ready: service {0}, update endpoint {1}", serviceUri, updateUri);
      while (true)
      {
        HttpListenerContext context = listener.GetContext();
        try
        {
          AnswerUpdateRequest(context);
        }
        catch (Exception ex)
        {
          Console.WriteLine("Update request {0} failed: {1}", context.Request.Url, ex.Message);
          context.Response.StatusCode = 500;
          context.Response.Close();
        }
      }
    }

    static void OpenHost()
    {
      host = new ServiceHost(service);
      BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.None)
      {
        MaxReceivedMessageSize = int.MaxValue,
        ReaderQuotas = XmlDictionaryReaderQuotas.Max
      };
      host.AddServiceEndpoint(typeof(IHeliumService), binding, serviceUri);
      host.Open();
    }

    /// <summary>
    /// Closes the service host, drops every process and opens the host again
    /// </summary>
    public static void Restart()
    {
      lock (hostLock)
      {
        host.Close();
        service.DropProcesses();
        OpenHost();
        Console.WriteLine("Helium service restarted (version {0})", Version);
      }
    }

    /// <summary>
    /// The version in HeliumServer.update beside the program when it is newer than the running one, else null
    /// </summary>
    static string OfferedVersion()
    {
      System.Version offered, running;
      if (!File.Exists(UpdateFile) || !System.Version.TryParse(File.ReadAllText(UpdateFile).Trim(), out offered) ||
        !System.Version.TryParse(Version, out running))
      {
        return null;
      }
      return offered > running ? offered.ToString() : null;
    }

    static void AnswerUpdateRequest(HttpListenerContext context)
    {
      string request = context.Request.Url.AbsolutePath.TrimEnd('/');
      request = request.Substring(request.LastIndexOf('/') + 1).ToLowerInvariant();
      string offered = OfferedVersion();
      ServerStatusDto status;
      switch (request)
      {
        case "status":
          status = offered == null
            ? new ServerStatusDto { Status = false, Message = "Helium Server " + Version + " is up to date" }
            : new ServerStatusDto { Status = true, Message = "Helium Server " + offered + " is available (this server runs " + Version + "). Update now?" };
          break;
        case "server":
          if (offered == null)
          {
            status = new ServerStatusDto { Status = false, Message = "No newer Helium Server to install" };
          }
          else
          {
            File.WriteAllText(VersionFile, offered);
            File.Delete(UpdateFile);
            status = new ServerStatusDto { Status = true, Message = "Helium Server updated to " + offered };
          }
          break;
        case "restart":
          Restart();
          status = new ServerStatusDto { Status = true, Message = "Helium Server " + Version + " restarted" };
          break;
        default:
          context.Response.StatusCode = 404;
          context.Response.Close();
          return;
      }
      Console.WriteLine("Update endpoint {0}: {1}", request, status.Message);

      // the client reads a JSON string whose content is the JSON of the status
      JavaScriptSerializer serializer = new JavaScriptSerializer();
      byte[] body = Encoding.UTF8.GetBytes(serializer.Serialize(serializer.Serialize(status)));
      context.Response.ContentType = "application/json; charset=utf-8";
      context.Response.ContentLength64 = body.Length;
      context.Response.OutputStream.Write(body, 0, body.Length);
      context.Response.Close();
    }
  }
}
