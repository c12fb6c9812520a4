/*
 * Tests AppConfig's reading and writing of AppConfig.xml beside the program, and the dialogs that
 * change it. ConfigFile.With saves the file's text, applies XPath edits, and clears AppConfig's
 * cached instance so the next GetAppConfig rereads the file. It then runs the test body, and in
 * finally restores the text, rereads it and pushes each channel's visible-row count back into
 * PulsePattern's static state. WithUi adds a window around the body and, optionally, a second
 * window after a restart to show what was persisted.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Cyravia.Tests
{
	// AppConfig's settings file beside the program, put back after each use.
	internal static class ConfigFile
	{
		public static readonly string FilePath = Path.Combine(Path.GetDirectoryName(typeof(AppConfig).Assembly.Location), "AppConfig.xml");

		// The next GetAppConfig reads the file, as at program start.
		public static AppConfig Restart()
		{
			// Clears the private static field through reflection. This works only while AppConfig
			// keeps its cached instance in a field named "instance".
			typeof(AppConfig).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			return AppConfig.GetAppConfig();
		}

		// body in a window; then afterRestart, if any, in the window of a new start.
		public static void WithUi(Action<Ui> body, Action<Ui> afterRestart, params string[] edits)
		{
			With(() =>
			{
				using (Ui ui = new Ui())
					body(ui);
				// With no second body, nothing is restarted and the file is not reread before
				// restoring.
				if (afterRestart == null)
					return;
				Restart();
				using (Ui ui = new Ui())
					afterRestart(ui);
			}, edits);
		}

		// Runs body on the settings file changed by edits: XPath, new text (null: removed), ...
		public static void With(Action body, params string[] edits)
		{
			// The original text is kept in memory so the finally block can restore it even if an
			// edit or the body throws.
			string saved = File.ReadAllText(FilePath);
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(saved);
				for (int i = 0; i < edits.Length; i += 2)
				{
					// Edits come in pairs, with paths relative to /AppConfig. A null text removes
					// the node: for example "RemotePort", null removes the port, so the next read
					// falls back to 5025.
					XmlNode n = doc.SelectSingleNode("/AppConfig/" + edits[i]);
					if (edits[i + 1] == null)
						n.ParentNode.RemoveChild(n);
					else
						n.InnerText = edits[i + 1];
				}
				doc.Save(FilePath);
				Restart();
				body();
			}
			finally
			{
				File.WriteAllText(FilePath, saved);
				AppConfig cfg = Restart();
				// PulsePattern keeps visible rows in static state that outlives a window, so a
				// test that changed them would otherwise affect later tests.
				for (int i = 0; i < 8; i++)
					PulsePattern.SetChannelShowPulses(i, cfg.GetChannelsNumberOfVisibleRows(i));
			}
		}
	}

	public class ConfigTests
	{
		// Clicks the menu item and lets answer handle the dialog it opens.
		private static void Answer(Ui ui, string menuItem, Action<Form> answer)
		{
			ui.Answer = answer;
			ui.Click(menuItem);
			ui.Answer = null;
		}

		private static T Find<T>(Form f, string name) where T : Control
		{
			return (T)f.Controls.Find(name, true)[0];
		}

		[Fact]
		public void SettingsRoundTripThroughFile()
		{
			ConfigFile.With(() =>
			{
				// Read, then written whole by a setter and read again; bad or missing entries keep their defaults.
				for (int pass = 0; pass < 2; pass++)
				{
					AppConfig c = AppConfig.GetAppConfig();
					// Worked values from the edits: "ten" keeps a cooling time of 10 s, the
					// removed port gives 5025, "many" keeps 8 rows, "0,3" keeps maxDc -1, and "70"
					// is read as 70.
					Assert.Equal("/tmp/x.csf 10 5025 True 8 4 -1 0.1 True 70", string.Join(" ", c.GetDefaultFilePath(), c.GetCoolingTimeSeconds(),
						c.GetRemotePort(), c.GetRowDurationMultipliersChecked(), c.GetChannelsNumberOfVisibleRows(2), c.GetChannelsNumberOfVisibleRows(4),
						c.GetMaxDcTime(5), c.GetMaxDcTime(7), c.isLaserChannelSmartLaser(1), c.GetVoltageLimit(2, true)));
					// The setter writes the whole file, so the second pass checks that what was
					// written reads back the same.
					c.SetRerunAfterCoolingBoxChecked(false);
					ConfigFile.Restart();
				}
				// A window opened on the edited file still accepts the unit's id.
				using (Ui ui = new Ui())
					Assert.True(ui.Get<bool>("podIdOk"));
			}, "DefaultFile", "/tmp/x.csf", "CoolingTimeSeconds", "ten", "RowDurationMultipliers", "true", "RemotePort", null,
				"Channel[@index=2]/@visibleRows", "many", "Channel[@index=4]/@visibleRows", "4", "Channel[@index=5]/@maxDc", "0,3",
				"Voltage[@index=2]/@max", "70");
		}

		[Fact]
		public void SettingsDialogStoresPaths()
		{
			string csf = Path.Combine(Path.GetTempPath(), "cyravia-" + Guid.NewGuid().ToString("N") + ".csf");
			string log = Path.Combine(Path.GetTempPath(), "cyravia-user.log");
			ConfigFile.WithUi(ui =>
			{
				ui.Get<PulsePattern>("pulsePattern_").SetPulseTime(0, 1, 7m);
				// The saved file holds a 7 µs ON time in channel 0 row 1, which the restarted
				// window must load.
				ui.Call("SaveFile", csf);
				string unit = null;
				Answer(ui, "menuItemSetupSettings", f =>
				{
					unit = Find<Label>(f, "labelUnit").Text;
					Find<TextBox>(f, "textBoxDefaultFile").Text = csf;
					Find<TextBox>(f, "textBoxUserLogFile").Text = log;
					Find<Button>(f, "buttonOK").PerformClick();
				});
				// The dialog shows the unit's serial number.
				Assert.Contains("CY000001", unit);
				Assert.Equal(csf, ui.Get<string>("defaultFile_"));
				Assert.Equal(log, ui.Get<string>("userLogFile_"));
				// Opened again with no answer set, the first box shows both paths, each followed
				// by a space.
				ui.Click("menuItemSetupSettings");
				Assert.Contains(csf + " ", ui.Boxes[0]);
				Assert.Contains(log + " ", ui.Boxes[0]);
			}, ui =>
			{
				Assert.Equal(log, ui.Get<string>("userLogFile_"));
				// The default settings file is loaded at start.
				Assert.Equal(7, ui.Get<PulsePattern>("pulsePattern_").GetPulseTime(0, 1));
			});
		}

		[Fact]
		public void RowsDialogChangesVisibleRows()
		{
			ConfigFile.WithUi(ui =>
			{
				Answer(ui, "menuItemSetNumberOfRows", f =>
				{
					Find<ComboBox>(f, "comboBoxNumber").SelectedItem = 4;
					Find<Button>(f, "buttonOK").PerformClick();
				});
				// The choice is checked at once and again after a restart, so it must have been
				// written to the file.
				AssertRows(ui, 4);
			}, ui => AssertRows(ui, 4));
		}

		private static void AssertRows(Ui ui, int rows)
		{
			ArrayList[] boxes = ui.Get<ArrayList[]>("timeControls_");
			for (int ch = 0; ch < 8; ch++)
				for (int i = 0; i < boxes[ch].Count; i++)
					Assert.Equal(i < rows, ((Control)boxes[ch][i]).Visible);
		}

		[Fact]
		public void ShowMessagesToggles()
		{
			// Unticked in the first window, the item starts unchecked after the restart. Ticking
			// it again stores true.
			ConfigFile.WithUi(ui => ui.Click("menuItemShowMessages"), ui =>
			{
				Assert.False(ui.Get<MenuItem>("menuItemShowMessages").Checked);
				ui.Click("menuItemShowMessages");
				Assert.True(ConfigFile.Restart().GetShowMessages());
			});
		}
	}
}
