/*
 * Exception carrying one of two buffer error codes, which callers read back through Error().
 */
using System;

namespace Cyravia
{
	public class BufferConstraintException : System.Exception
	{
		ErrorCode errorCode;

		public BufferConstraintException(ErrorCode c)
		{
			errorCode = c;
		}

		public ErrorCode Error()
		{
			return errorCode;
		}

		public enum ErrorCode
		{
			BUFFER_EMPTY,
			BUFFER_SIZE_EXC
		}
	}
}
