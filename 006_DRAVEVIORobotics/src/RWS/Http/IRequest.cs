/*
 * Request holding a URI, an entity object, headers and parameters; headers are read back as a
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RWS.Http
{
    public interface IRequest
    {
        Uri GetUri();
        void SetEntity(Object entity);
        Object GetEntity();
        void AddHeader(string name, string value);
        void AddParameter(string name, string value);
        Dictionary<string, string> GetHeaders();
    }
}
