namespace DRAVEVIO.Robotics.RWS.Xhtml
{
    /// <summary>
    /// A link: the href joined to the base URL, and its relation (rel, else class).
    /// </summary>
    public class Link
    {
        public string Href { get; set; }
        public string Relation { get; set; }
    }
}
