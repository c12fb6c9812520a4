/*
 * Tests remote mode. Ticking checkBoxRemoteMode arms the window and starts a listener on TCP port
 * port_ that takes packets of a type byte, a four-byte length and that many bytes. Each packet
 * gets a one-byte answer. Start (0x20) and Stop (0x21) have no body. Open (0x22) carries a file
 * path to load and arm. The listener Invokes into the UI thread, so every request is answered
 * while the test pumps messages. Answers other than 0x00 are matched to the situation that causes
 * them: 0x10 for a start while Idle, 0x11 for an open during a run, 0x12 for a missing file, 0x13
 * for an unreadable one, 0x04 for a load that fails its checks, and 0x14 for an unknown type.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Cyravia.Tests
{
	public class RemoteTests
	{
		private static readonly byte[] Start = { 0x20, 0, 0, 0, 0 }, Stop = { 0x21, 0, 0, 0, 0 };

		private static byte[] Open(string path)
		{
			// The length is written by BitConverter in the machine's byte order, and the ASCII
			// path follows at offset 5.
			byte[] name = Encoding.ASCII.GetBytes(path), packet = new byte[5 + name.Length];
			packet[0] = 0x22;
			BitConverter.GetBytes(name.Length).CopyTo(packet, 1);
			name.CopyTo(packet, 5);
			return packet;
		}

		// Sends a request and pumps the UI thread (the listener Invokes into it) until the answer byte arrives.
		private static byte Ask(NetworkStream s, byte[] request)
		{
			s.Write(request, 0, request.Length);
			// The read runs on a pool thread so this thread can keep pumping. A closed stream
			// gives -1, which the cast turns into 255.
			Task<int> answer = Task.Run(() => s.ReadByte());
			Assert.True(Ui.Pump(() => answer.IsCompleted, 8000), "no answer");
			return (byte)answer.Result;
		}

		private static TcpClient Connect(int port)
		{
			TcpClient c = null;
			// Retries until the listener accepts, for up to 3 s.
			Ui.Pump(() =>
			{
				try { c = new TcpClient("127.0.0.1", port); return true; }
				catch (SocketException) { return false; }
			}, 3000);
			Assert.NotNull(c);
			return c;
		}

		private static bool Refused(int port)
		{
			// True when nothing accepts on the port.
			try { new TcpClient("127.0.0.1", port).Close(); return false; }
			catch (SocketException) { return true; }
		}

		private static void Arm(Ui ui, bool tick)
		{
			ui.Get<CheckBox>("checkBoxRemoteMode").Checked = tick;
			// Lets the window handle the tick before the test checks its state.
			Application.DoEvents();
		}

		private static Ui NewUiWithPattern()
		{
			Ui ui = new Ui();
			PulsePattern pattern = ui.Get<PulsePattern>("pulsePattern_");
			pattern.SetPulseTime(1, 0, 10m);
			pattern.SetPulseTime(1, 1, 1m);
			ui.Call("SwitchPulsePattern", pattern, false);
			return ui;
		}

		[Fact]
		public void RemoteModeStartsStopsAndLoadsAFileOverTcp()
		{
			string file = Path.Combine(Path.GetTempPath(), "cyravia-remote-" + Guid.NewGuid().ToString("N") + ".csf");
			using (Ui ui = NewUiWithPattern())
			{
				PulseGenerator gen = ui.Get<PulseGenerator>("signalGenerator_");
				PulsePattern pattern = ui.Get<PulsePattern>("pulsePattern_");
				Pod pod = ui.Get<Pod>("pod_");
				int port = (int)ui.Get<uint>("port_");
				try
				{
					// The file is saved with 50 Hz and a 2 µs ON time. The window is then set back
					// to 1 Hz and 1 µs, so a later load is visible.
					gen.SetInternalRepeatFreq(50.0);
					pattern.SetPulseTime(1, 1, 2m);
					ui.Call("SaveFile", file);
					gen.SetInternalRepeatFreq(1.0);
					pattern.SetPulseTime(1, 1, 1m);
					ui.Call("SwitchPulsePattern", pattern, false);

					Arm(ui, true);
					Assert.Equal(ApplicationState.Primed, ui.State);
					// In remote mode, the window's Set and Start buttons are disabled.
					Assert.False(ui.Get<Button>("buttonSet").Enabled);
					Assert.False(ui.Get<Button>("buttonGenerate").Enabled);

					using (TcpClient client = Connect(port))
					{
						NetworkStream s = client.GetStream();
						Assert.Equal(0x00, Ask(s, Start));
						Assert.Equal(ApplicationState.Running, ui.State);
						Assert.True(Ui.Pump(() => pod.GetPodStateMx() == 13, 3000), "unit not pulsing");
						// An open during a run is refused with 0x11.
						Assert.Equal(0x11, Ask(s, Open(file)));

						Assert.Equal(0x00, Ask(s, Stop));
						// The stop answers once the run has ended, so a start sent at once can begin a new run.
						Assert.False(pod.isWorkerAlive(), "stop answered before the run ended");
						Assert.Equal(0x00, Ask(s, Start));
						Assert.Equal(ApplicationState.Running, ui.State);
						Assert.Equal(0x00, Ask(s, Stop));
						// Only waits 1.2 s for the stopped run to settle.
						Ui.Pump(() => false, 1200);
						Assert.Equal(ApplicationState.Primed, ui.State);
						Assert.Equal(11u, pod.GetPodStateMx());

						// A load while armed re-arms with the file's values: the generator shows
						// 50 Hz, and the unit's stored settings hold 2 µs.
						Assert.Equal(0x00, Ask(s, Open(file)));
						Assert.Equal(ApplicationState.Primed, ui.State);
						Assert.Equal(50.0, gen.GetInternalRepeatFrequency());
						Assert.Equal(2.0, gen.ImportPulsePattern(pod.ReadSettingsMx()).GetPulseTime(1, 1));

						Assert.Equal(0x00, Ask(s, Start));
						Assert.True(Ui.Pump(() => pod.GetPodStateMx() == 13, 3000), "unit not pulsing");
						// Remote mode left while the run generates, in the order the listener may see it:
						// its client gone and its loop ended before StopListen runs.
						ui.Set("remoteModeEnabled_", false);
					}
					// With the flag cleared and the client gone, the listener thread ends.
					Assert.True(Ui.Pump(() => !ui.Get<System.Threading.Thread>("remoteWorker_").IsAlive, 3000), "listener still running");

					Arm(ui, false);
					// Unticking closes the port.
					Assert.True(Refused(port), "still listening");
					Assert.True(Ui.Pump(() => !pod.isWorkerAlive(), 3000), "run did not end");
					// The run's end, reported after the untick, leaves the window Idle.
					ui.Call("podControl_Done", 0);
					Assert.Equal(ApplicationState.Idle, ui.State);
					Assert.True(ui.Get<Button>("buttonSet").Enabled);
					Assert.Equal(11u, pod.GetPodStateMx());
					Assert.Empty(ui.Boxes);
				}
				finally
				{
					Arm(ui, false);
					File.Delete(file);
				}
			}
		}

		[Fact]
		public void RemoteModeAnswersErrorsForBadFilesAndPackets()
		{
			string missing = Path.Combine(Path.GetTempPath(), "cyravia-missing-" + Guid.NewGuid().ToString("N") + ".csf");
			string text = Path.Combine(Path.GetTempPath(), "cyravia-text-" + Guid.NewGuid().ToString("N") + ".csf");
			File.WriteAllText(text, "this is not a settings file\n");
			string hw = Path.Combine(Path.GetTempPath(), "cyravia-hw-" + Guid.NewGuid().ToString("N") + ".csf");
			using (Ui ui = NewUiWithPattern())
			{
				try
				{
					PulsePattern pattern = ui.Get<PulsePattern>("pulsePattern_");
					PulseGenerator gen = ui.Get<PulseGenerator>("signalGenerator_");
					// The saved file holds the 19.98 µs pattern at 50 kHz, which arming rejects.
					ui.Call("SwitchPulsePattern", ArmingTests.Pattern(0, 10, 9.98), false);
					ArmingTests.HighSpeed(gen, 50000, 0.001m);
					ui.Call("SaveFile", hw);
					gen.RestoreDefaultSettings();
					ui.Call("SwitchPulsePattern", pattern, false);
					Arm(ui, true);
					Assert.Equal(ApplicationState.Primed, ui.State);
					using (TcpClient client = Connect((int)ui.Get<uint>("port_")))
					{
						NetworkStream s = client.GetStream();
						// A missing file answers 0x12 and leaves the window Idle.
						Assert.Equal(0x12, Ask(s, Open(missing)));
						// The failed load leaves the unit disarmed, so a start is rejected.
						Assert.Equal(ApplicationState.Idle, ui.State);
						Assert.Equal(0x10, Ask(s, Start));
						Assert.Equal(0x13, Ask(s, Open(text)));
						// Other unreadable content also answers 0x13.
						File.WriteAllText(text, WindowTests.Unreadable);
						Assert.Equal(0x13, Ask(s, Open(text)));
						// T of 19.98 µs is not 50 ns shorter than the 20 µs period: the load is not armed.
						Assert.Equal(0x04, Ask(s, Open(hw)));
						Assert.Equal(ApplicationState.Idle, ui.State);
						// A one-byte packet of unknown type answers 0x14 and shows a box.
						Assert.Equal(0x14, Ask(s, new byte[] { 0x7F }));
						Assert.True(Ui.Pump(() => ui.Boxes.Exists(b => b.StartsWith("Unknown packet type")), 2000));
					}
				}
				finally
				{
					Arm(ui, false);
					File.Delete(text);
					File.Delete(hw);
				}
			}
		}
	}
}
