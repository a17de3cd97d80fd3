namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Where a robot controller is reached: its IP address.
    /// </summary>
    public class ControllerEndpoint
    {
        public string IPAddress { get; set; }
    }
}
