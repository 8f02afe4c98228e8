/*
 * Two shared lock objects, one for logic and one for rendering.
 */
namespace ObriVia.Injected.Shared
{
  public static class Locks
  {
    public static object LogicLocker = new object();
    public static object RenderLocker = new object();
  }
}
