/*
 * Exposes one static SF5Interface; the overlay uses it to write to the console and to read
 * settings such as the speed factor.
 */
namespace ObriVia.Injected.Shared
{
  using Common.Utilities;

  class Communication
  {
    // This must be static because there is a separate version of this namespace
    // in the loader also, and that's the version that gets initialized.
    public static SF5Interface Interface;
  }
}
