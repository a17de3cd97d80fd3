/*
 * Identifies a controller by name, URI and ControllerType, all freely settable.
 */
namespace DRAVEVIO.Robotics.RIM
{
    public class ControllerId
    {
        public string Name { get; set; }
        public string Uri { get; set; }
        public ControllerType CtrlType { get; set; }
        public ControllerId()
        {
        }
    };
}
