/*
 * Tests Pod's USB link to the unit through the FTDI layer, both directly and through the window's
 * Start, Stop, cooling and reconnect handling. OpenPod resets the unit with Ui.NewUnit and removes
 * the Ui.Unplug marker file. While that file exists, the unit is gone from ListDevicesMx. OpenPod
 * then opens the only listed device. Frame and WriteRaw send hand-built frames past Pod to see how
 * the unit and Pod react to bad or stray traffic. Ui.Pump runs the window's message loop until a
 * condition holds or the timeout in milliseconds passes, because run results are posted back to
 * the UI thread.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Cyravia.Tests
{
	public class PodTests
	{
		private static Pod OpenPod()
		{
			Ui.NewUnit();
			File.Delete(Ui.Unplug);
			Pod pod = new Pod(null);
			FTDIDevInfo[] devices = Pod.ListDevicesMx();
			Assert.Equal("CY000001", Assert.Single(devices).getSerialNumber());
			Assert.True(pod.InitializeMx(0, devices[0]));
			return pod;
		}

		private static byte[] Frame(byte type, int payloadLength, bool badCrc)
		{
			// The frame is seven bytes longer than the payload. Byte 0 is 0x5A, byte 1 is the
			// type, bytes 2 and 3 hold the length low byte first, the payload follows, and 0xA5
			// comes after it. The last two bytes are the CRC of everything before them, low byte
			// first. The payload is left zero.
			byte[] f = new byte[payloadLength + 7];
			f[0] = 0x5A;
			f[1] = type;
			f[2] = (byte)payloadLength;
			f[3] = (byte)(payloadLength >> 8);
			f[payloadLength + 4] = 0xA5;
			// badCrc flips the lowest CRC bit, so the frame is otherwise well formed.
			uint crc = Crc.GetCrc().calculate_crc(f, 0, payloadLength + 5) ^ (badCrc ? 1u : 0u);
			f[payloadLength + 5] = (byte)crc;
			f[payloadLength + 6] = (byte)(crc >> 8);
			return f;
		}

		/// <summary>Writes a frame past Pod and returns how many answer bytes the unit queued.</summary>
		private static unsafe uint WriteRaw(byte[] frame)
		{
			uint written, rx, tx, ev;
			// The array is pinned so its address can go to FT_Write. A return of 0 is FT_OK.
			fixed (byte* p = frame)
				Assert.Equal(0u, Module1.FT_Write(Module1.ftHandle, p, (uint)frame.Length, &written));
			// rx is the number of bytes waiting to be read, that is, the unit's queued answer.
			Assert.Equal(0u, Module1.FT_GetStatus(Module1.ftHandle, &rx, &tx, &ev));
			return rx;
		}

		private static void LaserPulses(PulsePattern pattern, decimal offUs, decimal onUs)
		{
			pattern.SetPulseTime(1, 0, offUs);
			pattern.SetPulseTime(1, 1, onUs);
		}

		[Fact]
		public void FramesCarryLongPayloadsAndBadFramesAreRejected()
		{
			Pod pod = OpenPod();
			try
			{
				Assert.Equal(11u, pod.GetPodStateMx());
				// 275 bytes is more than one length byte can hold, so the high length byte is
				// exercised. The i * 7 + 1 values make a shifted or lost byte show up.
				byte[] settings = new byte[275];
				for (int i = 0; i < settings.Length; i++)
					settings[i] = (byte)(i * 7 + 1);
				Assert.Equal(99, pod.WriteSettingsMx(settings));
				Assert.Equal(settings, pod.ReadSettingsMx());

				// A frame with a bad CRC gets no answer and leaves the link usable.
				Assert.Equal(0u, WriteRaw(Frame(0x01, 0, true)));
				Assert.Equal(11u, pod.GetPodStateMx());
				// A stray settings answer ahead of Pod's own: an answer of another type is refused.
				Assert.Equal(282u, WriteRaw(Frame(0x05, 0, false)));
				Assert.Equal(18, Assert.Throws<FTDIException>(() => pod.GetPodStateMx()).Error());
			}
			finally
			{
				pod.UninitializeMx();
			}
		}

		[Fact]
		public void UsbErrorsBecomeFTDIExceptionsAndReconnectRestoresTheLink()
		{
			Ui.NewUnit();
			Pod pod = new Pod(null);
			// Before InitializeMx, calls fail with error 3, which the filter does not treat as a
			// lost connection.
			FTDIException notOpen = Assert.Throws<FTDIException>(() => pod.GetPodStateMx());
			Assert.Equal(3, notOpen.Error());
			Assert.False(pod.usbConnectionLostEventExceptionFilter(notOpen));
			try
			{
				Assert.True(pod.InitializeMx(0, Pod.ListDevicesMx()[0]));
				// While the marker exists, the device is not listed, calls fail with error 4 (a
				// lost connection), and reconnecting fails.
				File.WriteAllText(Ui.Unplug, "");
				Assert.Empty(Pod.ListDevicesMx());
				FTDIException lost = Assert.Throws<FTDIException>(() => pod.GetPodStateMx());
				Assert.Equal(4, lost.Error());
				Assert.True(pod.usbConnectionLostEventExceptionFilter(lost));
				Assert.False(pod.reConnectAndReInitializeMx());

				File.Delete(Ui.Unplug);
				Assert.True(pod.reConnectAndReInitializeMx());
				Assert.False(pod.isUsbConnectionLost());
				Assert.Equal(11u, pod.GetPodStateMx());
			}
			finally
			{
				// The marker is removed even if an assert fails, so later tests see the unit.
				File.Delete(Ui.Unplug);
				pod.UninitializeMx();
			}
		}

		[Fact]
		public void FiniteRunThroughPulseGeneratorEndsByItself()
		{
			// -1 until the Pod reports the run's end through the client callback.
			int done = -1;
			Pod pod = OpenPod();
			// Channel enable flags are static, so this test restores channel 1's flag afterwards.
			bool enabled = PulsePattern.GetChannelEnabled(1);
			try
			{
				PulsePattern.SetChannelEnabled(1, true);
				pod.SetClient(status => done = status);
				PulseGenerator gen = new PulseGenerator(pod, 10);
				gen.SetIntTriggerMode(IntTriggerMode.REPEAT);
				gen.SetInternalRepeatFreq(10.0);
				// Five cycles at 10 Hz take about 0.5 s, hence the time range asserted below.
				gen.SetInternalRepeatStopAfter(5);
				PulsePattern pattern = PulsePattern.CreateDefault(8);
				LaserPulses(pattern, 10m, 1m);
				Assert.Equal(99, gen.PrepareGeneration(pattern));

				DateTime start = DateTime.Now;
				pod.Generate(false, true);
				Assert.True(Ui.Pump(() => pod.GetPodStateMx() == 13, 1000));
				Assert.True(Ui.Pump(() => done != -1, 3000));
				Assert.InRange((DateTime.Now - start).TotalSeconds, 0.45, 2.0);
				Assert.Equal(99, done);
				Assert.Equal(11u, pod.GetPodStateMx());
				// After the run ends, its worker thread also finishes.
				Assert.True(Ui.Pump(() => !pod.isWorkerAlive(), 1000));
			}
			finally
			{
				PulsePattern.SetChannelEnabled(1, enabled);
				pod.UninitializeMx();
			}
		}

		[Fact]
		public void StartStopAndAFiniteRunInTheWindowAreLogged()
		{
			string log = Path.GetTempFileName();
			try
			{
				using (Ui ui = new Ui())
				{
					Pod pod = ui.Get<Pod>("pod_");
					Button start = ui.Get<Button>("buttonGenerate");
					ToolStripStatusLabel status = ui.Get<ToolStripStatusLabel>("toolStripStatusMessage");
					// Each run is logged to a temporary file, which is deleted at the end.
					ui.Set("userLogFile_", log);
					LaserPulses(ui.Get<PulsePattern>("pulsePattern_"), 10m, 1m);

					ui.Click("buttonSet");
					Assert.Equal(ApplicationState.Primed, ui.State);
					ui.Click("buttonGenerate");
					Assert.Equal(ApplicationState.Running, ui.State);
					Assert.Equal("Stop", start.Text);
					Assert.Equal("Generating...", status.Text);
					Assert.True(Ui.Pump(() => pod.GetPodStateMx() == 13, 2000));
					// A second click on Generate stops the running generation.
					ui.Click("buttonGenerate");
					// The button text comes back in the update the ended run posts to the UI thread.
					Assert.True(Ui.Pump(() => !pod.isWorkerAlive() && start.Text == "Start", 3000));
					Assert.Equal(ApplicationState.Primed, ui.State);
					Assert.Equal(11u, pod.GetPodStateMx());

					ui.Click("buttonSet");
					Assert.Equal(ApplicationState.Idle, ui.State);
					PulseGenerator gen = ui.Get<PulseGenerator>("signalGenerator_");
					gen.SetIntTriggerMode(IntTriggerMode.REPEAT);
					gen.SetInternalRepeatFreq(10.0);
					gen.SetInternalRepeatStopAfter(5);
					// Re-armed with a finite run of 5 cycles at 10 Hz, so it ends by itself after
					// about 0.5 s.
					ui.Click("buttonSet");
					DateTime t0 = DateTime.Now;
					ui.Click("buttonGenerate");
					Assert.Equal(ApplicationState.Running, ui.State);
					Assert.True(Ui.Pump(() => ui.State == ApplicationState.Primed && status.Text == "Signal Generation Finished.", 4000));
					Assert.InRange((DateTime.Now - t0).TotalSeconds, 0.45, 3.0);
					Assert.Equal("Start", start.Text);
					Assert.Empty(ui.Boxes);
				}
				// Two entries, one for each of the two runs.
				Assert.Equal(2, Regex.Matches(File.ReadAllText(log), "Log Entry").Count);
			}
			finally
			{
				File.Delete(log);
			}
		}

		[Fact]
		public void HighSpeedRunCoolsDownAndStartIsRefusedMeanwhile()
		{
			using (Ui ui = new Ui())
			{
				// The equivalent duty cycle is static, so it is saved here and restored in
				// finally.
				double eqDc = PulsePattern.GetCoolingTimeEqDc(1);
				try
				{
					// Cooling = 1000 Hz * 0.5 s * 10 us / eqDc = 2.5 s, rounded up.
					PulsePattern.SetCoolingTimeEqDc(1, 0.002);
					ToolStripStatusLabel status = ui.Get<ToolStripStatusLabel>("toolStripStatusMessage");
					PulseGenerator gen = ui.Get<PulseGenerator>("signalGenerator_");
					// Ticking the radio button turns on the high-speed frequency through the
					// window.
					ui.Get<RadioButton>("radioButtonSpeedHigh").Checked = true;
					Assert.True(gen.GetFrequencyHighSpeedEnabled());
					gen.SetFrequencyHighSpeed(1000);
					gen.SetRepeatForHighSpeedSeconds(0.5m);
					LaserPulses(ui.Get<PulsePattern>("pulsePattern_"), 90m, 10m);

					ui.Click("buttonSet");
					Assert.Equal(ApplicationState.Primed, ui.State);
					// The 2.5 s cooling time is rounded up to 3 s.
					Assert.Equal(3u, gen.GetCurrentCoolingTimeInSeconds());
					ui.Click("buttonGenerate");
					Assert.Equal(ApplicationState.Running, ui.State);
					// After the short run, the window is back in Primed and the status counts down
					// the cooling time.
					Assert.True(Ui.Pump(() => status.Text == "Cooling: 3s", 3000), status.Text);
					Assert.Equal(ApplicationState.Primed, ui.State);

					// Start during cooling shows a box and leaves the unit at state 11, while the
					// countdown goes on.
					ui.Click("buttonGenerate");
					Assert.True(Ui.Pump(() => ui.Boxes.Count > 0, 2000));
					Assert.StartsWith("Cooling down!", ui.Boxes[0]);
					Assert.Equal(ApplicationState.Primed, ui.State);
					Assert.Equal(11u, ui.Get<Pod>("pod_").GetPodStateMx());
					Assert.True(Ui.Pump(() => status.Text == "Cooling: 2s", 2000), status.Text);
				}
				finally
				{
					PulsePattern.SetCoolingTimeEqDc(1, eqDc);
				}
			}
		}

		[Fact]
		public void UnplugWhileIdleShowsTheReconnectDialogAndRetryRestoresTheLink()
		{
			using (Ui ui = new Ui())
			{
				int retries = 0;
				// Each reconnect dialog removes the marker before choosing Retry, so the retry
				// finds the unit.
				ui.Answer = dialog =>
				{
					Assert.IsType<UsbReConnectForm>(dialog);
					retries++;
					File.Delete(Ui.Unplug);
					dialog.DialogResult = DialogResult.Retry;
				};
				try
				{
					Pod pod = ui.Get<Pod>("pod_");
					ToolStripStatusLabel status = ui.Get<ToolStripStatusLabel>("toolStripStatusMessage");
					// Runs twice to check that the dialog appears again and the poller thread is
					// restarted after each restore.
					for (int n = 1; n <= 2; n++)
					{
						File.WriteAllText(Ui.Unplug, "");
						Assert.True(Ui.Pump(() => retries == n && status.Text == "USB connection restored!", 5000), status.Text);
						Assert.True(Ui.Pump(() => { Thread t = ui.Get<Thread>("podPollerThread_"); return t != null && t.IsAlive; }, 2000));
						Assert.False(pod.isUsbConnectionLost());
						Assert.Equal(11u, pod.GetPodStateMx());
						Assert.Equal(ApplicationState.Idle, ui.State);
						// Cleared so the next round waits for a fresh "restored" message.
						status.Text = "";
					}
				}
				finally
				{
					ui.Answer = null;
				}
			}
		}

		[Fact]
		public void UnplugWhileGeneratingThenCancelLeavesTheWindowIdle()
		{
			using (Ui ui = new Ui())
			{
				LaserPulses(ui.Get<PulsePattern>("pulsePattern_"), 10m, 1m);
				ui.Click("buttonSet");
				ui.Click("buttonGenerate");
				Assert.Equal(ApplicationState.Running, ui.State);
				Assert.True(Ui.Pump(() => ui.Get<Pod>("pod_").GetPodStateMx() == 13, 2000));

				// Unplugged mid-run: one box appears, and the window goes Idle with its editors
				// and Set enabled. Start stays disabled because the unit is no longer armed.
				File.WriteAllText(Ui.Unplug, "");
				Assert.True(Ui.Pump(() => ui.Boxes.Count > 0 && ui.State == ApplicationState.Idle, 5000));
				Assert.StartsWith("USB Connection Lost", ui.Boxes[0]);
				Assert.Single(ui.Boxes);
				Assert.True(ui.Get<GroupBox>("groupBoxTrigSync").Enabled);
				Assert.True(ui.Get<GroupBox>("groupBoxSpeed").Enabled);
				Assert.True(ui.Get<Panel>("panelPulsePattern").Enabled);
				Assert.True(ui.Get<Button>("buttonSet").Enabled);
				Assert.Equal("Set", ui.Get<Button>("buttonSet").Text);
				Assert.Equal("Start", ui.Get<Button>("buttonGenerate").Text);
				Assert.False(ui.Get<Button>("buttonGenerate").Enabled);
			}
		}
	}
}
