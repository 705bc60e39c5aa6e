/*
 * Starts a moto server as a python3 child process for one test, on a free loopback port or a
 * requested one, and gives the test an SQS client aimed at it. The constructor first checks that a
 * requested port is unused. It then starts the server with its output drained and polls until a
 * ListQueues call succeeds. CreateSettingsQueue reads the queue URL from the uploader's embedded
 * settings JSON and creates a queue with that name on this server. Dispose closes the client and
 * then kills the process tree.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Model;

namespace Program.Tests;

/// <summary>Moto's SQS and S3 server, started for a test on a free port or on the one given, and stopped after.</summary>
internal sealed class Moto : IDisposable
{
    private readonly Process _server;
    public readonly string Endpoint;
    public readonly AmazonSQSClient Sqs;

    public static int FreePort()
    {
        // Binding port 0 makes the OS choose an unused port, which is read back from the bound
        // endpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public Moto(int port = 0)
    {
        if (port != 0)
        {
            // Another server there (stubs/aws/start, say) would answer in this one's place.
            var listener = new TcpListener(IPAddress.Loopback, port);
            try { listener.Start(); }
            catch (SocketException) { Assert.Fail($"port {port} is taken; stop the server there (stubs/aws/start's moto?)"); }
            // The probe listener is released at once so that moto can bind the port itself.
            listener.Stop();
        }

        Endpoint = $"http://127.0.0.1:{(port == 0 ? FreePort() : port)}";
        var start = new ProcessStartInfo("python3") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { "-m", "moto.server", "-H", "127.0.0.1", "-p", Endpoint.Split(':')[2] })
            start.ArgumentList.Add(arg);
        _server = Process.Start(start)!;
        // Reading both redirected pipes keeps them drained, so the server never blocks on a full
        // output buffer.
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();
        Sqs = new AmazonSQSClient(new BasicAWSCredentials("test", "test"), new AmazonSQSConfig { ServiceURL = Endpoint });
        // Up to 100 probes 200 ms apart, about 20 s in all. If the server never answers, the
        // constructor returns without error and the test's first call fails instead.
        for (var i = 0; !Answers() && i < 100; i++) Thread.Sleep(200);
    }

    private bool Answers()
    {
        try
        {
            // Wait rethrows any failure, such as a refused connection, wrapped in an exception,
            // and the catch below treats every exception as not ready yet.
            Sqs.ListQueuesAsync(new ListQueuesRequest()).Wait();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>The queue the shipped settings name, created on this server.</summary>
    public string CreateSettingsQueue()
    {
        using var settings = Assembly.Load("DiagnosticUploader").GetManifestResourceStream("DiagnosticUploader.DormevanLogUploaderSettings.json")!;
        var queueUrl = JsonDocument.Parse(settings).RootElement.GetProperty("AWS").GetProperty("QueueUrl").GetString()!;
        return Sqs.CreateQueueAsync(queueUrl.Split('/').Last()).Result.QueueUrl;
    }

    public void Dispose()
    {
        Sqs.Dispose();
        // Kill(true) ends the whole process tree, and WaitForExit ensures the server is gone
        // before the test continues.
        _server.Kill(true);
        _server.WaitForExit();
    }
}
