using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Cyravia
{
	/// <summary>
	/// Program settings kept in AppConfig.xml beside the executable. The file is read once on the
	/// first GetAppConfig(); a missing or unreadable file, or a missing or malformed entry, leaves
	/// the value at its default. Every setter stores the value and writes the whole file again.
	/// </summary>
	public class AppConfig
	{
		public const int APP_CFG_ERROR_NONE = 0;
		public const int APP_CFG_ERROR_NOT_FOUND = 1;
		public const int APP_CFG_ERROR_INVALID = 2;

		private const int channelCount = 8;
		private const int voltageCount = 4;

		private static readonly object instanceLock = new object();
		private static AppConfig instance = null;

		private readonly object fileLock = new object();
		private readonly string filePath;

		private string defaultFile = "";
		private string userLogFile = "";
		private string defaultLogFile = "";
		private uint remotePort = 5025;
		private int coolingTimeSeconds = 10;
		private double maxHighSpeedRepeatTimeSeconds = 10;
		private bool showMessages = true;
		private bool rowDurationMultipliers = false;
		private bool rerunAfterCooling = false;

		private bool[] channelEnabled = new bool[channelCount];
		private int[] channelVisibleRows = new int[channelCount];
		private bool[] channelSmartLaser = new bool[channelCount];
		private double[] channelMaxDc = new double[channelCount];
		private double[] channelMaxHSDc = new double[channelCount];
		private double[] channelTc = new double[channelCount];
		private double[] channelTm = new double[channelCount];
		private double[] channelTotalTm = new double[channelCount];
		private double[] channelCoolingTimeEqDc = new double[channelCount];

		private bool[] voltageEnabled = new bool[voltageCount];
		private double[] voltageMin = new double[voltageCount];
		private double[] voltageMax = new double[voltageCount];
		private double[] voltageMinVoltage = new double[voltageCount];

		private AppConfig(string filePath)
		{
			this.filePath = filePath;

			for (int i = 0; i < channelCount; i++)
			{
				channelEnabled[i] = true;
				channelVisibleRows[i] = 8;
				channelSmartLaser[i] = false;
				channelMaxDc[i] = -1;
				channelMaxHSDc[i] = -1;
				channelTc[i] = -1;
				channelTm[i] = -1;
				channelTotalTm[i] = -1;
				channelCoolingTimeEqDc[i] = -1;
			}

			for (int i = 0; i < voltageCount; i++)
			{
				voltageEnabled[i] = false;
				voltageMin[i] = 1;
				voltageMax[i] = 100;
				voltageMinVoltage[i] = 0;
			}
		}

		public static AppConfig GetAppConfig()
		{
			lock (instanceLock)
			{
				if (instance == null)
				{
					string dir = null;
					try
					{
						dir = Path.GetDirectoryName(typeof(AppConfig).Assembly.Location);
					}
					catch (Exception)
					{
					}
					AppConfig cfg = new AppConfig(Path.Combine(dir ?? "", "AppConfig.xml"));
					cfg.Load();
					instance = cfg;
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

		#region Getters and setters

		public double[] GetChannelMinVoltages()
		{
			lock (fileLock)
			{
				return (double[])voltageMinVoltage.Clone();
			}
		}

		public string GetDefaultFilePath()
		{
			lock (fileLock)
			{
				return NullIfEmpty(defaultFile);
			}
		}

		public void SetDefaultFilePath(string path)
		{
			lock (fileLock)
			{
				defaultFile = path ?? "";
				Save();
			}
		}

		public string GetUserLogFilePath()
		{
			lock (fileLock)
			{
				return NullIfEmpty(userLogFile);
			}
		}

		public void SetUserLogFilePath(string path)
		{
			lock (fileLock)
			{
				userLogFile = path ?? "";
				Save();
			}
		}

		public string GetDefaultLogFilePath()
		{
			lock (fileLock)
			{
				return NullIfEmpty(defaultLogFile);
			}
		}

		public uint GetRemotePort()
		{
			lock (fileLock)
			{
				return remotePort;
			}
		}

		public bool GetVoltageEnabled(uint index)
		{
			lock (fileLock)
			{
				return voltageEnabled[index];
			}
		}

		public double GetVoltageLimit(uint index, bool max)
		{
			lock (fileLock)
			{
				return max ? voltageMax[index] : voltageMin[index];
			}
		}

		public int GetCoolingTimeSeconds()
		{
			lock (fileLock)
			{
				return coolingTimeSeconds;
			}
		}

		public double GetMaxHighSpeedRepeatTimeSeconds()
		{
			lock (fileLock)
			{
				return maxHighSpeedRepeatTimeSeconds;
			}
		}

		public bool isLaserChannelSmartLaser(int channel)
		{
			lock (fileLock)
			{
				return channelSmartLaser[channel];
			}
		}

		public bool GetShowMessages()
		{
			lock (fileLock)
			{
				return showMessages;
			}
		}

		public void SetShowMessages(bool show)
		{
			lock (fileLock)
			{
				showMessages = show;
				Save();
			}
		}

		public bool GetRowDurationMultipliersChecked()
		{
			lock (fileLock)
			{
				return rowDurationMultipliers;
			}
		}

		public void SetRowDurationMultipliersChecked(bool isChecked)
		{
			lock (fileLock)
			{
				rowDurationMultipliers = isChecked;
				Save();
			}
		}

		public int GetChannelsNumberOfVisibleRows(int channel)
		{
			lock (fileLock)
			{
				return channelVisibleRows[channel];
			}
		}

		public void SetChannelsNumberOfVisibleRows(int channel, int rows)
		{
			lock (fileLock)
			{
				channelVisibleRows[channel] = rows;
				Save();
			}
		}

		public bool GetRerunAfterCoolingBoxChecked()
		{
			lock (fileLock)
			{
				return rerunAfterCooling;
			}
		}

		public void SetRerunAfterCoolingBoxChecked(bool isChecked)
		{
			lock (fileLock)
			{
				rerunAfterCooling = isChecked;
				Save();
			}
		}

		public bool GetChannelEnabled(int channel)
		{
			lock (fileLock)
			{
				return channelEnabled[channel];
			}
		}

		public double GetMaxDcTime(int channel)
		{
			lock (fileLock)
			{
				return channelMaxDc[channel];
			}
		}

		public double GetMaxHSDcTime(int channel)
		{
			lock (fileLock)
			{
				return channelMaxHSDc[channel];
			}
		}

		public double GetTcTime(int channel)
		{
			lock (fileLock)
			{
				return channelTc[channel];
			}
		}

		public double GetTmTime(int channel)
		{
			lock (fileLock)
			{
				return channelTm[channel];
			}
		}

		public double GetTotalTmTime(int channel)
		{
			lock (fileLock)
			{
				return channelTotalTm[channel];
			}
		}

		public double GetCoolingTimeEqDc(int channel)
		{
			lock (fileLock)
			{
				return channelCoolingTimeEqDc[channel];
			}
		}

		#endregion

		#region File

		private static string NullIfEmpty(string s)
		{
			return string.IsNullOrEmpty(s) ? null : s;
		}

		/// <summary>
		/// Reads the file. Anything that cannot be read keeps its default.
		/// </summary>
		private void Load()
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(filePath);
			}
			catch (Exception)
			{
				// Missing file or not XML: all defaults.
				return;
			}

			XmlElement root = doc.DocumentElement;
			if (root == null)
			{
				return;
			}

			defaultFile = ReadString(root, "DefaultFile", defaultFile);
			userLogFile = ReadString(root, "UserLogFile", userLogFile);
			defaultLogFile = ReadString(root, "DefaultLogFile", defaultLogFile);
			remotePort = ReadUInt(ElementText(root, "RemotePort"), remotePort);
			coolingTimeSeconds = ReadInt(ElementText(root, "CoolingTimeSeconds"), coolingTimeSeconds);
			maxHighSpeedRepeatTimeSeconds = ReadDouble(ElementText(root, "MaxHighSpeedRepeatTimeSeconds"), maxHighSpeedRepeatTimeSeconds);
			showMessages = ReadBool(ElementText(root, "ShowMessages"), showMessages);
			rowDurationMultipliers = ReadBool(ElementText(root, "RowDurationMultipliers"), rowDurationMultipliers);
			rerunAfterCooling = ReadBool(ElementText(root, "RerunAfterCooling"), rerunAfterCooling);

			foreach (XmlNode node in root.SelectNodes("Channel"))
			{
				XmlElement e = (XmlElement)node;
				int i = ReadInt(AttributeText(e, "index"), -1);
				if (i < 0 || i >= channelCount)
				{
					continue;
				}
				channelEnabled[i] = ReadBool(AttributeText(e, "enabled"), channelEnabled[i]);
				channelVisibleRows[i] = ReadInt(AttributeText(e, "visibleRows"), channelVisibleRows[i]);
				channelSmartLaser[i] = ReadBool(AttributeText(e, "smartLaser"), channelSmartLaser[i]);
				channelMaxDc[i] = ReadDouble(AttributeText(e, "maxDc"), channelMaxDc[i]);
				channelMaxHSDc[i] = ReadDouble(AttributeText(e, "maxHSDc"), channelMaxHSDc[i]);
				channelTc[i] = ReadDouble(AttributeText(e, "tc"), channelTc[i]);
				channelTm[i] = ReadDouble(AttributeText(e, "tm"), channelTm[i]);
				channelTotalTm[i] = ReadDouble(AttributeText(e, "totalTm"), channelTotalTm[i]);
				channelCoolingTimeEqDc[i] = ReadDouble(AttributeText(e, "coolingTimeEqDc"), channelCoolingTimeEqDc[i]);
			}

			foreach (XmlNode node in root.SelectNodes("Voltage"))
			{
				XmlElement e = (XmlElement)node;
				int i = ReadInt(AttributeText(e, "index"), -1);
				if (i < 0 || i >= voltageCount)
				{
					continue;
				}
				voltageEnabled[i] = ReadBool(AttributeText(e, "enabled"), voltageEnabled[i]);
				voltageMin[i] = ReadDouble(AttributeText(e, "min"), voltageMin[i]);
				voltageMax[i] = ReadDouble(AttributeText(e, "max"), voltageMax[i]);
				voltageMinVoltage[i] = ReadDouble(AttributeText(e, "minVoltage"), voltageMinVoltage[i]);
			}
		}

		/// <summary>
		/// Writes every value to the file. Called with fileLock held. A file that cannot be
		/// written (read-only folder, for example) is ignored; the values stay in memory.
		/// </summary>
		private void Save()
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			XmlElement root = doc.CreateElement("AppConfig");
			doc.AppendChild(root);

			AddElement(root, "DefaultFile", defaultFile);
			AddElement(root, "UserLogFile", userLogFile);
			AddElement(root, "DefaultLogFile", defaultLogFile);
			AddElement(root, "RemotePort", remotePort.ToString(CultureInfo.InvariantCulture));
			AddElement(root, "CoolingTimeSeconds", coolingTimeSeconds.ToString(CultureInfo.InvariantCulture));
			AddElement(root, "MaxHighSpeedRepeatTimeSeconds", DoubleText(maxHighSpeedRepeatTimeSeconds));
			AddElement(root, "ShowMessages", BoolText(showMessages));
			AddElement(root, "RowDurationMultipliers", BoolText(rowDurationMultipliers));
			AddElement(root, "RerunAfterCooling", BoolText(rerunAfterCooling));

			for (int i = 0; i < channelCount; i++)
			{
				XmlElement e = AddElement(root, "Channel", null);
				e.SetAttribute("index", i.ToString(CultureInfo.InvariantCulture));
				e.SetAttribute("enabled", BoolText(channelEnabled[i]));
				e.SetAttribute("visibleRows", channelVisibleRows[i].ToString(CultureInfo.InvariantCulture));
				e.SetAttribute("smartLaser", BoolText(channelSmartLaser[i]));
				e.SetAttribute("maxDc", DoubleText(channelMaxDc[i]));
				e.SetAttribute("maxHSDc", DoubleText(channelMaxHSDc[i]));
				e.SetAttribute("tc", DoubleText(channelTc[i]));
				e.SetAttribute("tm", DoubleText(channelTm[i]));
				e.SetAttribute("totalTm", DoubleText(channelTotalTm[i]));
				e.SetAttribute("coolingTimeEqDc", DoubleText(channelCoolingTimeEqDc[i]));
			}

			for (int i = 0; i < voltageCount; i++)
			{
				XmlElement e = AddElement(root, "Voltage", null);
				e.SetAttribute("index", i.ToString(CultureInfo.InvariantCulture));
				e.SetAttribute("enabled", BoolText(voltageEnabled[i]));
				e.SetAttribute("min", DoubleText(voltageMin[i]));
				e.SetAttribute("max", DoubleText(voltageMax[i]));
				e.SetAttribute("minVoltage", DoubleText(voltageMinVoltage[i]));
			}

			try
			{
				doc.Save(filePath);
			}
			catch (Exception)
			{
			}
		}

		private static XmlElement AddElement(XmlElement parent, string name, string text)
		{
			XmlElement e = parent.OwnerDocument.CreateElement(name);
			if (!string.IsNullOrEmpty(text))
			{
				e.InnerText = text;
			}
			parent.AppendChild(e);
			return e;
		}

		private static string ElementText(XmlElement root, string name)
		{
			XmlNode node = root.SelectSingleNode(name);
			return node == null ? null : node.InnerText;
		}

		private static string AttributeText(XmlElement e, string name)
		{
			return e.HasAttribute(name) ? e.GetAttribute(name) : null;
		}

		private static string ReadString(XmlElement root, string name, string defaultValue)
		{
			string text = ElementText(root, name);
			return text == null ? defaultValue : text.Trim();
		}

		private static bool ReadBool(string text, bool defaultValue)
		{
			bool value;
			if (text != null && bool.TryParse(text.Trim(), out value))
			{
				return value;
			}
			return defaultValue;
		}

		private static int ReadInt(string text, int defaultValue)
		{
			int value;
			if (text != null && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return defaultValue;
		}

		private static uint ReadUInt(string text, uint defaultValue)
		{
			uint value;
			if (text != null && uint.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return defaultValue;
		}

		private static double ReadDouble(string text, double defaultValue)
		{
			double value;
			if (text != null && double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
				&& !double.IsNaN(value) && !double.IsInfinity(value))
			{
				return value;
			}
			return defaultValue;
		}

		private static string BoolText(bool value)
		{
			return value ? "true" : "false";
		}

		private static string DoubleText(double value)
		{
			return value.ToString("R", CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
