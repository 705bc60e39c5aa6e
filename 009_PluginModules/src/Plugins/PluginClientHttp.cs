/*
 * Blocking HTTP client plugin. Each instance builds one HttpClient at construction, and its
 * handler reads proxy settings from the registry through ProxyService only at that moment, so
 * later registry changes do not affect it. Every verb first copies the given headers into the
 * client's defaults, then waits on the async call and returns the response.
 */
using System.ComponentModel.Composition;
using System.Net;
using PluginModules.Interfaces;
using PluginModules.Services;

namespace PluginModules.Plugins;

[Export(typeof(IPluginClientHttp))]
public class PluginClientHttp : IPluginClientHttp
{
    // Instance of http client.
    private readonly HttpClient _client = GetClient();

    private static HttpClient GetClient()
    {
        return new HttpClient(GetClientHandler());
    }

    private static HttpClientHandler GetClientHandler()
    {
        var handler = new HttpClientHandler();

        // The proxy is applied only when the ActiveProxy registry value parses as true.
        if (ProxyService.ProxyIsSetUp())
        {
            handler = SetProxyToHandler(handler);
        }

        return handler;
    }

    private static HttpClientHandler SetProxyToHandler(HttpClientHandler handler)
    {
        var proxyUrl = ProxyService.ProxyGetSettingsUrl();

        handler.Proxy = new WebProxy
        {
            Address = new Uri(proxyUrl),
            BypassProxyOnLocal = false,
            UseDefaultCredentials = false
        };

        return handler;
    }


    /// <summary>
    /// Headers land on DefaultRequestHeaders, so they persist into every later request of this
    /// instance; Remove before Add replaces an earlier value for the same name instead of adding a
    /// second one.
    /// </summary>
    private void SetHeaders(Dictionary<string, string> headers)
    {
        foreach (var header in headers)
        {
            _client.DefaultRequestHeaders.Remove(header.Key);
            _client.DefaultRequestHeaders.Add(header.Key, header.Value);
        }
    }
    
    public HttpResponseMessage Get(Uri uri, Dictionary<string, string>? headers = null)
    {
        if (headers != null)
        {
            SetHeaders(headers);
        }
        // Result blocks the calling thread, and a failing request surfaces as an
        // AggregateException wrapping the original error.
        return _client.GetAsync(uri).Result;
    }

    public HttpResponseMessage Post(Uri uri, HttpContent content, Dictionary<string, string>? headers = null)
    {
        if (headers != null)
        {
            SetHeaders(headers);
        }
        return _client.PostAsync(uri, content).Result;
    }

    public HttpResponseMessage Put(Uri uri, HttpContent content, Dictionary<string, string>? headers = null)
    {
        if (headers != null)
        {
            SetHeaders(headers);
        }
        return _client.PutAsync(uri, content).Result;
    }

    public HttpResponseMessage Patch(Uri uri, HttpContent content, Dictionary<string, string>? headers = null)
    {
        if (headers != null)
        {
            SetHeaders(headers);
        }
        return _client.PatchAsync(uri, content).Result;
    }

    public HttpResponseMessage Delete(Uri uri, Dictionary<string, string>? headers = null)
    {
        if (headers != null)
        {
            SetHeaders(headers);
        }
        return _client.DeleteAsync(uri).Result;
    }

    public HttpResponseMessage Download(Uri uri, Dictionary<string, string>? headers = null,
        CancellationToken cancellationToken = default)
    {
        if (headers != null)
        {
            SetHeaders(headers);
        }
        return _client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).Result;
    }

    public string GetDescription()
    {
        return "This is plugin Managed Extensibility Framework Http Client";
    }

    public string GetVersion()
    {
        return Version.Parse("1.0.0.1").ToString();
    }

    public string GetCode()
    {
        return "MEF_PROXY_CONNECTION";
    }
}
