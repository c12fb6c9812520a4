namespace CrtImplementationDetails
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.Serialization;
	using System.Security;
	using System.Security.Permissions;

	/// <summary>
	/// Represents an exception that may be used by the <see cref="T:ModuleLoadExceptionHandler" /> to hold information
	/// about an error that occurred during <see cref="M:ModuleLoadExceptionHandler.ModuleLoadExceptionHandlerFilter" />.
	/// </summary>
	/// <filterpriority>2</filterpriority>
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// Layout used by ToString: {0} is the runtime type, {1} the message, {2} the inner
		/// exception text and {3} the nested exception text. ToString repeats the same literal
		/// inline, so an edit here must be mirrored there.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		/// <summary>
		/// Holds the failure raised while the primary load error was being handled. It is kept
		/// apart from InnerException so that both chains can be reported.
		/// </summary>
		private System.Exception nestedException;

		/// <summary>
		/// Gets or sets the <see cref="T:System.Exception" /> instance that describes the exception that occurred
		/// during filtering of the error that caused the C++ module to fail to load.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Exception" /> that describes the exception that occurred
		/// during filtering of the error that caused the C++ module to fail to load.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public System.Exception NestedException
		{
			get
			{

				return this.nestedException;
			}
			set
			{

				this.nestedException = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ModuleLoadExceptionHandlerException" /> class with serialized data.
		/// <para>
		/// Refer to the following members for more information.<br /><a href="">Object Serialization</a><br /><a href="">XML and SOAP
		/// Serialization</a><br /><see cref="M:System.Runtime.Serialization.ISerializable.GetObjectData(SerializationInfo,StreamingContext)" /><br /><see cref="T:System.Runtime.Serialization.ISerializable" />
		/// </para>
		/// </summary><param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data.</param><param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param><exception cref="T:System.ArgumentNullException">
		/// <paramref name="info" /> is <see langword="null" />.
		/// </exception><exception cref="T:System.Runtime.Serialization.SerializationException">
		/// The class name is <see langword="null" /> or <see cref="P:System.Exception.HResult" /> is zero (0).
		/// </exception>
		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

			// Reads the value stored under "NestedException" by GetObjectData. The key and the
			// declared type must stay the same in both places, or deserialization throws.
			this.NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:ModuleLoadExceptionHandlerException" /> class with an error
		/// message, the <see cref="T:System.Exception" /> object that indicates the cause of this exception, and the
		/// <see cref="T:System.Exception" /> that describes the error that occurred while trying to handle the error
		/// that caused the C++ module fail to load.
		/// </summary>
		/// <param name="message">A <see cref="T:System.String" /> that describes the error that occurred while trying to handle
		/// the error that caused the C++ module to fail to load.</param><param name="innerException">The <see cref="T:System.Exception" /> instance that caused the current exception.</param><param name="nestedException">The <see cref="T:System.Exception" /> that describes the error that occurred while trying to
		/// handle the error that caused the C++ module to fail to load.</param><filterpriority>2</filterpriority>
		public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : base(message, innerException)
		{
			// Goes through the property setter so that this constructor and the serialization
			// constructor assign the field the same way.
			this.NestedException = nestedException;
		}

		/// <summary>
		/// Provides an override for <see cref="M:System.Exception.ToString">ToString</see>.
		/// </summary>
		/// <returns>A <see cref="T:System.String">String</see> that represents the current <see cref="T:System.Exception">Exception</see>.</returns><filterpriority>2</filterpriority>
		public override string ToString()
		{
			string text;
			string text2;


			// A missing inner exception yields an empty section, not the text "null", so the
			// primary block is always present in the output.
			if (this.InnerException != null)
			{
				text = this.InnerException.ToString();

			}
			else
			{
				text = string.Empty;
			}
			// Same rule for the nested exception: when it is null the nested block is printed
			// empty, never left out.
			if (this.NestedException != null)
			{
				text2 = this.NestedException.ToString();
			}
			else
			{
				text2 = string.Empty;
			}
			// Four slots match placeholders {0} to {3} in the format string. Changing the order
			// here changes which text lands in which section.
			object[] objArray = new object[4];
			objArray[0] = this.GetType();
			string text3 = this.Message;
			// Message can be overridden to return null, so it is replaced by an empty string to
			// keep every slot filled with a string.
			if (text3 == null)
			{

				text3 = string.Empty;
			}

			objArray[1] = text3;
			string text4 = text;
			// text is never null at this point, since both branches above assign it; the check
			// only duplicates that guarantee.
			if (text4 == null)
			{

				text4 = string.Empty;
			}


			objArray[2] = text4;
			string text5 = text2;
			if (text5 == null)
			{

				text5 = string.Empty;
			}

			objArray[3] = text5;
			// This literal is the same as formatString. Keep the two in step if either one
			// changes.
			return string.Format("\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n", objArray);
		}

		/// <summary>
		/// Sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the exception object information.
		/// <para>
		/// Refer to the following members for more information.<br /><a href="">Object Serialization</a><br /><a href="">XML and SOAP
		/// Serialization</a><br /><see cref="M:System.Runtime.Serialization.ISerializable.GetObjectData(SerializationInfo,StreamingContext)" /><br /><see cref="T:System.Runtime.Serialization.ISerializable" />
		/// </para>
		/// </summary><param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo">SerializationInfo</see>
		/// with the exception information.</param><param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext">StreamingContext</see> that contains contextual information about the source
		/// or destination.</param><exception cref="T:System.ArgumentNullException">
		/// The <paramref name="info">SerializationInfo</paramref> parameter
		/// is a null reference (Nothing in Visual Basic).
		/// </exception><exception cref="T:System.Security.SecurityException">
		/// The caller does not have serialization formatter.
		/// <br /><br /><b>Security Note</b>: The immediate caller does not have
		/// Read/Write permission for the <paramref name="info">info</paramref> parameter.
		/// </exception><filterpriority>2</filterpriority>
		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base fields must be written first. The serialization constructor reads them back
			// through base(info, context) before it reads NestedException.
			base.GetObjectData(info, context);
			// Stored with the declared type Exception so the read side can ask for
			// typeof(System.Exception) and cast without a type mismatch.
			info.AddValue("NestedException", this.NestedException, typeof(System.Exception));
		}
	}

}
