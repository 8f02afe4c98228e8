/*
 * Scales the game's speed while active: it subscribes to the speed hook and multiplies the value
 * the hook passes by the configured factor.
 */
namespace ObriVia.Injected.SpeedControl
{
  using static Shared.Communication;
  using Hooks;

  public class SpeedControl
  {
    bool _active;
    public bool Active {
      get => _active;
      // Subscribes only on a false-to-true change and unsubscribes only on true-to-false, so
      // setting the same value twice never adds a second handler.
      set {
        if (!_active && value)
        {
          Interface.WriteConsole("Activating SpeedControl");
          Hooks.SpeedControl.SpeedControlCalled += SpeedControl_SpeedControlCalled;
        }
        if (_active && !value)
        {
          Interface.WriteConsole("Deactivating SpeedControl");
          Hooks.SpeedControl.SpeedControlCalled -= SpeedControl_SpeedControlCalled;
        }

        _active = value;
      }
    }

    private void SpeedControl_SpeedControlCalled(SpeedControlEventArgs e)
    {
      e.OverrideSpeed = true;
      // The product is truncated toward zero, so 100 at factor 0.5 gives 50 and 3 gives 1; the
      // factor is read on every call, so a change applies at once.
      e.SpeedValue = (int)(e.SpeedValue * Interface.SpeedControlSettings.Speed);
    }
  }
}
