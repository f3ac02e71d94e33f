/*
 * This WebClient subclass shapes every request it creates. It turns on gzip/deflate decompression,
 * applies an optional timeout, follows redirects and gives the request its own cookie container.
 * It keeps the last request so that StatusCode can later report that request's HTTP status.
 */
using System;
using System.Net;

namespace TunnelBrokerUpdate
{
    public class TWebClient : WebClient
    {
        /// <summary>
        /// Holds the most recent request; each call to GetWebRequest replaces it.
        /// </summary>
        private HttpWebRequest _Request;
        private int timeOut;

        /// <summary>
        /// The value goes to HttpWebRequest.Timeout in milliseconds. Values of 10 or less are
        /// ignored, and the parameterless constructor leaves the value at 0.
        /// </summary>
        public TWebClient(int timeout)
        {
            timeOut = timeout;
        }
        public TWebClient()
        {

        }
        protected override WebRequest GetWebRequest(Uri uri)
        {
            // The cast requires the URI to produce an HttpWebRequest, which means an HTTP or HTTPS
            // address.
            _Request = (HttpWebRequest)base.GetWebRequest(uri);
            _Request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (this.timeOut > 10)
            {
                _Request.Timeout = this.timeOut;
            }
            _Request.AllowAutoRedirect = true;
            _Request.MaximumAutomaticRedirections = 100;
            // A fresh container is created for each request, so cookies carry across the redirects
            // within one request but not between separate calls.
            _Request.CookieContainer = new CookieContainer();
            return _Request;
        }

        /// <summary>
        /// Calls GetWebResponse again on the stored request. A null response maps to NoContent. A
        /// protocol error such as 404 returns the status from the exception's response. Any other
        /// WebException becomes an ApplicationException carrying only the exception's source.
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get
            {
                if (_Request == null)
                {
                    throw new InvalidOperationException("Unable to retrieve the status code, maybe you haven't made a request yet.");
                }

                HttpStatusCode result;

                try
                {
                    HttpWebResponse response = base.GetWebResponse(_Request) as HttpWebResponse;

                    if (response != null)
                    {
                        result = response.StatusCode;
                    }
                    else
                    {
                        result = HttpStatusCode.NoContent;
                    }
                }
                catch (WebException ex)
                {
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        result = ((HttpWebResponse)ex.Response).StatusCode;
                    }
                    else
                    {
                        throw new ApplicationException(ex.Source.ToString());
                    }
                }

                return result;
            }
        }
    }
}
