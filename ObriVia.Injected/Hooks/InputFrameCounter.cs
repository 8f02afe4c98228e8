namespace ObriVia.Injected.Hooks
{
    /// <summary>
    /// A hook class for hooking the input engine to count frames for inputs.
    /// </summary>
    public class InputFrameCounter
    {
    }
}
