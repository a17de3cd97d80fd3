using System;
using System.Collections.Generic;
using System.IO;

namespace DRAVEVIO.Robotics.RWS.Http
{
    /// <summary>
    /// A request to the robot web service: a URI (relative ones are resolved by the client against
    /// its base address), a body entity (string or Stream), headers and parameters. Parameters are
    /// sent as form data when the request has no entity.
    /// </summary>
    public class RWSRequest : IRequest
    {
        private readonly Uri uri;
        private Object entity;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        internal readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        public RWSRequest(Uri uri)
        {
            this.uri = uri;
        }

        public RWSRequest(Uri uri, Stream entity) : this(uri)
        {
            this.entity = entity;
        }

        public RWSRequest(Uri uri, string entity) : this(uri)
        {
            this.entity = entity;
        }

        public Uri GetUri()
        {
            return uri;
        }

        public void SetEntity(Object entity)
        {
            this.entity = entity;
        }

        public Object GetEntity()
        {
            return entity;
        }

        public void AddHeader(string name, string value)
        {
            headers[name] = value;
        }

        public void AddParameter(string name, string value)
        {
            parameters[name] = value;
        }

        public Dictionary<string, string> GetHeaders()
        {
            return headers;
        }
    }
}
