/*
 * Holds one attached device's index, description and serial number, as ListDevicesMx builds it.
 * Pod keeps a copy to reopen the same unit by serial number and to name its worker thread.
 */
using System;

namespace Cyravia
{
	public class FTDIDevInfo
	{
		uint idx;
		string devDesc;
		string devSerialNum;

		public FTDIDevInfo(FTDIDevInfo other)
		{
			idx = other.idx;
			// String.Clone returns the same string; the copy stays independent because strings are
			// immutable.
			devDesc = (String)other.devDesc.Clone();
			devSerialNum = (String)other.devSerialNum.Clone();
		}

		public FTDIDevInfo(uint idx, string desc, string serial)
		{
			this.idx	  = idx;
			this.devDesc  = desc;
			this.devSerialNum = serial;
		}

		public FTDIDevInfo()
		{
			this.idx = 0xFFFFFFFF;
			string empty = "";
			this.devDesc = empty;
			this.devSerialNum = empty;
		}

		public uint getIndex()
		{
			return idx;
		}

		public string getDescription()
		{
			return devDesc;
		}

		public string getSerialNumber()
		{
			return devSerialNum;
		}

		public override string ToString()
		{
			return devSerialNum + " " + devDesc;
		}
	}
}
