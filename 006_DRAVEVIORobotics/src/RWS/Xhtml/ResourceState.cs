using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RWS.Xhtml
{
    /// <summary>
    /// A state with its action and self links, other links, navigation links (next, previous,
    /// first, last) and resources keyed by instance name in document order.
    /// </summary>
    public class ResourceState : State
    {
        public Link Action { get; set; }
        public Link Self { get; set; }

        public List<Link> links = new List<Link>();
        public List<Link> navigationLinks = new List<Link>();

        /// <summary>
        /// A later resource with the same instance name replaces the earlier one.
        /// </summary>
        public Dictionary<string, Resource> resources = new Dictionary<string, Resource>();

        public void AddLink(Link link)
        {
            links.Add(link);
        }

        public void AddNavigationLink(Link link)
        {
            navigationLinks.Add(link);
        }

        public void AddResource(Resource resource)
        {
            resources[resource.InstanceName] = resource;
        }

        public IEnumerable<Resource> GetResources()
        {
            return resources.Values;
        }
    }
}
