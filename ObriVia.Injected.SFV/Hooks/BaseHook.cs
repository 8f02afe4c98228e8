/*
 * Base class for the hooks: each subclass's constructor installs a hook on one game function, and
 * Init builds that subclass through its constructor that takes one object.
 */
using System;
using EasyHook;
using ObriVia.Injected.SFV.Shared;

namespace ObriVia.Injected.SFV.Hooks;
public abstract class BaseHook<T> where T : BaseHook<T>
{
	protected static T? Instance { get; set; }
	private static LocalHook Hook { get; set; } = null!;

	protected BaseHook(object context, long targetAddress, Delegate del, string hookName = "Hook")
	{
		Hook = LocalHook.Create(new IntPtr(targetAddress), del, context);
		// An exclusive ACL of {0} makes the hook intercept every thread except the one installing
		// it.
		Hook.ThreadACL.SetExclusiveACL(new [] {0});
		Communication.WriteLine($"{hookName} initialised");
	}

	public static T Init(object context)
	{
		return (T) Activator.CreateInstance(typeof(T), context);
	}
}
