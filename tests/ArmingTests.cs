/*
 * Tests that pressing Set arms the unit only when PulseGenerator.PrepareGeneration accepts the
 * pattern and the generator settings, and that a rejection leaves the window Idle with one message
 * box. Pattern builds a default eight-channel pattern with given times in one channel. Fails
 * checks the ChannelConstraintException's code and channel and returns it so a test can read
 * Limit(). HighSpeed switches a generator to high-speed mode. Tests either drive the window
 * through Ui (Click, Call, Get on private members) or call PrepareGeneration directly, where 99
 * means armed. Settings stay on the generator between calls unless RestoreDefaultSettings or a new
 * PulseGenerator clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using Code = Cyravia.ChannelConstraintException.ErrorCode;

namespace Cyravia.Tests
{
	public class ArmingTests
	{
		/// <summary>
		/// Times fill rows 0, 1, 2 and on, so even rows are OFF and odd rows ON. For example,
		/// Pattern(1, 10, 1) gives 10 µs off then 1 µs on in channel 1. Other rows and channels
		/// keep CreateDefault's values. The double-to-decimal cast keeps 15 significant digits, so
		/// 9.98 arrives as exactly 9.98m.
		/// </summary>
		internal static PulsePattern Pattern(int channel, params double[] times)
		{
			PulsePattern p = PulsePattern.CreateDefault(8);
			for (int i = 0; i < times.Length; i++)
				p.SetPulseTime(channel, i, (decimal)times[i]);
			return p;
		}

		/// <summary>
		/// PrepareGeneration must throw, and the exception must carry this code and channel. The
		/// returned exception lets callers compare its Limit() with a worked value.
		/// </summary>
		private static ChannelConstraintException Fails(PulseGenerator g, PulsePattern p, Code code, uint channel)
		{
			ChannelConstraintException e = Assert.Throws<ChannelConstraintException>(() => g.PrepareGeneration(p));
			Assert.Equal(code, e.Error());
			Assert.Equal(channel, e.ChannelIndex());
			return e;
		}

		/// <summary>
		/// The high-speed frequency is enabled before it is set. Nothing here resets trigger or
		/// repeat settings, so earlier calls on the same generator still apply.
		/// </summary>
		internal static void HighSpeed(PulseGenerator g, double freq, decimal repeatForSeconds)
		{
			g.SetSpeedMode(SpeedMode.HIGH);
			g.SetFrequencyHighSpeedEnabled(true);
			g.SetFrequencyHighSpeed(freq);
			g.SetRepeatForHighSpeedSeconds(repeatForSeconds);
		}

		[Fact]
		public void SetArmsTheUnitAndChangeDisarmsIt()
		{
			// A fresh start (no default file): the voltages as the program starts with them.
			PulsePattern.SetVoltage(0, 0);
			using (Ui ui = new Ui())
			{
				ui.Call("SwitchPulsePattern", Pattern(1, 10, 1), false);
				ui.Click("buttonSet");
				// A successful Set moves the window to Primed, relabels the button, enables
				// Generate and shows no message box.
				Assert.Equal(ApplicationState.Primed, ui.State);
				// The smart laser's voltage byte holds the configured minimum.
				Assert.Equal(1, ui.Get<Pod>("pod_").ReadSettingsMx()[1]);
				Assert.Equal("Change", ui.Get<Button>("buttonSet").Text);
				Assert.True(ui.Get<Button>("buttonGenerate").Enabled);
				Assert.Empty(ui.Boxes);

				// The same button, now labelled Change, disarms the unit again.
				ui.Click("buttonSet");
				Assert.Equal(ApplicationState.Idle, ui.State);
				Assert.Equal("Set", ui.Get<Button>("buttonSet").Text);
				Assert.False(ui.Get<Button>("buttonGenerate").Enabled);
			}
		}

		[Fact]
		public void RejectedPatternShowsItsBoxHighlightsItsPulsesAndStaysIdle()
		{
			using (Ui ui = new Ui())
			{
				PulseGenerator g = ui.Get<PulseGenerator>("signalGenerator_");
				string label = ((Label)ui.Call("GetChannelLabel", 1)).Text;
				Action<PulseGenerator> normal = x => { };
				// channel, pattern, settings, caption of its box, time box turned orange (-1: none)
				var cases = new[] {
					Tuple.Create(1, Pattern(1, 0, 0, 0, 5), normal, "Pulse pattern check failed", 1),
					Tuple.Create(1, Pattern(1, 10, 5, 0, 5), normal, "Pulse pattern check failed", 2),
					Tuple.Create(1, Pattern(1, 10, 0.02), normal, label + " pulse pattern check failed", 1),
					Tuple.Create(1, Pattern(1), normal, "Empty signal buffer.", -1),
					Tuple.Create(1, Pattern(1, 10, 11, 200), normal, "Safety check failed: tm/tc.", 0),
					Tuple.Create(1, Pattern(1, 30, 4), (Action<PulseGenerator>)(x => x.SetInternalRepeatFreq(26000.0)), "Safety check failed: dc.", 0),
					Tuple.Create(1, Pattern(1, 90, 10), (Action<PulseGenerator>)(x => HighSpeed(x, 1000, 2m)), "Safety check failed: ttm.", 0),
					Tuple.Create(1, Pattern(1, 12, 4), (Action<PulseGenerator>)(x => HighSpeed(x, 55000, 0.001m)), "Safety check failed: hsdcm.", 0),
					Tuple.Create(0, Pattern(0, 10, 10), (Action<PulseGenerator>)(x => HighSpeed(x, 60000, 0.001m)), "Safety check failed: hsfreq.", 0),
					Tuple.Create(0, Pattern(0, 10, 9.98), (Action<PulseGenerator>)(x => HighSpeed(x, 50000, 0.001m)), "Safety check failed", 0),
				};
				// The same window and generator are reused for every case, so each case first
				// loads its own pattern and settings.
				foreach (var c in cases)
				{
					ui.Call("SwitchPulsePattern", c.Item2, false);
					// Clears the previous case's settings before this case applies its own, so a
					// high-speed case does not carry into the next one.
					g.RestoreDefaultSettings();
					c.Item3(g);
					// The time boxes of the case's channel, indexed by row.
					ArrayList boxes = ui.Get<ArrayList[]>("timeControls_")[c.Item1];
					// (box index, colour, boxes seen when it changed)
					var changes = new List<Tuple<int, Color, int>>();
					// Records every colour change of a box together with how many message boxes
					// had been shown at that moment.
					for (int i = 0; i < boxes.Count; i++)
					{
						// The for-loop variable is shared by all iterations, so each handler needs
						// its own copy of the index.
						int idx = i;
						Control t = (Control)boxes[i];
						t.BackColorChanged += delegate { changes.Add(Tuple.Create(idx, t.BackColor, ui.Boxes.Count)); };
					}
					int before = ui.Boxes.Count;

					ui.Click("buttonSet");

					// Exactly one new box appears, and its text starts with the case's caption
					// followed by a colon.
					Assert.Equal(before + 1, ui.Boxes.Count);
					Assert.StartsWith(c.Item4 + ":", ui.Boxes[before]);
					Assert.Equal(ApplicationState.Idle, ui.State);
					Assert.Equal("Set", ui.Get<Button>("buttonSet").Text);
					Assert.False(ui.Get<Button>("buttonGenerate").Enabled);
					// The orange must appear while the box count is still `before`, that is,
					// before the message is shown. A -1 case must turn no box orange.
					if (c.Item5 >= 0)
						Assert.Contains(Tuple.Create(c.Item5, Color.Orange, before), changes);
					else
						Assert.DoesNotContain(changes, x => x.Item2 == Color.Orange);
					// After the message the highlight is gone from every box of the channel.
					foreach (Control t in boxes)
						Assert.NotEqual(Color.Orange, t.BackColor);
				}
			}
		}

		[Fact]
		public void SafetyLimitsThrowTheirErrorWithTheLimit()
		{
			using (Ui ui = new Ui())
			{
				PulseGenerator g = ui.Get<PulseGenerator>("signalGenerator_");

				// Tc window of 100 µs holds 11 µs on (tm 10); then the same when the cycle repeats.
				Fails(g, Pattern(1, 10, 11, 200), Code.ACTIVE_TIME_EXC, 1);
				// Settings set below build on each other: after the first HighSpeed call, the
				// later calls only change the frequency and duration.
				Fails(g, Pattern(1, 10, 6), Code.ACTIVE_TIME_EXC_CONT, 1);

				// 4 µs on in 34 µs breaks dc 0.1: the cycle must be 40 µs, 25 kHz at most.
				g.SetInternalRepeatFreq(26000.0);
				// Limit() is compared to 6 decimal places.
				Assert.Equal(25000, Fails(g, Pattern(1, 30, 4), Code.DC, 1).Limit(), 6);
				// Just under the 25 kHz limit, the same pattern arms.
				g.SetInternalRepeatFreq(24999.0);
				Assert.Equal(99, g.PrepareGeneration(Pattern(1, 30, 4)));

				// Sets 1000 Hz for 2 s with 10 µs on per 100 µs cycle. The check fails with
				// HS_ACTIVE_TIME_EXC, and its limit is 10000.
				HighSpeed(g, 1000, 2m);
				Assert.Equal(10000, Fails(g, Pattern(1, 90, 10), Code.HS_ACTIVE_TIME_EXC, 1).Limit());

				// 4 µs on in 16 µs breaks hs dc 0.2: the cycle must be 20 µs, 50 kHz at most.
				HighSpeed(g, 55000, 0.001m);
				Assert.Equal(50000, Fails(g, Pattern(1, 12, 4), Code.HS_DC, 1).Limit(), 6);

				// Cooling channel 0 has no dc limit, but 20 µs allow no more than 50 kHz.
				HighSpeed(g, 60000, 0.001m);
				Assert.Equal(50000, Fails(g, Pattern(0, 10, 10), Code.HS_FREQ, 0).Limit(), 6);

				// 19.98 µs fit in the 20 µs period at 50 kHz, but not 50 ns shorter.
				HighSpeed(g, 50000, 0.001m);
				Assert.Equal(20, Fails(g, Pattern(0, 10, 9.98), Code.HW_BUG_50NS, 0).Limit(), 6);
				// 10 + 9.95 = 19.95 µs, which is 50 ns under the 20 µs period, so this one arms.
				Assert.Equal(99, g.PrepareGeneration(Pattern(0, 10, 9.95)));
			}
		}

		[Fact]
		public void UnitGetsBackTheSettingsAndPatternThatWereSent()
		{
			using (Ui ui = new Ui())
			{
				Pod pod = ui.Get<Pod>("pod_");
				PulseGenerator g = ui.Get<PulseGenerator>("signalGenerator_");
				// Channel 1 gets 90/10 µs, and channel 0 gets 12.34 µs off then 1000 µs on.
				PulsePattern sent = Pattern(1, 90, 10);
				sent.SetPulseTime(0, 0, 12.34m);
				sent.SetPulseTime(0, 1, 1000);

				g.SetIntTriggerMode(IntTriggerMode.REPEAT);
				g.SetInternalRepeatFreq(1000.0);
				g.SetInternalRepeatStopAfter(50);
				Assert.Equal(99, g.PrepareGeneration(sent));
				// A fresh generator on the same Pod rebuilds settings and pattern only from the
				// bytes read back from the unit.
				PulseGenerator r = new PulseGenerator(pod, 10);
				PulsePattern back = r.ImportPulsePattern(pod.ReadSettingsMx());
				Assert.Equal(TriggerMode.INTERNAL, r.GetTriggerMode());
				Assert.Equal(IntTriggerMode.REPEAT, r.GetIntTriggerMode());
				Assert.Equal(SpeedMode.NORMAL, r.GetSpeedMode());
				Assert.Equal(1000.0, r.GetInternalRepeatFrequency());
				Assert.Equal(50u, r.GetInternalRepeatStopAfter());
				// Every row of every channel must come back unchanged.
				for (int ch = 0; ch < 8; ch++)
					for (int i = 0; i < 8; i++)
						Assert.Equal(sent.GetPulseTime(ch, i), back.GetPulseTime(ch, i));

				// Setting an external trigger type is what makes the imported trigger mode
				// EXTERNAL.
				g.SetExtTriggerType(ExtTriggerType.FALLING_EDGE);
				g.SetExtTriggerMode(ExtTriggerMode.REPEAT);
				g.SetExtContStopAfter(7);
				g.SetTriggerDelayUs(2.5);
				Assert.Equal(99, g.PrepareGeneration(sent));
				// A new generator each time, so no value left from the previous import can make an
				// assert pass.
				r = new PulseGenerator(pod, 10);
				r.ImportPulsePattern(pod.ReadSettingsMx());
				Assert.Equal(TriggerMode.EXTERNAL, r.GetTriggerMode());
				Assert.Equal(ExtTriggerType.FALLING_EDGE, r.GetExtTriggerType());
				Assert.Equal(ExtTriggerMode.REPEAT, r.GetExtTriggerMode());
				Assert.Equal(7u, r.GetExtContStopAfter());
				Assert.Equal(2.5, r.GetSettingTriggerOffsetUs());

				// Trigger type NONE returns the generator to the internal trigger, which the
				// import confirms below.
				g.SetExtTriggerType(ExtTriggerType.NONE);
				g.SetIntTriggerMode(IntTriggerMode.INFINITE);
				g.SetTriggerDelayUs(0.0);
				HighSpeed(g, 500, 0.5m);
				Assert.Equal(99, g.PrepareGeneration(sent));
				r = new PulseGenerator(pod, 10);
				r.ImportPulsePattern(pod.ReadSettingsMx());
				Assert.Equal(SpeedMode.HIGH, r.GetSpeedMode());
				Assert.True(r.GetFrequencyHighSpeedEnabled());
				Assert.Equal(TriggerMode.INTERNAL, r.GetTriggerMode());
				Assert.Equal(IntTriggerMode.INFINITE, r.GetIntTriggerMode());
				Assert.Equal(500.0, r.GetFrequencyHighSpeed());
				Assert.Equal(0.5m, r.GetRepeatForHighSpeedSeconds());
			}
		}

		[Fact]
		public void HighSpeedArmingSetsTheOptimalCoolingTime()
		{
			using (Ui ui = new Ui())
			{
				PulseGenerator g = ui.Get<PulseGenerator>("signalGenerator_");
				// Before any high-speed arming, the cooling time is 10 s.
				Assert.Equal(10u, g.GetCurrentCoolingTimeInSeconds());

				// 1000 Hz for 0.5 s with 10 µs on is 5 ms on; / coolingTimeEqDc 0.01 = 0.5 s.
				HighSpeed(g, 1000, 0.5m);
				Assert.Equal(99, g.PrepareGeneration(Pattern(1, 90, 10)));
				Assert.Equal(0.5, g.GetCurrentCoolingTimeInSecondsFloat(), 9);
				// The whole-second getter rounds 0.5 s up to 1.
				Assert.Equal(1u, g.GetCurrentCoolingTimeInSeconds());

				// Back in normal speed, arming restores the 10 s cooling time.
				g.SetSpeedMode(SpeedMode.NORMAL);
				Assert.Equal(99, g.PrepareGeneration(Pattern(1, 90, 10)));
				Assert.Equal(10u, g.GetCurrentCoolingTimeInSeconds());
			}
		}
	}
}
