/*
 * Drives the main window through its private controls by imitating user edits, radio-button clicks
 * and menu clicks, then checks labels, layout rows, the generator, the pulse pattern and saved
 * settings files. Most tests open their own Ui on a fresh unit; the last first leaves a unit
 * generating and then opens the window on that same unit. Helpers read the per-channel time boxes,
 * the T/F labels with their red marking, and which trigger/sync rows are shown.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Cyravia.Tests
{
	public class WindowTests
	{
		// A user edit: the value typed in, then the focus moves on.
		private static void Type(Ui ui, object box, decimal value)
		{
			// Accepts either the control itself or the name of its form field.
			NumericUpDown b = box as NumericUpDown ?? ui.Get<NumericUpDown>((string)box);
			b.Value = value;
			// OnLeave is protected on Control, so it is invoked by reflection to raise Leave
			// without the box ever holding real focus; DoEvents then lets queued handlers run.
			typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, new object[] { EventArgs.Empty });
			Application.DoEvents();
		}

		private static void Check(Ui ui, string radioButton)
		{
			// PerformClick goes through the click path, firing the button's handlers, rather than
			// only setting Checked.
			ui.Get<RadioButton>(radioButton).PerformClick();
			Application.DoEvents();
		}

		private static NumericUpDown TimeBox(Ui ui, int channel, int pulse)
		{
			// timeControls_ is an array with one ArrayList of time boxes per channel, indexed by
			// pulse.
			return (NumericUpDown)ui.Get<ArrayList[]>("timeControls_")[channel][pulse];
		}

		// The channel's T (µs) and F (Hz) labels, and which are red.
		private static string TF(Ui ui, int channel)
		{
			Label t = (Label)ui.Get<ArrayList>("timeLabels_")[channel], f = (Label)ui.Get<ArrayList>("freqLabels_")[channel];
			// The result looks like "50 20000", with " red" appended once for each of the two
			// labels drawn in red.
			return t.Text + " " + f.Text + (t.ForeColor == Color.Red ? " red" : "") + (f.ForeColor == Color.Red ? " red" : "");
		}

		private static string VisibleRows(Ui ui)
		{
			// A row counts as shown when its height is positive; "024" means rows 0, 2 and 4 are
			// shown, which reads unambiguously only for indexes below 10.
			TableLayoutRowStyleCollection rows = ui.Get<TableLayoutPanel>("tableLayoutTrigSync").RowStyles;
			string s = "";
			for (int i = 0; i < rows.Count; i++)
				s += rows[i].Height > 0 ? i.ToString() : "";
			return s;
		}

		private static string TempFile(string text)
		{
			// With text null the file is not created, so the path serves both as a save target and
			// as a missing file for LoadFile.
			string path = Path.Combine(Path.GetTempPath(), "cyravia-" + Guid.NewGuid().ToString("N") + ".csf");
			if (text != null)
				File.WriteAllText(path, text);
			return path;
		}

		// A settings file whose pulse pattern cannot be read.
		internal const string Unreadable = "<CaviluxSettings><PulsePattern><![CDATA[\nx\n]]></PulsePattern></CaviluxSettings>";

		[Fact]
		public void FileNewOpenSaveRoundTrip()
		{
			string path = TempFile(null);
			using (Ui ui = new Ui())
			{
				// Values are set on the model objects directly, then saved through the menu to the
				// path placed in currentFile_.
				ui.Get<PulsePattern>("pulsePattern_").SetPulseTime(0, 1, 5m);
				ui.Get<PulseGenerator>("signalGenerator_").SetSpeedMode(SpeedMode.HIGH);
				PulsePattern.SetVoltage(0, 40);
				ui.Get<PulseGenerator>("signalGenerator_").SetInternalRepeatFreq(1234.5);
				ui.Set("currentFile_", path);
				ui.Click("menuItemFileSave");

				// New must clear the file name and return the pattern, speed and voltage to
				// defaults, or the checks after the reload could pass on leftover values.
				ui.Click("menuItemFileNew");
				Assert.Null(ui.Get<string>("currentFile_"));
				Assert.Equal(0, ui.Get<PulsePattern>("pulsePattern_").GetPulseTime(0, 1));
				Assert.True(ui.Get<RadioButton>("radioButtonSpeedNormal").Checked);
				Assert.Equal(1, PulsePattern.GetVoltage(0));

				// Reloading restores each saved value into its visible control, and the repeat
				// frequency 1234.5 into the generator.
				Assert.Equal(AppConfig.APP_CFG_ERROR_NONE, ui.Call("LoadFile", path));
				Assert.Equal(5m, TimeBox(ui, 0, 1).Value);
				Assert.True(ui.Get<RadioButton>("radioButtonSpeedHigh").Checked);
				Assert.Equal(40m, ui.Get<NumericUpDown>("numericUpDownVoltage1").Value);
				Assert.Equal(1234.5, ui.Get<PulseGenerator>("signalGenerator_").GetInternalRepeatFrequency());

				Assert.Equal(AppConfig.APP_CFG_ERROR_NOT_FOUND, ui.Call("LoadFile", TempFile(null)));
				Assert.Equal(AppConfig.APP_CFG_ERROR_INVALID, ui.Call("LoadFile", TempFile("not a settings file")));
				Assert.Equal(AppConfig.APP_CFG_ERROR_INVALID, ui.Call("LoadFile", TempFile("<Other />")));
				Assert.Equal(AppConfig.APP_CFG_ERROR_INVALID, ui.Call("LoadFile", TempFile(Unreadable)));
				// None of the four failed loads may touch the pattern: pulse 1 of channel 0 still
				// holds the 5 loaded before.
				Assert.Equal(5, ui.Get<PulsePattern>("pulsePattern_").GetPulseTime(0, 1));

				ui.Click("menuItemFileExit");
				Assert.True(ui.Form.IsDisposed);
			}
		}

		[Fact]
		public void EditingTimesShowsTAndFAndRedLimitingChannel()
		{
			using (Ui ui = new Ui())
			{
				Type(ui, TimeBox(ui, 0, 0), 30m);
				Type(ui, TimeBox(ui, 0, 1), 20m);
				Type(ui, TimeBox(ui, 1, 0), 80m);
				Type(ui, TimeBox(ui, 1, 1), 20m);
				// Channel 0: T = 30 + 20 = 50 µs and F = 1 / 50 µs = 20000 Hz, with no red.
				Assert.Equal("50 20000", TF(ui, 0));
				// Channel 1 runs at 20 % duty, its limit is 10 %: 100 µs off time are added.
				Assert.Equal("200 5000 red red", TF(ui, 1));
				// Channel 2 was never edited: its zero period shows F as Inf.
				Assert.Equal("0 Inf", TF(ui, 2));

				Type(ui, TimeBox(ui, 0, 0), 300m);
				// Channel 0 now has T = 300 + 20 = 320 µs and F = 1 / 320 µs = 3125 Hz, longer
				// than channel 1's 200 µs, so the red marking moves to channel 0.
				Assert.Equal("320 3125 red red", TF(ui, 0));
				Assert.Equal("200 5000", TF(ui, 1));
			}
		}

		[Fact]
		public void SpeedAndTrigSyncMenusSwitchRows()
		{
			using (Ui ui = new Ui())
			{
				// Normal speed with the default sync shows rows 0, 2 and 4; each menu choice below
				// then shows its own set.
				Assert.Equal("024", VisibleRows(ui));
				ui.Click("menuItemIntSyncExtTrig");
				Assert.Equal("01234", VisibleRows(ui));
				ui.Click("menuItemExtSync");
				Assert.Equal("0123", VisibleRows(ui));

				ui.Get<PulsePattern>("pulsePattern_").SetPulseTime(1, 0, 80m);
				ui.Get<PulsePattern>("pulsePattern_").SetPulseTime(1, 1, 20m);
				Check(ui, "radioButtonSpeedHigh");
				Assert.Equal("013", VisibleRows(ui));
				// High speed allows channel 1 its 20 % duty: no off time added.
				Assert.Equal("100 10000 red red", TF(ui, 1));
				ui.Click("menuItemIntSyncNoTrig");
				Assert.Equal("058", VisibleRows(ui));

				Check(ui, "radioButtonSpeedNormal");
				Assert.Equal("024", VisibleRows(ui));
				// Back at normal speed the 100 µs off time returns: T = 200 µs, F = 5000 Hz.
				Assert.Equal("200 5000 red red", TF(ui, 1));
			}
		}

		[Fact]
		public void GenerationControlsReachGeneratorAndFile()
		{
			string path = TempFile(null);
			using (Ui ui = new Ui())
			{
				Check(ui, "radioButtonStopAfter");
				Type(ui, "numericUpDownInternalFrequencyHz", 300000m);
				Type(ui, "numericUpDownStopAfter", 5m);
				Check(ui, "radioButtonSpeedHigh");
				Type(ui, "numericUpDownHighSpeedFreqHz", 300000m);
				Type(ui, "numericUpDownHighSpeedRepeatForTime", 250m);
				Check(ui, "radioButtonSpeedNormal");
				ui.Click("menuItemExtSync");
				Check(ui, "radioButtonEdgeFalling");
				Type(ui, "numericUpDownTriggerDelayUs", 12.5m);
				Type(ui, "numericUpDownTriggerExtStopAfter", 7m);
				ui.Call("SaveFile", path);

				// 300 kHz is 333.3 ticks of 100 MHz: snapped to 333 ticks.
				Assert.Equal(300300m, ui.Get<NumericUpDown>("numericUpDownInternalFrequencyHz").Value);
				XmlDocument doc = new XmlDocument();
				doc.Load(path);
				string saved = "";
				foreach (string a in ("Speed/@Frequency Speed/@RepeatFor Internal/@Mode Internal/@Frequency External/@TriggerType " +
						"External/@Mode External/@TriggerDelay Internal/@StopAfter External/@StopAfter").Split(' '))
					saved += doc.SelectSingleNode("//" + a).Value + " ";
				// Read back in the listed attribute order: the 250 typed into the repeat-for box
				// is stored as 0.25, and the two stop-after counts stay apart, 5 internal and 7
				// external.
				Assert.Equal("300300 0.25 Repeat 300300 FallingEdge Repeat 12.5 5 7 ", saved);

				// Opened in internal sync, the file's external sync reaches the generator.
				ui.Click("menuItemFileNew");
				ui.Call("LoadFile", path);
				PulseGenerator gen = ui.Get<PulseGenerator>("signalGenerator_");
				Assert.Equal(ExtTriggerType.FALLING_EDGE, gen.GetExtTriggerType());
				Assert.Equal(ExtTriggerMode.REPEAT, gen.GetExtTriggerMode());
			}
		}

		[Fact]
		public void SmartLaserPowerBoxChangesVoltage()
		{
			// Channel 3 instead of 1 is smart; its power spans 20..80 %.
			ConfigFile.WithUi(ui =>
			{
				// Channel 1's power box is hidden now that it is not smart.
				Assert.False(ui.Get<NumericUpDown>("numericUpDownVoltage1").Visible);
				NumericUpDown box = ui.Get<NumericUpDown>("numericUpDownVoltage2");
				Assert.True(box.Visible && box.Enabled);
				box.Value = 40;
				// (40 - 1) / 99 of 20..80 %.
				Assert.Equal(44, PulsePattern.GetVoltage(1));
			}, null, "Channel[@index=1]/@smartLaser", "false", "Channel[@index=3]/@smartLaser", "true", "Voltage[@index=1]/@min", "20",
				"Voltage[@index=1]/@max", "80");
		}

		[Fact]
		public void UnitLeftGeneratingBringsWindowToRunning()
		{
			// A new unit state is chosen here, since the Ui below is told to keep it.
			Ui.NewUnit();
			Pod pod = new Pod(null);
			Assert.True(pod.InitializeMx(0, Pod.ListDevicesMx()[0]));
			PulseGenerator gen = new PulseGenerator(pod, 10);
			gen.SetInternalRepeatFreq(1000.0);
			PulsePattern pattern = PulsePattern.CreateDefault(8);
			pattern.SetPulseTime(0, 0, 10m);
			pattern.SetPulseTime(0, 1, 5m);
			Assert.Equal(99, gen.PrepareGeneration(pattern));
			// Entering the active state and then closing the connection leaves the unit generating
			// for the window to find.
			pod.EnterActiveMx();
			pod.UninitializeMx();

			// keepUnit keeps the state prepared above, so the window opens onto a unit that is
			// already generating.
			using (Ui ui = new Ui(keepUnit: true))
			{
				NumericUpDown freq = ui.Get<NumericUpDown>("numericUpDownInternalFrequencyHz");
				// The window has to read the running unit back, so the test pumps messages until
				// it shows Running with the 1000 Hz frequency, for up to 5 s.
				Assert.True(Ui.Pump(() => ui.State == ApplicationState.Running && freq.Value == 1000m, 5000));
				// The pattern also comes back from the unit: pulse 1 of channel 0 holds the 5 set
				// above.
				Assert.Equal(5m, TimeBox(ui, 0, 1).Value);
				Assert.Equal("Stop", ui.Get<Button>("buttonGenerate").Text);
				Assert.False(ui.Get<GroupBox>("groupBoxTrigSync").Enabled);

				// Remote Mode is refused while the unit runs, and the run goes on.
				CheckBox remote = ui.Get<CheckBox>("checkBoxRemoteMode");
				Assert.True(remote.Enabled);
				remote.Checked = true;
				Application.DoEvents();
				Assert.False(remote.Checked);
				Assert.Equal(ApplicationState.Running, ui.State);
				Assert.Equal(13u, ui.Get<Pod>("pod_").GetPodStateMx());

				ui.Click("buttonGenerate");
				Assert.True(Ui.Pump(() => ui.State != ApplicationState.Running, 5000));
				// After Stop the window leaves Running once messages are processed, and the pod
				// then reports a different state from the one it had while running.
				Assert.Equal(11u, ui.Get<Pod>("pod_").GetPodStateMx());
			}
		}
	}
}
