using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;

namespace CrtImplementationDetails
{
	/// <summary>
	/// Represents the exception that is thrown when the native code module of a mixed-mode assembly fails to load properly.
	/// </summary>
	/// <filterpriority>2</filterpriority>
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		/// <summary>
		/// Represents the message displayed to the user when one or more exceptions are nested.
		/// </summary>
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ModuleLoadException">ModuleLoadException</see>
		/// class with serialized data.
		/// <para>
		/// Refer to the following members for more information.<br /><a href="">Object Serialization</a><br /><a href="">XML and SOAP
		/// Serialization</a><br /><see cref="M:System.Runtime.Serialization.ISerializable.GetObjectData(SerializationInfo,StreamingContext)" /><br /><see cref="T:System.Runtime.Serialization.ISerializable" />
		/// </para>
		/// </summary><param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo">SerializationInfo</see>
		/// that holds the serialized object data.</param><param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext">StreamingContext</see> that contains contextual information about the source
		/// or destination.</param><exception cref="T:System.ArgumentNullException">
		/// The <paramref name="info">SerializationInfo</paramref> parameter
		/// is a null reference (Nothing in Visual Basic).
		/// </exception><exception cref="T:System.Runtime.Serialization.SerializationException">
		/// The class name is <see langword="null" /> or
		/// the <see cref="P:System.Exception.HResult">Exception.HResult</see> is zero (0)..
		/// </exception>
		protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ModuleLoadException">ModuleLoadException</see>
		/// class with an error message and
		/// an <see cref="T:System.Exception">Exception</see> object that indicates the cause of this exception.
		/// </summary><param name="message">A <see cref="T:System.String">String</see> that describes the error that caused the C++
		/// module to fail to load.</param><param name="innerException">The <see cref="T:System.Exception">Exception</see> instance that caused the current exception.</param><filterpriority>2</filterpriority>
		public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ModuleLoadException">ModuleLoadException</see>
		/// class with an error message.
		/// </summary><param name="message">A <see cref="T:System.String">String</see> that describes the error that caused the C++
		/// module to fail to load.</param><filterpriority>2</filterpriority>
		public ModuleLoadException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Supports .NET Framework infrastructure and is not intended to be used directly from your code.
	/// </summary>
	/// <filterpriority>1</filterpriority>
	internal class ModuleUninitializer : Stack
	{
		/// <summary>
		/// Single lock shared by AddHandler and SingletonDomainUnload, so no handler can be pushed
		/// while the stack is being run during unload.
		/// </summary>
		private static object @lock;

		internal static ModuleUninitializer _ModuleUninitializer;

		[SecurityCritical]
		static ModuleUninitializer()
		{
			// The lock is created before the singleton. The singleton's constructor subscribes to
			// unload events whose handler takes this lock.
			ModuleUninitializer.@lock = new object();
			// The one instance lives for the life of the domain. Creating it registers the unload
			// and process-exit hooks once.
			ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			// Marks the try/finally as a constrained region. Together with the ref lockTaken
			// overload, this means the lock is released only if it was truly taken, even after an
			// asynchronous exception.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{

				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
				// The handler is prepared ahead of time, so running it at unload does not need JIT
				// compilation, which may fail that late.
				RuntimeHelpers.PrepareDelegate(handler);
				// Stack order means handlers run last-registered-first, which unwinds
				// initialization in reverse.
				base.Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(ModuleUninitializer.@lock);
				}
			}
		}

		/// <summary>
		/// Supports .NET Framework infrastructure and is not intended to be used directly from your code.
		/// </summary>
		/// <filterpriority>1</filterpriority>
		[SecuritySafeCritical]
		private ModuleUninitializer() : base()
		{
			// One delegate is used for both events, so the handlers may run twice when both
			// DomainUnload and ProcessExit fire. Nothing is popped, so the stack is not emptied
			// between the two calls.
			EventHandler eventHandler = new EventHandler(this.SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += eventHandler;
			AppDomain.CurrentDomain.ProcessExit += eventHandler;
		}

		/// <summary>
		/// Compiled ahead of time so it can run during process exit without JIT.
		/// </summary>
		[PrePrepareMethod]
		[SecurityCritical]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
				IEnumerator enumerator = base.GetEnumerator();
				try
				{
					// Stack enumeration runs from top to bottom, so the most recently added
					// handler is called first. An exception from one handler stops the ones after
					// it.
					while (enumerator.MoveNext())
					{
						((EventHandler)enumerator.Current)(source, arguments);
					}
				}
				finally
				{
					// The non-generic IEnumerator may or may not be disposable, so Dispose is
					// called only when the cast succeeds.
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
					Monitor.Exit(ModuleUninitializer.@lock);
				}
			}
		}
	}
}
