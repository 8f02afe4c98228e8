/*
 * Stand-in for EasyHook (injection and function hooking), which no package registry here serves.
 * Nothing patches machine code: LocalHook.Create keeps each hook (target address and callback),
 * and the game stand-in calls a hook's callback in place of its own function, as the patched jump
 * would. IpcConnectClient is a real .NET remoting client of the host's IPC channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;

namespace EasyHook
{
    /// <summary>
    /// Marks the class that is built inside the target process, with a constructor and a Run
    /// method that take the context and the host's channel name.
    /// </summary>
    public interface IEntryPoint
    {
    }

    public static class RemoteHooking
    {
        private const string ClientChannelName = "EasyHook IPC client";

        public interface IContext
        {
            int HostPID { get; }
        }

        /// <summary>
        /// Connects to the object the host serves at ipc://channelName/channelName.
        /// </summary>
        public static T IpcConnectClient<T>(string channelName) where T : MarshalByRefObject
        {
            lock (typeof(RemoteHooking))
            {
                if (ChannelServices.GetChannel(ClientChannelName) == null)
                {
                    ChannelServices.RegisterChannel(new IpcClientChannel(new Hashtable { ["name"] = ClientChannelName }, null), false);
                }
            }
            return (T)Activator.GetObject(typeof(T), $"ipc://{channelName}/{channelName}");
        }

        public static int GetCurrentProcessId()
        {
            return Process.GetCurrentProcess().Id;
        }
    }

    public class LocalHook
    {
        private static readonly List<LocalHook> Hooks = new List<LocalHook>();

        public IntPtr TargetAddress { get; }
        public Delegate Callback { get; }
        public HookAccessControl ThreadACL { get; } = new HookAccessControl();

        private LocalHook(IntPtr targetAddress, Delegate callback)
        {
            TargetAddress = targetAddress;
            Callback = callback;
        }

        public static LocalHook Create(IntPtr targetAddress, Delegate callback, object callback_context)
        {
            var hook = new LocalHook(targetAddress, callback);
            lock (Hooks)
            {
                Hooks.Add(hook);
            }
            return hook;
        }

        /// <summary>
        /// The hooks installed so far, oldest first.
        /// </summary>
        public static LocalHook[] Installed
        {
            get
            {
                lock (Hooks)
                {
                    return Hooks.ToArray();
                }
            }
        }

        public bool IsThreadIntercepted(int threadId)
        {
            return ThreadACL.Intercepts(threadId);
        }
    }

    /// <summary>
    /// Which threads a hook intercepts, by managed thread id; 0 stands for the thread that sets the
    /// list. Until a list is set, no thread is intercepted.
    /// </summary>
    public class HookAccessControl
    {
        private int[] _excluded;

        /// <summary>
        /// Every thread but the listed ones is intercepted.
        /// </summary>
        public void SetExclusiveACL(int[] acl)
        {
            _excluded = acl.Select(id => id == 0 ? Thread.CurrentThread.ManagedThreadId : id).ToArray();
        }

        internal bool Intercepts(int threadId)
        {
            return _excluded != null && !_excluded.Contains(threadId);
        }
    }
}
