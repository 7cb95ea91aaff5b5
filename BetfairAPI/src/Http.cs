/*
 * Sends one HTTP request through HttpWebRequest and returns the response body read as UTF-8, along
 * with the status code and, in the full overload, the response headers. Error statuses that carry
 * a response come back as ordinary results, so callers test the status rather than catch. The
 * short overload fixes the timeout at 15 seconds and drops the headers.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace BetfairAPI
{
    /// <summary>
    /// One HTTP exchange: the body of the answer is returned whatever its status code.
    /// </summary>
    static class Http
    {
        public static string Send(string method, string url, string body, string contentType, IDictionary<string, string> headers, int timeout, out HttpStatusCode status, out WebHeaderCollection responseHeaders)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = timeout;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (headers != null)
                foreach (var header in headers)
                {
                    // HttpWebRequest does not accept Accept through its Headers collection, so it
                    // goes to its own property; other headers with a null value are skipped.
                    if (header.Key == "Accept")
                        request.Accept = header.Value;
                    else if (header.Value != null)
                        request.Headers[header.Key] = header.Value;
                }
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                request.ContentType = contentType;
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                status = response.StatusCode;
                responseHeaders = response.Headers;
                return reader.ReadToEnd();
            }
        }

        public static string Send(string method, string url, string body, string contentType, IDictionary<string, string> headers, out HttpStatusCode status)
        {
            WebHeaderCollection responseHeaders;
            // 15000 ms applies to the wait for the response.
            return Send(method, url, body, contentType, headers, 15000, out status, out responseHeaders);
        }
    }
}
