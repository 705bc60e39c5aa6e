/*
 * Contract for a blocking HTTP client plugin: each verb returns the completed response and accepts
 * an optional header dictionary.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;

namespace PluginModules.Interfaces;

public interface IPluginClientHttp : IGenericPlugin
{
    HttpResponseMessage Get(Uri uri, Dictionary<string, string>? headers = null);

    HttpResponseMessage Post(Uri uri, HttpContent content, Dictionary<string, string>? headers = null);

    HttpResponseMessage Put(Uri uri, HttpContent content, Dictionary<string, string>? headers = null);

    HttpResponseMessage Delete(Uri uri, Dictionary<string, string>? headers = null);

    HttpResponseMessage Patch(Uri uri, HttpContent content, Dictionary<string, string>? headers = null);

    /// <summary>
    /// The implementation returns once the response headers arrive, leaving the body to be
    /// streamed; the token cancels that wait.
    /// </summary>
    HttpResponseMessage Download(Uri uri, Dictionary<string, string>? headers = null,
        CancellationToken cancellationToken = default);
}
