using System;
using System.Net;

namespace SolteTra.LogicUnit
{
    /// <summary>
    /// A WebClient whose requests time out after the given milliseconds.
    /// </summary>
    public class WebClientto : WebClient
    {
        private int timeout;

        public WebClientto(int timeout)
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = timeout;
            return request;
        }
    }
}
