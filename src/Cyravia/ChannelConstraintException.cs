/*
 * Exception reporting a channel rule that was broken: an error code, the index of the channel
 * concerned and, when the thrower supplies one, a limit value.
 */
using System;

namespace Cyravia
{
	public class ChannelConstraintException : System.Exception
	{
		ErrorCode errorCode;

		uint channelIndex;
		double limit;

		public ChannelConstraintException(ErrorCode t, uint c, double limitValue)
		{
			errorCode = t;
			channelIndex = c;
			limit = limitValue;
		}
		/// <summary>
		/// Without a limit argument, Limit() later returns 0.
		/// </summary>
		public ChannelConstraintException(ErrorCode t, uint c)
		{
			errorCode = t;
			channelIndex = c;
			limit = 0;
		}

		public ErrorCode Error()
		{
			return errorCode;
		}

		public uint ChannelIndex()
		{
			return channelIndex;
		}

		public double Limit()
		{
			return limit;
		}

		public enum ErrorCode
		{
			ACTIVE_TIME_EXC,
			ACTIVE_TIME_EXC_CONT,
			DC,
			HS_ACTIVE_TIME_EXC,
			HS_DC,
			HS_FREQ,
			HW_BUG_50NS,
			HW_BUG_LASER_1_DOES_NOT_SUPPORT_20NS,
			MIDDLE_STATE_TIME_ZERO,
			FIRST_1_STATE_TIME_ZERO
		}
	}
}
