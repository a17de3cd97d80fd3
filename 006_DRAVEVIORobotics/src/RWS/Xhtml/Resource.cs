using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RWS.Xhtml
{
    /// <summary>
    /// A list item of a state: class (TypeName), title (InstanceName), its spans as properties keyed
    /// by class, its links and its child items.
    /// </summary>
    public class Resource
    {
        public string TypeName { get; set; }
        public string InstanceName { get; set; }
        public Link Action { get; set; }
        public Link Self { get; set; }

        public List<Link> links = new List<Link>();
        public List<Resource> resources = new List<Resource>();

        /// <summary>
        /// A later span with the same class replaces the earlier one.
        /// </summary>
        public Dictionary<string, Property> properties = new Dictionary<string, Property>();

        public void AddLink(Link link)
        {
            links.Add(link);
        }

        public void AddResource(Resource resource)
        {
            resources.Add(resource);
        }

        public void AddProperty(string name, string value)
        {
            properties[name] = new Property { Name = name, Value = value };
        }
    }
}
