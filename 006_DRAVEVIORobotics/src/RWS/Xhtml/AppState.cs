using System;

namespace DRAVEVIO.Robotics.RWS.Xhtml
{
    /// <summary>
    /// An XHTML response parsed by XHTMLAppStateParser: base URL, title, status (div.status) and
    /// state (div.state). Status and State are null when their div is missing.
    /// </summary>
    public class AppState
    {
        public Uri BaseUrl { get; set; }
        public string Title { get; set; }
        public AppStateStatus Status { get; set; }
        public State State { get; set; }
    }
}
