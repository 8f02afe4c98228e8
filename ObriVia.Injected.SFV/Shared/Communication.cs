/*
 * Sends log lines from the hooks to the host console through the shared Interface. Each line gets
 * a level tag (INF, DBG or EXC), the caller's file name, member and line number. Interface must be
 * assigned before any call, or each method throws a NullReferenceException.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using ObriVia.Common;
using ObriVia.Common.Utilities;

namespace ObriVia.Injected.SFV.Shared;

public static class Communication
{
	public static SF5Interface Interface;

	public static void WriteLine(object message,
		[CallerFilePath] string file = "",
		[CallerMemberName] string member = "",
		[CallerLineNumber] int line = 0)
	{
		Interface.WriteConsole("INF {0}_{1}({2}): {3}", Path.GetFileName(file), member, line, message);
	}

	public static void DebugLine(object message = null,
		[CallerFilePath] string file = "",
		[CallerMemberName] string member = "",
		[CallerLineNumber] int line = 0)
	{
		Interface.WriteConsole("DBG {0}_{1}({2}): {3}", Path.GetFileName(file), member, line, message);
	}

	public static void WriteLine(Exception exception,
		[CallerFilePath] string file = "",
		[CallerMemberName] string member = "",
		[CallerLineNumber] int line = 0)
	{
		Interface.WriteConsole("EXC {0}_{1}({2}): {3}", Path.GetFileName(file), member, line, exception.ToString());
	}
}
