/*
 * Runs module teardown code and supplies the exception types used when a module fails to load.
 * ModuleUninitializer is a single shared stack of EventHandler callbacks. Its static constructor
 * creates the lock and then the instance. The instance constructor hooks SingletonDomainUnload to
 * both DomainUnload and ProcessExit. AddHandler pushes callbacks under the lock. On unload, every
 * stored callback is invoked under the same lock.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
internal static class Progress
{
	internal enum State { }
}

internal class ModuleLoadException : Exception
{
	public ModuleLoadException(string message) : base(message)
	{
	}

	public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
	{
	}
}

internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
	public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
	{
		// Keeps a second exception alongside the inner one, so both failures stay available to a
		// catcher.
		NestedException = nestedException;
	}

	public Exception NestedException { get; }
}

internal class ThisModule
{
}

/// <summary>
/// No fields are declared; the attribute alone fixes the native size at 4 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct LanguageSupport { }

internal class ModuleUninitializer : System.Collections.Stack
{
	[System.Security.SecuritySafeCritical]
	internal void AddHandler(EventHandler handler)
	{
		// Monitor.Enter sets lockTaken only once the lock is held, so the finally block releases
		// only a lock that was actually acquired.
		bool lockTaken = false;
		System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			System.Threading.Monitor.Enter(@lock, ref lockTaken);
			// Prepares the handler's code now, so it can later run inside the constrained region
			// at unload.
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
			// Stack order means the last handler added runs first: if A is added and then B, B
			// runs before A.
			Push(handler);
		}
		finally
		{
			if (lockTaken)
			{
				System.Threading.Monitor.Exit(@lock);
			}
		}
	}

	[System.Security.SecurityCritical]
	static ModuleUninitializer()
	{
		// The lock is assigned before the instance exists, so any AddHandler call after type
		// initialization finds it.
		@lock = new object();
		_ModuleUninitializer = new ModuleUninitializer();
	}

	private static object @lock;

	internal static ModuleUninitializer _ModuleUninitializer;

	[System.Security.SecuritySafeCritical]
	private ModuleUninitializer()
	{
		// One delegate serves both events.
		EventHandler value = SingletonDomainUnload;
		System.AppDomain.CurrentDomain.DomainUnload += value;
		System.AppDomain.CurrentDomain.ProcessExit += value;
	}

	[System.Runtime.ConstrainedExecution.PrePrepareMethod]
	[System.Security.SecurityCritical]
	private void SingletonDomainUnload(object source, EventArgs arguments)
	{
		bool lockTaken = false;
		System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			System.Threading.Monitor.Enter(@lock, ref lockTaken);
			// The Stack enumerator walks from the top, and nothing is popped. If a handler throws,
			// the remaining handlers are skipped and the exception leaves after the lock is
			// released.
			IEnumerator enumerator = GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					((EventHandler)enumerator.Current).Invoke(source, arguments);
				}
			}
			finally
			{
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
		finally
		{
			if (lockTaken)
			{
				System.Threading.Monitor.Exit(@lock);
			}
		}
	}
}
}
