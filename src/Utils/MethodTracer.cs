using System;
using System.Diagnostics;

namespace Quariza.Utils.Diagnostics
{
	/// <summary>
	/// Traces the entry to and the exit from a method, with its messages and errors in between,
	/// through System.Diagnostics.Trace, so that the listeners of the caller's configuration get them.
	/// </summary>
	public class MethodTracer : IDisposable
	{
		private readonly string m_MethodName;

		public MethodTracer(Type type, StackFrame frame)
		{
			m_MethodName = type.Name + "." + frame.GetMethod().Name;
			Trace.WriteLine("Entering " + m_MethodName);
		}

		public void TraceVerbose(string message)
		{
			Trace.WriteLine(m_MethodName + ": " + message);
		}

		public void TraceError(Exception exception)
		{
			Trace.WriteLine(m_MethodName + " failed: " + exception);
		}

		public void Dispose()
		{
			Trace.WriteLine("Leaving " + m_MethodName);
		}
	}
}
