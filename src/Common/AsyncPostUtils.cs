/*
 * Posts a byte array to a URI with HttpClient, then logs whether the server answered 200 OK. Post
 * awaits the response and hands it to ProcessHttpResponse, which only logs, then returns it to the
 * caller. Any exception while building or sending the request is logged and swallowed, so the
 * caller receives null instead of an error.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Diagnostics;

namespace SoltaRel.Common
{
    class AsyncPostUtils
    {
        /// <summary>
        /// Holds the body of the most recent Post on this instance; each call overwrites it.
        /// </summary>
        byte[] _requestData;
        public delegate void ResponseCallback(HttpWebResponse response);
        public async Task<HttpResponseMessage> Post(Uri uri, byte[] requestData)
        {
            HttpResponseMessage response = null;
            Debugger.Log("Initiating http post.");
            try
            {
                // A null uri or requestData throws here. Because this is inside the try, the
                // exception is only logged and Post returns null.
                Debugger.Log("Start Post. URI:" + uri.AbsoluteUri + ". RequestDataSize:" + requestData.Length);
                this._requestData = requestData;
                using var httpClient = new HttpClient();
                var postData = new ByteArrayContent(this._requestData);
                // PostAsync completes normally for any status code, so error statuses reach
                // ProcessHttpResponse rather than the catch block.
                response = await httpClient.PostAsync(uri, postData);
                this.ProcessHttpResponse(response);
            }
            catch (Exception e)
            {
                Debugger.Log("Http post Failed. Exception:" + e.Message + " " + e.StackTrace);
            }
            return response;
        }
        private void ProcessHttpResponse(HttpResponseMessage response)
        {
            Debugger.Log("Received response callback. Process response.");
            try
            {
                // Only exactly 200 counts as success. Other 2xx codes such as 201 or 204 are
                // logged as failures.
                if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    Debugger.Log("Post successful.");
                }
                else
                {
                    // With a null response, both the status and response parts of the message are
                    // empty strings.
                    Debugger.Log("Post failed. Status:" +
                        ((response != null) ? response.StatusCode.ToString() : "" )+
                        ". Response:" +
                        ((response != null) ? response.ToString() : ""));
                }
            }
            catch (WebException e)
            {
                Debugger.Log("Post Failed. Exception:" + e.StackTrace);
            }
            catch (Exception e)
            {
                Debugger.Log("Post Failed. Exception:" + e.StackTrace);
            }
        }
    }
}
