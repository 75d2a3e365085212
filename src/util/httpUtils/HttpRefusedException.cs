/*
 * Exception that carries an HTTP status code, an HttpDescribeStatus value and a description
 * string, so a catcher can see why a request was refused beyond the message text.
 */
using System;
using System.Net;

namespace mock.util.httpUtils
{
    public class HttpRefusedException : ApplicationException
    {
        /// <summary>
        /// Holds the enum default (value 0) when a constructor without a code is used, because only
        /// the code-taking constructors assign it.
        /// </summary>
        private HttpStatusCode statuCode;
        public HttpStatusCode StatuCode
        {
            get
            {
                return statuCode;
            }
            set
            {
                statuCode = value;
            }
        }
        private HttpDescribeStatus describeCode;
        public HttpDescribeStatus DescribeCode
        {
            get {
                return describeCode;
            }
            set {
                describeCode = value;
            }
        }
        /// <summary>
        /// Stays null under the message-only constructors, though Message still holds the text.
        /// </summary>
        private string description;
        public string Description
        {
            get {
                return description;
            }
            set {
                description = value;
            }
        }
        public HttpRefusedException()
        {
        }
        public HttpRefusedException(string message) : base(message)
        {
            //nothing
        }

        /// <summary>
        /// The message goes to both the base Message and Description, so the two match.
        /// </summary>
        public HttpRefusedException(HttpStatusCode code, HttpDescribeStatus describeCode ,string message):base(message)
        {
            this.StatuCode = code;
            this.DescribeCode = describeCode;
            this.Description = message;
        }
        public HttpRefusedException(string message, Exception innException) : base(message, innException)
        {
            //nothing
        }
        /// <summary>
        /// Also passes innerException to the base, keeping the underlying failure reachable.
        /// </summary>
        public HttpRefusedException(HttpStatusCode code, HttpDescribeStatus describeCode, string message, Exception innerException) : base(message, innerException)
        {
            this.StatuCode = code;
            this.DescribeCode = describeCode;
            this.Description = message;
        }
    }
}
