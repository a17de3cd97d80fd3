namespace DRAVEVIO.Robotics.RWS.Xhtml
{
    /// <summary>
    /// The status of an AppState, from the spans "msg" and "code" of div.status.
    /// </summary>
    public class AppStateStatus
    {
        public string Message { get; set; }
        public int Code { get; set; }
    }
}
