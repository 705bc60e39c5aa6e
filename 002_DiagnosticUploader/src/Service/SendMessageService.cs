/*
 * Queues the prepared zips on SQS. Each zip file is read whole into memory and attached to its own
 * message, and the entries are grouped into batches within the entry-count and size limits. Each
 * batch goes out through a fresh, optionally proxied client built from AppSettings. Results of all
 * batches are merged into one response, which Main compares with the number of zips to decide
 * success; exceptions are logged and rethrown to the caller.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Model;
using System.Net;
using DiagnosticUploader.Models;
using GeneralLibrary;

namespace DiagnosticUploader.Service;

internal static class SendMessageService
{
    /// <summary>
    /// Ten entries and 256 KiB (262,144 bytes) per batch request.
    /// </summary>
    private const int MaxBatchEntries = 10;
    private const int MaxBatchBytes = 256 * 1024;

    /// <summary>
    /// Builds one batch entry per zip. The zip bytes go in a binary attribute, and Id and body are
    /// set to the GUID file name. SQS caps a batch at ten entries and also limits the total request
    /// size, so the entries are sent in as many batches as those limits need; the response holds
    /// the Successful and Failed entries of them all.
    /// </summary>
    public static async Task<SendMessageBatchResponse> Send(List<DirectoryModel> zipFiles)
    {
        try
        {
            var messages = new List<SendMessageBatchRequestEntry>();
            foreach (var zipFile in zipFiles)
            {
                var zipStream = new MemoryStream();
                await using var zipFileStream = new FileStream(zipFile.PathDiagnosticZip, FileMode.Open, FileAccess.Read);
                await zipFileStream.CopyToAsync(zipStream);
            
                // The GUID file name is unique per zip, which keeps batch entry Ids distinct
                // within a request.
                var directoryName = Path.GetFileNameWithoutExtension(zipFile.PathDiagnosticZip) ?? "";
            
                var messageAttributes = new Dictionary<string, MessageAttributeValue>
                {
                    { 
                        "ZipFile", new MessageAttributeValue
                        {
                          DataType = "Binary", 
                          BinaryValue = zipStream
                        } 
                    }
                };

                // DelaySeconds = 1 holds each message back for one second before consumers can
                // receive it.
                var message = new SendMessageBatchRequestEntry
                {
                    Id = directoryName,
                    DelaySeconds = 1,
                    MessageAttributes = messageAttributes,
                    MessageBody = directoryName
                };

                messages.Add(message);
            }

            var response = new SendMessageBatchResponse();
            var batch = new List<SendMessageBatchRequestEntry>();
            foreach (var message in messages)
            {
                // A batch is flushed when it already holds ten entries or when adding this entry
                // would pass the byte limit. For example, three zips of 102,400 bytes each count
                // 102,449 with body, name and type. Two of them sum to 204,898 and fit, but the
                // third would make 307,347, so the first two are sent and the third starts a new
                // batch. An entry larger than the limit still goes alone, since an empty batch
                // always accepts one.
                if (batch.Count == MaxBatchEntries || batch.Count > 0 && batch.Sum(Size) + Size(message) > MaxBatchBytes)
                {
                    AddEntries(response, await SendMessage(AppSettings.QueueUrl, batch));
                    batch = new List<SendMessageBatchRequestEntry>();
                }

                batch.Add(message);
            }

            // Sends the last, partly filled batch left after the loop.
            AddEntries(response, await SendMessage(AppSettings.QueueUrl, batch));
            return response;
        }
        catch (Exception e)
        {
            UploaderLogger.GetInstance().WriteLog(e.ToLogString(Environment.StackTrace), false);
            // throw keeps the original stack trace, and Main logs the same exception again.
            throw;
        }
    }

    /// <summary>The bytes SQS counts for an entry: its body and each attribute's name, type and value.</summary>
    private static long Size(SendMessageBatchRequestEntry entry)
    {
        return entry.MessageBody.Length + entry.MessageAttributes.Sum(a => a.Key.Length + a.Value.DataType.Length + a.Value.BinaryValue.Length);
    }

    private static void AddEntries(SendMessageBatchResponse response, SendMessageBatchResponse batchResponse)
    {
        response.Successful.AddRange(batchResponse.Successful);
        response.Failed.AddRange(batchResponse.Failed);
    }

    /// <summary>
    /// Builds a new client for each batch, which SendMessage disposes. ServiceURL is set to the
    /// queue URL, and the proxy host comes from ProxyService only when it reports one is set up.
    /// </summary>
    private static AmazonSQSClient GetClient()
    {
        var sqsConfig = new AmazonSQSConfig
        {
            ServiceURL = AppSettings.QueueUrl,
            RegionEndpoint = AppSettings.RegionEndpoint
        };

        if (ProxyService.ProxyIsSetUp())
        {
            var proxyHost = ProxyService.ProxyGetSettingsValues();
            sqsConfig.ProxyHost = proxyHost;
            
            UploaderLogger.GetInstance().WriteLog($"proxy has been configured: {proxyHost}", false);
        }

        return new AmazonSQSClient(
            new BasicAWSCredentials(AppSettings.AccessKey, AppSettings.SecretKey),
            sqsConfig);
    }
    
    private static async Task<SendMessageBatchResponse> SendMessage(string queueUrl, List<SendMessageBatchRequestEntry> messages)
    {
        try
        {
            using var client = GetClient();
            var response = await client.SendMessageBatchAsync(queueUrl, messages);

            // Service unavailable is turned into an exception, which the catch below logs and
            // rethrows. A gateway timeout is only logged and its response returned. On OK, each
            // entry's outcome is logged, and any other status returns the response unlogged.
            switch (response.HttpStatusCode)
            {
                case HttpStatusCode.ServiceUnavailable:
                    UploaderLogger.GetInstance().WriteLog($"Service unavailable: {response}", false);
                    throw new AmazonSQSException("Service unavailable");
                case HttpStatusCode.GatewayTimeout:
                    UploaderLogger.GetInstance().WriteLog($"Service gateway timeout: {response}", false);
                    break;
                case HttpStatusCode.OK:
                    foreach (var item in response.Successful)
                    {
                        UploaderLogger.GetInstance().WriteLog("Message " + item.Id + " successfully queued.", false);
                    }

                    foreach (var item in response.Failed)
                    {
                        UploaderLogger.GetInstance().WriteLog("Message " + item.Id + " failed queued.", false);
                    }
                    
                    break;
            }

            return response;
        }
        catch (Exception e)
        {
            UploaderLogger.GetInstance().WriteLog(e.ToLogString(Environment.StackTrace), false);
            throw;
        }
    }
}
