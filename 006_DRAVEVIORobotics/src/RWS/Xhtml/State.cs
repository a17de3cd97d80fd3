namespace DRAVEVIO.Robotics.RWS.Xhtml
{
    /// <summary>
    /// The state part of an AppState: a ResourceState (links and resources) or a FormResourceState
    /// (forms).
    /// </summary>
    public abstract class State
    {
    }
}
