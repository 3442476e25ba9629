/*
 * Sends JSON HTTP requests to the API server whose base address is stored in LocalKV, and returns
 * the response body as text. Each request carries device-description headers, a Signature header
 * hashed over those headers plus the body, and the stored token if one exists. A 200 response
 * returns its body. A 400 response is parsed into the server's code/desc error, and any other
 * status, or any non-API exception, becomes an ApiException. The server address, machine ID and
 * token are all read from LocalKV.Current at call time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using torvolin.common.toolkit;
using Newtonsoft.Json;

namespace torvolin.common.api
{
    public static class BaseApi
    {
        /// <summary>
        /// JSON shape of the error body the server returns with HTTP 400, read from the "code" and
        /// "desc" fields.
        /// </summary>
        public class ErrorCode
        {
            [JsonProperty("code")]
            public int Code { get; set; }

            [JsonProperty("desc")]
            public string Desc { get; set; }
        }

        public class ApiException : Exception
        {
            /// <summary>
            /// Code stays 0 here, so errors raised from a plain description (non-400 statuses,
            /// transport failures) cannot be told apart by code.
            /// </summary>
            public ApiException(string desc)
            {
                ErrorCode = new ErrorCode();
                ErrorCode.Desc = desc;
            }

            public ApiException(ErrorCode error)
            {
                ErrorCode = error;
            }

            public ErrorCode ErrorCode { get; set; }
        }

        /// <summary>
        /// Serialized once per request; the resulting JSON is both signed and re-parsed into
        /// name/value pairs, so each JsonProperty name (for example "Machine-Id") becomes a request
        /// header.
        /// </summary>
        public class MachineInfo
        {
            [JsonProperty("Uuid")]
            public string Uuid { get; set; }

            [JsonProperty("Timestamp")]
            public string Timestamp { get; set; }

            [JsonProperty("Machine-Id")]
            public string MachineId { get; set; }

            [JsonProperty("Version")]
            public string Version { get; set; }

            [JsonProperty("Device-Type")]
            public string DeviceType { get; set; }

            [JsonProperty("Os-Version")]
            public string OsVersion { get; set; }

            [JsonProperty("Device-Model")]
            public string DeviceModel { get; set; }

            [JsonProperty("Region")]
            public string Region { get; set; }

            [JsonProperty("Language")]
            public string Language { get; set; }

            [JsonProperty("Package")]
            public string Package { get; set; }
        }

        public static string Request(string method, string uri, string body)
        {
            // The uri is appended to the base address with no separator, so callers pass it with a
            // leading slash, as in "/userSignIn".
            var request = (HttpWebRequest)WebRequest.Create(LocalKV.Current.ApiServer.Value + uri);
            request.Method = method;
            request.ContentType = "application/json";

            // Uuid and Timestamp change on every call, so identical bodies still produce different
            // signatures; DeviceModel and Region are URI-escaped because they are later used as
            // header values.
            var headersString = JsonConvert.SerializeObject(new MachineInfo
            {
                Uuid = Guid.NewGuid().ToString(),
                Timestamp = TimeX.Unix(DateTime.Now).ToString(),
                MachineId = LocalKV.Current.MachineID.Value,
                Version = System.Windows.Forms.Application.ProductVersion,
                DeviceType = "windows",
                OsVersion = Environment.OSVersion.ToString(),
                DeviceModel = Uri.EscapeUriString(Environment.MachineName),
                Region = Uri.EscapeUriString(TimeZone.CurrentTimeZone.StandardName),
                Language = CultureInfo.InstalledUICulture.Name,
                Package = "com.elnoro.lannemex.torvolin"
            });
            // The signed text is the exact header JSON, then a fixed string, then the body;
            // renaming or reordering MachineInfo properties changes this text and therefore the
            // Signature.
            var plain = headersString + "SIGNING_KEY_PLACEHOLDER" + body;
            request.Headers["Signature"] = CryptoX.GetMD5Hash(plain);
            var headerDict = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(headersString);
            foreach (var pair in headerDict)
            {
                request.Headers[pair.Key] = pair.Value;
            }
            // Authorization is sent only when a token is stored, and its value is the raw token
            // with no scheme prefix.
            var token = LocalKV.Current.Token.Value;
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers["Authorization"] = token;
            }

            // A body is written only when non-empty; ContentLength is set from the UTF-8 byte
            // count before the request stream is opened, as HttpWebRequest requires.
            if (!string.IsNullOrEmpty(body))
            {
                byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bodyBytes.Length;
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bodyBytes, 0, bodyBytes.Length);
                }
            }

            try
            {
                HttpWebResponse response;
                // HttpWebRequest throws WebException for non-success statuses; when that exception
                // carries a response, it is used so the 400 error body can still be read. Failures
                // with no response, such as DNS errors or timeouts, reach the outer catch.
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                }
                if (response == null)
                {
                    throw new ApiException("Empty Response");
                }

                var responseString = "";
                using (var responseReader = new StreamReader(response.GetResponseStream()))
                {
                    responseString = responseReader.ReadToEnd();
                }

                // Only 200 counts as success; other statuses such as 201 or 204 reach the final
                // throw, with the raw body as the description.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return responseString;
                }

                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // If the 400 body is not valid JSON, deserialization throws, and the outer
                    // catch converts that into an ApiException carrying the exception text.
                    throw new ApiException(JsonConvert.DeserializeObject<ErrorCode>(responseString));
                }

                throw new ApiException(responseString);
            }
            catch (Exception e) when (!(e is ApiException))
            {
                // The filter lets ApiExceptions thrown above pass through unchanged; every other
                // exception is written to the console and rewrapped with its full text as Desc.
                Console.WriteLine(e.ToString());
                throw new ApiException(e.ToString());
            }
        }
    }
}
