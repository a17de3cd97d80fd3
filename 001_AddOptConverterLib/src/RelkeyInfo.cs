/*
 * Header values taken from the relkey's title, owner and type lines.
 */
namespace AddOptConverterLib
{
    public class RelkeyInfo
    {
        public string Title { get; set; }
        public string Owner { get; set; }
        public string Type { get; set; }
    }
}
