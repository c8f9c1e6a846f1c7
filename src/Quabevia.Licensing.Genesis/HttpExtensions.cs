/*
 * Helpers that attach request bodies and extend URL paths for the client. JSON bodies are written
 * by a shared serializer that camel-cases property names and leaves out null values. XML bodies
 * wrap the caller's stream as it is. Both setters assign null content when given null, so a
 * request without a payload is sent with no body.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Quabevia.Licensing.Genesis
{
    public static class HttpExtensions
    {
        public static readonly JsonSerializer JsonSerializer;

        private const string k_ContentTypeApplicationJson = "application/json";
        private const string k_ContentTypeTextXml = "text/xml";

        static HttpExtensions()
        {
            JsonSerializer = new JsonSerializer
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy
                    {
                        ProcessDictionaryKeys = false,
                        OverrideSpecifiedNames = false
                    }
                },
                NullValueHandling = NullValueHandling.Ignore
            };
        }

        public static async Task SetJsonContent(this HttpRequestMessage request, object payload)
        {
           request.Content = await CreateJsonContent(payload);
        }

        public static async Task<HttpContent> CreateJsonContent(object payload)
        {
            if (payload is null)
            {
                return null;
            }

            var contentStream = new MemoryStream();
            // leaveOpen keeps the memory stream usable after the writer is disposed, since it
            // becomes the content; UTF-8 without a byte-order mark keeps stray bytes out ahead of
            // the JSON.
            await using (var contentWriter = new StreamWriter(contentStream, new UTF8Encoding(false), bufferSize: 1024, leaveOpen: true))
            {
                using (var jsonWriter = new JsonTextWriter(contentWriter) {Formatting = Formatting.None})
                {
                    JsonSerializer.Serialize(jsonWriter, payload);
                    await jsonWriter.FlushAsync();
                }

                // Rewound after writing so the content is sent from its first byte.
                contentStream.Seek(0, SeekOrigin.Begin);
                var httpContent = new StreamContent(contentStream);
                httpContent.Headers.ContentType = new MediaTypeHeaderValue(k_ContentTypeApplicationJson);
                return httpContent;
            }
        }

        public static void SetXmlContent(this HttpRequestMessage request, Stream contentStream)
        {
            request.Content = CreateXmlHttpContent(contentStream);
        }

        public static HttpContent CreateXmlHttpContent(Stream contentStream)
        {
            if (contentStream is null)
            {
                return null;
            }

            // A stream that can't seek is sent from its current position.
            if (contentStream.CanSeek)
            {
                contentStream.Seek(0, SeekOrigin.Begin);
            }

            return new StreamContent(contentStream)
            {
                Headers = {ContentType = new MediaTypeHeaderValue(k_ContentTypeTextXml)}
            };
        }

        public const char PathSeparator = '/';
        /// <summary>
        /// Joins with exactly one slash and leaves the query untouched: base path /v1/ with path
        /// /seats gives /v1/seats, and a host-only base with /api/users/me gives /api/users/me.
        /// </summary>
        public static UriBuilder SetOrAppendPath(this UriBuilder builder, string path)
        {
            builder.Path = builder.Path.TrimEnd(PathSeparator) + "/" + path.TrimStart(PathSeparator);
            return builder;
        }
    }
}
