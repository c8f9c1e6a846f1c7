/*
 * Turns request objects into UTF-8 JSON content and reads JSON response bodies back into objects.
 * Both directions share one serializer settings object.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Quabevia.Licensing.Client.Services
{
    public static class HttpExtensions
    {
        private const string k_ApplicationJsonContentType = "application/json";
        private const string k_ApplicationProblemJsonContentType = "application/problem+json";
        
        /// <summary>
        /// With Ignore, null properties are left out of serialized requests, and null JSON values
        /// are skipped instead of assigned on read.
        /// </summary>
        private static readonly JsonSerializerSettings k_JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
        };

        /// <summary>
        /// problem+json is accepted alongside plain JSON, so error bodies in that format are
        /// deserialized too.
        /// </summary>
        private static readonly HashSet<string> k_SupportedTypes = new HashSet<string>
        {
            k_ApplicationJsonContentType,
            k_ApplicationProblemJsonContentType,
        };

        public static HttpContent CreateJsonRequestContent<TRequest>(TRequest request)
        {
            var json = JsonConvert.SerializeObject(request, k_JsonSettings);
            // Passing a media type with an encoding makes the Content-Type header
            // "application/json; charset=utf-8".
            return new StringContent(json, Encoding.UTF8, k_ApplicationJsonContentType);
        }

        public static async Task<TResponse> ReadAsAsync<TResponse>(this HttpContent content) where TResponse : class
        {
            // Null content, no Content-Type header or any media type other than JSON or
            // problem+JSON gives null rather than an exception.
            if (content == null || !k_SupportedTypes.Contains(content.Headers.ContentType?.MediaType))
            {
                return null;
            }
            var json = await content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<TResponse>(json, k_JsonSettings);
        }

    }
}
