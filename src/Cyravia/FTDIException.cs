/*
 * Wraps the nonzero status of a D2XX call, as Pod.CheckStatus throws it, along with the codes 3, 4
 * and 18 that Pod raises itself. Message() names a code for logging.
 */
using System;

using Cyravia;

namespace Cyravia
{
	public class FTDIException : System.Exception
	{
		/// <summary>
		/// Pod's usbConnectionLostEventExceptionFilter marks the link lost for any code other than
		/// 0 to 3.
		/// </summary>
		int errorCode;

		public FTDIException(int errorCode)
		{
			this.errorCode = errorCode;
		}

		public int Error()
		{
			return errorCode;
		}

		/// <summary>
		/// A method, separate from the inherited Message property. It maps codes 0 to 18 to their
		/// status names and any other code to FT_ERROR_UNKNOWN.
		/// </summary>
		public string Message()
		{
			switch (errorCode)
			{
				case 0: return "FT_OK";
				case 1: return "FT_INVALID_HANDLE";
				case 2: return "FT_DEVICE_NOT_FOUND";
				case 3: return "FT_DEVICE_NOT_OPENED";
				case 4: return "FT_IO_ERROR";
				case 5: return "FT_INSUFFICIENT_RESOURCES";
				case 6: return "FT_INVALID_PARAMETER";
				case 7: return "FT_INVALID_BAUD_RATE";
				case 8: return "FT_DEVICE_NOT_OPENED_FOR_ERASE";
				case 9: return "FT_DEVICE_NOT_OPENED_FOR_WRITE";
				case 10: return "FT_FAILED_TO_WRITE_DEVICE";
				case 11: return "FT_EEPROM_READ_FAILED";
				case 12: return "FT_EEPROM_WRITE_FAILED";
				case 13: return "FT_EEPROM_ERASE_FAILED";
				case 14: return "FT_EEPROM_NOT_PRESENT";
				case 15: return "FT_EEPROM_NOT_PROGRAMMED";
				case 16: return "FT_INVALID_ARGS";
				case 17: return "FT_NOT_SUPPORTED";
				case 18: return "FT_OTHER_ERROR";
				default: return "FT_ERROR_UNKNOWN";
			}
		}
	}
}
