using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Cyravia
{
	/// <summary>
	/// Program settings kept in AppConfig.xml beside the executable, read once on the first
	/// GetAppConfig(). A missing or unreadable file, or a missing or malformed entry, gives that
	/// value's default. Every setter stores the value and saves the file.
	/// </summary>
	public class AppConfig
	{
		public const int APP_CFG_ERROR_NONE = 0;
		public const int APP_CFG_ERROR_NOT_FOUND = 1;
		public const int APP_CFG_ERROR_INVALID = 2;

		private static readonly object instanceLock = new object();
		private static AppConfig instance = null;

		private readonly string filePath;
		private readonly XmlDocument doc = new XmlDocument();

		private AppConfig(string filePath)
		{
			this.filePath = filePath;
			try
			{
				doc.Load(filePath);
			}
			catch (Exception)
			{
				doc.RemoveAll();
			}
			if (doc.DocumentElement == null)
			{
				doc.AppendChild(doc.CreateElement("AppConfig"));
			}
		}

		public static AppConfig GetAppConfig()
		{
			lock (instanceLock)
			{
				if (instance == null)
				{
					string dir = Path.GetDirectoryName(typeof(AppConfig).Assembly.Location);
					instance = new AppConfig(Path.Combine(dir, "AppConfig.xml"));
				}
				return instance;
			}
		}

		/// <summary>
		/// Rounds half away from zero.
		/// </summary>
		public static int Round(double value)
		{
			return (int)Math.Round(value, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// One minimum voltage per laser channel (voltage index 0..3).
		/// </summary>
		public double[] GetChannelMinVoltages()
		{
			double[] voltages = new double[4];
			for (int i = 0; i < voltages.Length; i++)
			{
				voltages[i] = ReadDouble("Voltage", i, "minVoltage", 0);
			}
			return voltages;
		}

		/// <summary>
		/// The settings file opened at start; null when none is set.
		/// </summary>
		public string GetDefaultFilePath() { return ReadPath("DefaultFile"); }
		public void SetDefaultFilePath(string path) { Write("DefaultFile", -1, null, path); }
		public string GetUserLogFilePath() { return ReadPath("UserLogFile"); }
		public void SetUserLogFilePath(string path) { Write("UserLogFile", -1, null, path); }
		public string GetDefaultLogFilePath() { return ReadPath("DefaultLogFile"); }

		public uint GetRemotePort() { return (uint)ReadDouble("RemotePort", -1, null, 5025); }
		public int GetCoolingTimeSeconds() { return (int)ReadDouble("CoolingTimeSeconds", -1, null, Module1.DEFAULT_COOLING_TIME_SECONDS); }
		public double GetMaxHighSpeedRepeatTimeSeconds() { return ReadDouble("MaxHighSpeedRepeatTimeSeconds", -1, null, 10); }

		public bool GetShowMessages() { return ReadBool("ShowMessages", -1, null, true); }
		public void SetShowMessages(bool show) { Write("ShowMessages", -1, null, BoolText(show)); }
		public bool GetRowDurationMultipliersChecked() { return ReadBool("RowDurationMultipliers", -1, null, false); }
		public void SetRowDurationMultipliersChecked(bool isChecked) { Write("RowDurationMultipliers", -1, null, BoolText(isChecked)); }
		public bool GetRerunAfterCoolingBoxChecked() { return ReadBool("RerunAfterCooling", -1, null, false); }
		public void SetRerunAfterCoolingBoxChecked(bool isChecked) { Write("RerunAfterCooling", -1, null, BoolText(isChecked)); }

		// Voltage index 0..3: laser power, in percent.
		public bool GetVoltageEnabled(uint index) { return ReadBool("Voltage", (int)index, "enabled", false); }
		public double GetVoltageLimit(uint index, bool max) { return ReadDouble("Voltage", (int)index, max ? "max" : "min", max ? 100 : 1); }

		// Channel 0..7. Limits: duty cycles as on-time ratios, tc, tm and total tm in
		// microseconds; -1 means not configured.
		public bool GetChannelEnabled(int channel) { return ReadBool("Channel", channel, "enabled", true); }
		public bool isLaserChannelSmartLaser(int channel) { return ReadBool("Channel", channel, "smartLaser", false); }
		public int GetChannelsNumberOfVisibleRows(int channel) { return (int)ReadDouble("Channel", channel, "visibleRows", 8); }
		public void SetChannelsNumberOfVisibleRows(int channel, int rows) { Write("Channel", channel, "visibleRows", rows.ToString(CultureInfo.InvariantCulture)); }
		public double GetMaxDcTime(int channel) { return ReadDouble("Channel", channel, "maxDc", -1); }
		public double GetMaxHSDcTime(int channel) { return ReadDouble("Channel", channel, "maxHSDc", -1); }
		public double GetTcTime(int channel) { return ReadDouble("Channel", channel, "tc", -1); }
		public double GetTmTime(int channel) { return ReadDouble("Channel", channel, "tm", -1); }
		public double GetTotalTmTime(int channel) { return ReadDouble("Channel", channel, "totalTm", -1); }
		public double GetCoolingTimeEqDc(int channel) { return ReadDouble("Channel", channel, "coolingTimeEqDc", -1); }

		/// <summary>
		/// The element named so (index below 0), or the one of that name with the given index
		/// attribute; made when missing and create is set.
		/// </summary>
		private XmlElement Find(string element, int index, bool create)
		{
			string path = (index < 0) ? element : element + "[@index='" + index + "']";
			XmlElement e = doc.DocumentElement.SelectSingleNode(path) as XmlElement;
			if (e == null && create)
			{
				e = doc.CreateElement(element);
				if (index >= 0)
				{
					e.SetAttribute("index", index.ToString(CultureInfo.InvariantCulture));
				}
				doc.DocumentElement.AppendChild(e);
			}
			return e;
		}

		/// <summary>
		/// The element's text (attribute null) or the attribute's value; null when missing.
		/// </summary>
		private string Read(string element, int index, string attribute)
		{
			lock (doc)
			{
				XmlElement e = Find(element, index, false);
				if (e == null || (attribute != null && !e.HasAttribute(attribute)))
				{
					return null;
				}
				return (attribute == null) ? e.InnerText.Trim() : e.GetAttribute(attribute).Trim();
			}
		}

		private void Write(string element, int index, string attribute, string value)
		{
			lock (doc)
			{
				XmlElement e = Find(element, index, true);
				if (attribute == null)
				{
					e.InnerText = value ?? "";
				}
				else
				{
					e.SetAttribute(attribute, value);
				}
				try
				{
					doc.Save(filePath);
				}
				catch (Exception)
				{
					// A folder that cannot be written keeps the value for this run only.
				}
			}
		}

		private string ReadPath(string element)
		{
			string path = Read(element, -1, null);
			return string.IsNullOrEmpty(path) ? null : path;
		}

		private double ReadDouble(string element, int index, string attribute, double defaultValue)
		{
			double value;
			string text = Read(element, index, attribute);
			if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return defaultValue;
		}

		private bool ReadBool(string element, int index, string attribute, bool defaultValue)
		{
			bool value;
			string text = Read(element, index, attribute);
			if (text != null && bool.TryParse(text, out value))
			{
				return value;
			}
			return defaultValue;
		}

		private static string BoolText(bool value)
		{
			return value ? "true" : "false";
		}
	}
}
