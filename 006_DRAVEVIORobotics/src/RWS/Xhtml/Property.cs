namespace DRAVEVIO.Robotics.RWS.Xhtml
{
    /// <summary>
    /// A named value of a resource, from a span: the class is the name, the text the value.
    /// </summary>
    public class Property
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
