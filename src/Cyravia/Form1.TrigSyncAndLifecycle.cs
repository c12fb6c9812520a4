/*
 * Keeps the trigger and sync settings of the pulse generator and the trigger table on screen in
 * step with each other, runs the cooling countdown, recovers from a lost USB link, and tears down
 * worker threads when the form closes. The three sync menu handlers write settings into
 * signalGenerator_ on a real click, and SyncAndUpdateTrigSyncSettingPanel runs the other way,
 * copying generator state into the radio buttons and menu. Both paths end in one of the
 * uiShow*Panel methods, which choose the visible rows of tableLayoutTrigSync. Static flags such as
 * coolingDown_, uiRunning_ and coolingDownThreadRunAllowed_ are shared between the UI thread and
 * the cooling loop. formsEventsDisabled_ stops control events from writing back into the generator
 * while settings are being copied into the controls.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Cyravia
{
	/// <summary>
	/// Application main user interface form.
	/// </summary>
	public partial class Form1 : Form, IPodEvents
	{
		/// <summary>
		/// Takes the FTDIException of a lost USB link, the same argument that
		/// podUsbConnectionLostEvent and handlePodUsbConnectionLostEventImpl take.
		/// </summary>
		private delegate void PodUsbConnectionLostEventHandler(FTDIException ex);

		private delegate int RemoteLoadFileDelegate(string filePath);

		private delegate int RemoteStartDelegate([MarshalAs(UnmanagedType.U1)] bool start);

		private delegate int RemoteChangeStateDelegate(Form1.AppStateCont stateCont);

		/// <summary>
		/// Same shape as MyTestDelegateImpl; MyTestDelegateCaller runs myTestDelegate_ through
		/// Control.Invoke with a single AppStateCont argument.
		/// </summary>
		private delegate int MyTestDelegate(Form1.AppStateCont stateCont);

		private delegate void ButtonGenerateClickDelegate(object sender, EventArgs e);

		/// <summary>
		/// Takes no arguments, like the restart callback that is queued with BeginInvoke once the
		/// USB link is back.
		/// </summary>
		private delegate void ReStartAfterUsbConnectionLost();

		private delegate void LaserCoolingStateSetter(int secondsRemaining, int progressPercents);

		private delegate void FinishSignalGenerationDelegate();

		private delegate void DisableControlsForGenerationDelegate();

		private delegate void SyncUiWithPulsePatternDelegate(PulsePattern pulsePattern);

		private delegate bool CanDoReRunAfterCoolingDelegate();

		/// <summary>
		/// Row indices into tableLayoutTrigSync. Each uiShow*Panel method lists the rows that stay
		/// visible, and uiLayoutTableShowHideRows sets every other row to height 0.
		/// </summary>
		private const int TRIG_TBL_ROW_DESC = 0;

		private const int TRIG_TBL_ROW_EDGE_SELECT = 1;

		private const int TRIG_TBL_ROW_REPEAT_SELECT = 2;

		private const int TRIG_TBL_ROW_TRIGGER_DELAY = 3;

		private const int TRIG_TBL_ROW_FREQ_INTERNAL_SET = 4;

		private const int TRIG_TBL_ROW_FREQ_HIGH_SPEED = 5;

		private const int TRIG_TBL_ROW_STOP_AFTER = 6;

		private const int TRIG_TBL_ROW_STOP_AFTER_EXT = 7;

		private const int TRIG_TBL_ROW_HIGH_SPEED_REPEAT_FOR = 8;

		private const string MSG_PULSES_DISABLED_EXT_TRIG_TITLE = "Notice!";

		private const string MSG_PULSES_DISABLED_EXT_TRIG = "Last two rows (one \"0\" and one \"1\" state) have been disabled. First six rows are available.";

		private const string MANUAL_CAVILUX_SMART = "Smart_Manual.pdf";

		private const string MANUAL_CAVILUX_HF = "HF_Manual.pdf";

		private const string SOFTWARE_VERSION_STR = "5.1.0006";

		private const string XML_VERSION = "1.1";

		/// <summary>
		/// Text and colors for the generate button in its start and stop looks; as static fields
		/// they are shared by every Form1 instance.
		/// </summary>
		private static string buttonStartText_ = "Start";

		private static string buttonStopText_ = "Stop";

		private static string buttonSetText_ = "Set";

		private static string buttonChangeText_ = "Change";

		private static Color buttonStartFgColor_ = Color.Black;

		private static Color buttonStartBgColor_ = Color.LightGreen;

		private static Color buttonStopFgColor_ = Color.White;

		private static Color buttonStopBgColor_ = Color.Red;

		/// <summary>
		/// Cool-down monitor method.
		/// </summary>
		private void DoWaitCooling()
		{
			int progressPercents;
			int totalSeconds;
			PulseGenerator pulseGenerator;
			bool canReRun;
			try
			{
				// Must be set before the loop, because the loop runs only while it is true;
				// onClosing or the catch below clears it to end the countdown early.
				Form1.coolingDown_ = true;
				int secondsRemaining;
				pulseGenerator = this.signalGenerator_;
				if (pulseGenerator == null)
				{
					// With no generator the configured time is used, and a non-positive setting
					// falls back to the default cooling time.
					secondsRemaining = AppConfig.GetAppConfig().GetCoolingTimeSeconds();
					if (secondsRemaining <= 0)
					{
						secondsRemaining = (int)Module1.DEFAULT_COOLING_TIME_SECONDS;
					}
				}
				else
				{
					// When a generator exists, its current cooling time is used instead of the
					// config value; the cap below still applies.
					secondsRemaining = (int)pulseGenerator.GetCurrentCoolingTimeInSeconds();
				}
				// Clamps the wait to the maximum cooling time, so a large value reported by the device cannot
				// make the countdown longer than that cap.
				int maxSeconds = (int)Module1.MAX_COOLING_TIME_SECONDS;
				secondsRemaining = secondsRemaining > maxSeconds ? maxSeconds : secondsRemaining;
				totalSeconds = secondsRemaining;
				// The loop stops when the count reaches zero, when coolingDown_ is cleared
				// elsewhere, or when coolingDownThreadRunAllowed_ is cleared. Because each pass
				// sleeps one second, a stop request takes effect within about one second.
				while (Form1.coolingDownThreadRunAllowed_ && Form1.coolingDown_)
				{
					if (secondsRemaining <= 0)
					{
						// Clearing the flag lets the loop condition end the loop; the final 0 s /
						// 100% message is shown by the uiRunning_ block after the try.
						Form1.coolingDown_ = false;
					}
					else
					{
						int elapsedSeconds = totalSeconds - secondsRemaining;
						// Elapsed share of the total. For example, totalSeconds = 60 and secondsRemaining = 45
						// give 15/60*100 = 25%. totalSeconds is never 0 here, because secondsRemaining > 0
						// implies totalSeconds > 0.
						progressPercents = (int)Math.Floor((double)elapsedSeconds / totalSeconds * 100);
						progressPercents = Math.Max(0, Math.Min(100, progressPercents));
						// The message is shown before the decrement. With totalSeconds = 3 the
						// updates are 3 s at 0%, 2 s at 33% and 1 s at 66%, and then the count
						// reaches 0 and the loop ends.
						this.SetLaserCoolingTimeMessage(secondsRemaining, progressPercents);
						secondsRemaining--;
						Thread.Sleep(1000);
					}
				}
			}
			catch (System.Exception ex)
			{
				// Any failure ends cooling at once and shows the finished state. Execution then
				// continues to the re-run check below, so a failed countdown can still restart
				// generation.
				Form1.coolingDown_ = false;
				this.SetLaserCoolingTimeMessage(0, 100);
				this.DebugForm.AppendText(string.Concat("Pod poller error ", ex.Message));
			}

			// Skipped once the form is closing, because onClosing clears uiRunning_ before it
			// waits for this thread.
			if (Form1.uiRunning_)
			{
				this.SetLaserCoolingTimeMessage(0, 100);
				// The re-run needs three things: automatic re-run is allowed, the app is still in
				// the Running state, and the pending check passes.
				canReRun = this.CanDoReRunAfterCooling();
				if (!this.doNotRestartAfterCooling_ && this.state_ == ApplicationState.Running && canReRun)
				{
					// Starts generation again by the same path as a click on the generate button.
					this.DoButtonGenerateClick();
				}
			}
		}

		/// <summary>
		/// Returns the folder of the executing assembly with a trailing backslash, so callers such
		/// as validateLogFilePath and showDocumentUsingSystemProcessStart can append a file name
		/// directly.
		/// </summary>
		public static string getExeDirectory()
		{
			string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			if (!directoryName.EndsWith("\\"))
			{

				directoryName = string.Concat(directoryName, "\\" );
			}

			return directoryName;
		}

		/// <summary>
		/// Ties relative log paths to the exe folder. Null or empty input, full paths, and relative
		/// paths with a real folder part such as "logs\a.log" come back unchanged.
		/// </summary>
		public static string validateLogFilePath(string path)
		{
			if (path != null && path.Length > 0)
			{
				string directoryName = Path.GetDirectoryName(path);
				if (directoryName != null && directoryName.Length != 0)
				{
					// A root-relative name such as "\app.log" has the one-character directory "\",
					// and it becomes the exe folder plus "app.log".
					if (directoryName.Length == 1 && path.StartsWith("\\"))
					{
						path = string.Concat(Form1.getExeDirectory(), path.Substring(1));
					}
				}
				else
				{
					// A bare file name such as "app.log" has an empty directory part, and it
					// becomes the exe folder plus "app.log".
					path = string.Concat(Form1.getExeDirectory(), path);
				}
			}

			return path;
		}

		/// <summary>
		/// Returns rand() % 256 plus an offset for the state: 74 for Idle, 33 for Running and 11
		/// for Primed, where Primed also shows the value in a message box. Any other state gives
		/// -1. For example, rand() = 300 gives 44, so Idle returns 118.
		/// </summary>
		private int MyTestDelegateImpl(Form1.AppStateCont stateCont)
		{
			// In C# the remainder keeps the sign of the left operand, so the base lies in 0..255
			// only when rand() returns a non-negative value.
			int value = Module1.rand() % 256;
			switch (stateCont.State)
			{
				case ApplicationState.Idle:
				{
					value = value + 74;
					break;
				}
				case ApplicationState.Running:
				{
					value = value + 33;
					break;
				}
				case ApplicationState.Primed:
				{
					value = value + 11;
					MessageBox.Show(string.Concat("MyTestDelegateImpl generated value ", value), "Delegate Debug");
					return value;
				}
				default:
				{
					return -1;
				}
			}

			return value;
		}

		/// <summary>
		/// Does work only when called away from the UI thread. It then runs myTestDelegate_ on the
		/// button's thread with a Primed context and returns the result. On the UI thread it
		/// returns 0 without calling anything.
		/// </summary>
		private int MyTestDelegateCaller()
		{
			if (this.buttonGenerate.InvokeRequired)
			{
				object[] objArray = new object[1];
				objArray[0] = new Form1.AppStateCont(ApplicationState.Primed);
				// Invoke blocks until the delegate returns and hands back its int result boxed as
				// an object, which is why the cast is needed.
				int num = (int)this.buttonGenerate.Invoke(this.myTestDelegate_, objArray);
				MessageBox.Show(string.Concat("MyTestDelegateCaller rval= ", num), "Delegate Debug");

				return num;
			}

			return 0;
		}

		/// <summary>
		/// The static run flags are cleared first, so the cooling loop and the other loops see the
		/// stop request before the joins below. disposed_ makes the teardown run at most once even
		/// if closing is raised again.
		/// </summary>
		private void onClosing(object sender, FormClosingEventArgs e)
		{
			this.DebugForm.Hide();
			Form1.uiRunning_ = false;
			Form1.coolingDown_ = false;
			Form1.coolingDownThreadRunAllowed_ = false;
			if (!Form1.disposed_)
			{
				Form1.disposed_ = true;
				Pod pod = this.pod_;
				if (pod != null)
				{
					pod.UninitializeMx();
				}
				this.StopListen();
				Thread pollerThread = this.podPollerThread_;
				if (pollerThread != null && pollerThread.IsAlive)
				{
					// Each thread gets at most five seconds to finish, so closing cannot hang
					// forever; the fields are set to null whether or not the threads have ended.
					this.podPollerThread_.Join(5000);
				}
				Thread coolerThread = this.coolerThread_;
				if (coolerThread != null && coolerThread.IsAlive)
				{
					this.coolerThread_.Join(5000);
				}
				this.podPollerThread_ = null;
				this.coolerThread_ = null;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool showDocumentUsingSystemProcessStart(string strManualName)
		{
			string manualPath = null;
			try
			{
				// If building the path fails, manualPath stays null and Process.Start below throws,
				// which then reports the manual as not opened.
				manualPath = Form1.getExeDirectory();
				manualPath = string.Concat(manualPath, strManualName);
			}
			catch (System.Exception exception)
			{
				MessageBox.Show(exception.Message);
			}
			bool opened = false;
			try
			{
				Process.Start(manualPath);
				opened = true;
			}
			catch (Win32Exception win32Exception)
			{
				// Only this ErrorCode produces a message box; any other Win32Exception returns
				// false without telling the user.
				if (win32Exception.ErrorCode == -2147467259)
				{
					string message = "Could not open manual '";
					message = string.Concat(message, manualPath);
					message = string.Concat(message, "'\r\n\r\nReason:\r\n\r\n");
					message = string.Concat(message, win32Exception.Message);
					MessageBox.Show(message);
				}
			}
			catch (System.Exception exception1)
			{
				string message = "Could not open manual '";
				message = string.Concat(message, manualPath);
				message = string.Concat(message, "'\r\n\r\nReason:\r\n\r\n");
				message = string.Concat(message, exception1.Message);
				MessageBox.Show(message);
			}

			return opened;
		}

		private void menuItemHelpHelp_Click(object sender, EventArgs e)
		{
			this.showDocumentUsingSystemProcessStart(Form1.MANUAL_CAVILUX_SMART);
		}

		private void menuItemHelpHighFreq_Click(object sender, EventArgs e)
		{
			this.showDocumentUsingSystemProcessStart(Form1.MANUAL_CAVILUX_HF);
		}

		/// <summary>
		/// Queues the handler on the UI thread with BeginInvoke, so the caller does not wait.
		/// CompareExchange with comparand 1000 writes only when the flag holds 1000 and returns the
		/// current value, so the handler is queued only while the flag reads 0.
		/// </summary>
		public virtual void podUsbConnectionLostEvent(FTDIException ex)
		{
			if (Interlocked.CompareExchange(ref this.podUsbLostHandlerBusy_, 1, 1000) == 0)
			{
				object[] objArray = new object[1];
				objArray[0] = ex;
				this.BeginInvoke(this.podUsbLostDelegate_, objArray);
			}
		}

		/// <summary>
		/// Clears podPollerRunAllowed_ so the poller loop can exit, waits for it with no time
		/// limit, and then sets the flag back to true so a later poller may start.
		/// </summary>
		private void shutdownPodPollerThreads()
		{
			Form1.podPollerRunAllowed_ = false;
			Thread thread = this.podPollerThread_;
			if (thread != null && thread.IsAlive)
			{
				this.podPollerThread_.Join();
			}
			this.podPollerThread_ = null;
			Form1.podPollerRunAllowed_ = true;
		}

		/// <summary>
		/// Runs on the UI thread. The CompareExchange moves podUsbLostHandlerBusy_ from 0 to 1, so
		/// loss reports that arrive while the reconnect dialog is open are ignored. The flag is
		/// reset to 0 only on the success path.
		/// </summary>
		private void handlePodUsbConnectionLostEventImpl(FTDIException ex)
		{
			bool reconnected = false;
			bool flag2 = false;
			if (this.IsHandleCreated && Interlocked.CompareExchange(ref this.podUsbLostHandlerBusy_, 1, 0) == 0)
			{
				// The poller is stopped and the pod uninitialized before the first reconnect
				// attempt, so the poller is not running while the link is rebuilt.
				this.shutdownPodPollerThreads();
				this.pod_.UninitializeMx();
				this.toolStripStatusMessage.Text = "USB connection lost...";

				using (UsbReConnectForm usbReConnectForm = new UsbReConnectForm())
				{
					// Each Retry makes one reconnect attempt. Any other dialog result ends the
					// loop with reconnected still false.
					while (usbReConnectForm.ShowDialog() == DialogResult.Retry)
					{
						this.toolStripStatusMessage.Text = "Searching Control Unit...";
						reconnected = this.pod_.reConnectAndReInitializeMx();
						if (reconnected)
						{
							break;
						}
						else
						{
							// Update repaints the status text before the half-second pause,
							// because the UI thread stays busy inside this loop and would not
							// repaint otherwise.
							this.Update();
							Thread.Sleep(500);
							this.toolStripStatusMessage.Text = "USB connection lost...";
						}
					}
				}
				flag2 = !reconnected;
				if (!flag2)
				{
					Interlocked.Exchange(ref this.podUsbLostHandlerBusy_, 0);
					if (reconnected)
					{
						this.toolStripStatusMessage.Text = "USB connection restored!";
						// The restart is queued instead of being run inline, so it happens after
						// this handler has returned.
						this.BeginInvoke(this.reStartDelegate_);
					}
				}
				else
				{
					// After the user gives up, the app returns to Idle, and the controls are
					// synced with the current pattern and enabled again.
					this.state_ = ApplicationState.Idle;
					PulsePattern pattern = this.pulsePattern_;
					if (pattern != null)
					{
						this.SyncUiWithPulsePatternImpl(pattern);
					}
					this.EnableControlsAfterGeneration();
				}
			}
		}

		/// <summary>
		/// sender is null when SyncAndUpdateTrigSyncSettingPanel calls this to copy generator state
		/// into the UI; then only the check marks and the panel change. A real click writes
		/// internal-trigger settings to the generator and rebuilds the pattern view.
		/// </summary>
		private void menuItemIntSyncNoTrig_Click(object sender, EventArgs e)
		{
			this.menuItemIntSyncNoTrig.Checked = true;
			this.menuItemIntSyncExtTrig.Checked = false;
			this.menuItemExtSync.Checked = false;
			SpeedMode speedMode = this.signalGenerator_.GetSpeedMode();
			if (sender != null)
			{
				this.signalGenerator_.SetExtTriggerType(ExtTriggerType.NONE);
				this.signalGenerator_.SetTriggerMode(TriggerMode.INTERNAL);
				// High-speed frequency is turned on exactly when the generator's speed mode is
				// HIGH.
				this.signalGenerator_.SetFrequencyHighSpeedEnabled(speedMode == SpeedMode.HIGH);
				if (!this.radioButtonRepeatContinuous.Checked)
				{
					this.signalGenerator_.SetIntTriggerMode(IntTriggerMode.REPEAT);
				}
				else
				{
					this.signalGenerator_.SetIntTriggerMode(IntTriggerMode.INFINITE);
				}
				this.SwitchPulsePattern(this.pulsePattern_, true);
				this.UpdateAllChannelTimesAndFrequencies();
				this.UpdateGenerationControls();
			}
			if (speedMode != SpeedMode.HIGH)
			{
				this.uiShowNormalModeInternalSyncPanel();
			}
			else
			{
				this.uiShowHighSpeedInternalSyncPanel();
			}
			this.AdjustFormSize();
		}

		/// <summary>
		/// Follows the same null-sender rule. A real click sets the external trigger mode to
		/// INTERNAL_SETTINGS, takes the edge and repeat mode from the radio buttons, and then sets
		/// the trigger mode to EXTERNAL.
		/// </summary>
		private void menuItemIntSyncExtTrig_Click(object sender, EventArgs e)
		{
			this.menuItemIntSyncExtTrig.Checked = true;
			this.menuItemIntSyncNoTrig.Checked = false;
			this.menuItemExtSync.Checked = false;
			SpeedMode speedMode = this.signalGenerator_.GetSpeedMode();
			if (sender != null)
			{
				this.signalGenerator_.SetExtTriggerMode(ExtTriggerMode.INTERNAL_SETTINGS);
				this.signalGenerator_.SetFrequencyHighSpeedEnabled(speedMode == SpeedMode.HIGH);
				if (!this.radioButtonEdgeRising.Checked)
				{
					this.signalGenerator_.SetExtTriggerType(ExtTriggerType.FALLING_EDGE);
				}
				else
				{
					this.signalGenerator_.SetExtTriggerType(ExtTriggerType.RISING_EDGE);
				}
				if (!this.radioButtonRepeatContinuous.Checked)
				{
					this.signalGenerator_.SetIntTriggerMode(IntTriggerMode.REPEAT);
				}
				else
				{
					this.signalGenerator_.SetIntTriggerMode(IntTriggerMode.INFINITE);
				}
				this.signalGenerator_.SetTriggerMode(TriggerMode.EXTERNAL);
				this.SwitchPulsePattern(this.pulsePattern_, true);
				this.UpdateAllChannelTimesAndFrequencies();
				this.UpdateGenerationControls();
			}
			if (speedMode != SpeedMode.HIGH)
			{
				this.uiShowNormalModeInternalSyncExtTriggerPanel();
			}
			else
			{
				this.uiShowHighSpeedInternalSyncExtTriggerPanel();
			}
			this.AdjustFormSize();
		}

		/// <summary>
		/// Same null-sender rule. Unlike the two internal modes, external sync always turns
		/// high-speed frequency off.
		/// </summary>
		private void menuItemExtSync_Click(object sender, EventArgs e)
		{
			this.menuItemExtSync.Checked = true;
			this.menuItemIntSyncNoTrig.Checked = false;
			this.menuItemIntSyncExtTrig.Checked = false;
			SpeedMode speedMode = this.signalGenerator_.GetSpeedMode();
			if (sender != null)
			{
				this.signalGenerator_.SetTriggerMode(TriggerMode.EXTERNAL);
				// In high-speed mode only INFINITE is used. In normal mode the repeat radio button
				// chooses between REPEAT (stop after) and INFINITE.
				if (speedMode != SpeedMode.HIGH)
				{
					if (!this.radioButtonRepeatContinuous.Checked)
					{
						this.signalGenerator_.SetExtTriggerMode(ExtTriggerMode.REPEAT);
					}
					else
					{
						this.signalGenerator_.SetExtTriggerMode(ExtTriggerMode.INFINITE);
					}
				}
				else
				{
					this.signalGenerator_.SetExtTriggerMode(ExtTriggerMode.INFINITE);
				}
				if (!this.radioButtonEdgeRising.Checked)
				{
					this.signalGenerator_.SetExtTriggerType(ExtTriggerType.FALLING_EDGE);
				}
				else
				{
					this.signalGenerator_.SetExtTriggerType(ExtTriggerType.RISING_EDGE);
				}
				this.signalGenerator_.SetTriggerMode(TriggerMode.EXTERNAL);
				this.signalGenerator_.SetFrequencyHighSpeedEnabled(false);
				this.SwitchPulsePattern(this.pulsePattern_, true);
				this.UpdateAllChannelTimesAndFrequencies();
				this.UpdateGenerationControls();
			}
			if (speedMode != SpeedMode.HIGH)
			{
				this.uiShowNormalModeExternalSyncPanel();
			}
			else
			{
				this.uiShowHighSpeedExternalSyncPanel();
			}
			this.AdjustFormSize();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool intArrayContains(int valueKey, int[] values)
		{
			int index = 0;
			int length = values.Length;
			while (index < length)
			{
				if (values[index] != valueKey)
				{
					index = index + 1;
				}
				else
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Sets to height 0 every row that is not in visibleRows or that equals
		/// rowIdxForcedToBeHidden, and restores listed rows to their heights from
		/// visibleRowsHeights. A height of 0 marks a hidden row. For example, visibleRows {0,2,4,6}
		/// with forced row 6 leaves rows 1, 3, 5, 6 and any higher rows at 0. Passing -1 forces no
		/// row.
		/// </summary>
		private void uiLayoutTableShowHideRows(int[] visibleRows, float[] visibleRowsHeights, TableLayoutPanel panel, int rowIdxForcedToBeHidden)
		{
			// Suspending layout gathers all the height changes into one layout pass when
			// ResumeLayout(true) runs.
			panel.SuspendLayout();
			int count = panel.RowStyles.Count;
			for (int i = 0; i < count; i++)
			{
				if (rowIdxForcedToBeHidden == i || !this.intArrayContains(i, visibleRows))
				{
					// Heights and controls are changed only when the visibility actually changes.
					// visibleRowsHeights must have an entry for every row index.
					if (panel.RowStyles[i].Height != 0)
					{
						panel.RowStyles[i].Height = 0;
						this.uiLayoutTableShowHideRowControls(false, i, 2, panel);
					}
				}
				else
				{
					float rowHeight = visibleRowsHeights[i];
					if (panel.RowStyles[i].Height == 0)
					{
						panel.RowStyles[i].Height = rowHeight;
						this.uiLayoutTableShowHideRowControls(true, i, 2, panel);
					}
				}
			}
			panel.ResumeLayout(true);
		}

		private void uiShowNormalModeInternalSyncPanel()
		{
			this.labelSelectedTrigger.Text = "Internal sync, no external trig";
			int[] visibleRows = new int[] { TRIG_TBL_ROW_DESC, TRIG_TBL_ROW_REPEAT_SELECT, TRIG_TBL_ROW_FREQ_INTERNAL_SET, TRIG_TBL_ROW_STOP_AFTER };
			// TRIG_TBL_ROW_STOP_AFTER is hidden unless Stop After is checked; -1 hides nothing extra.
			int hiddenRow = !this.radioButtonStopAfter.Checked ? TRIG_TBL_ROW_STOP_AFTER : -1;
			// The form's layout is suspended too, so the form is laid out once after all rows have
			// changed.
			this.SuspendLayout();
			this.uiLayoutTableShowHideRows(visibleRows, this.tableLayoutTrigSyncRowHeights_, this.tableLayoutTrigSync, hiddenRow);
			this.ResumeLayout(true);
		}

		private void uiShowNormalModeInternalSyncExtTriggerPanel()
		{
			this.labelSelectedTrigger.Text = "Internal sync, external trig";
			int[] visibleRows = new int[] { TRIG_TBL_ROW_DESC, TRIG_TBL_ROW_EDGE_SELECT, TRIG_TBL_ROW_REPEAT_SELECT,
				TRIG_TBL_ROW_TRIGGER_DELAY, TRIG_TBL_ROW_FREQ_INTERNAL_SET, TRIG_TBL_ROW_STOP_AFTER };
			int hiddenRow = !this.radioButtonStopAfter.Checked ? TRIG_TBL_ROW_STOP_AFTER : -1;
			this.SuspendLayout();
			this.uiLayoutTableShowHideRows(visibleRows, this.tableLayoutTrigSyncRowHeights_, this.tableLayoutTrigSync, hiddenRow);
			this.ResumeLayout(true);
		}

		private void uiShowNormalModeExternalSyncPanel()
		{
			this.labelSelectedTrigger.Text = "External sync";
			int[] visibleRows = new int[] { TRIG_TBL_ROW_DESC, TRIG_TBL_ROW_EDGE_SELECT, TRIG_TBL_ROW_REPEAT_SELECT,
				TRIG_TBL_ROW_TRIGGER_DELAY, TRIG_TBL_ROW_STOP_AFTER_EXT };
			// In external sync the same rule applies to TRIG_TBL_ROW_STOP_AFTER_EXT, the external stop-after row.
			int hiddenRow = !this.radioButtonStopAfter.Checked ? TRIG_TBL_ROW_STOP_AFTER_EXT : -1;
			this.SuspendLayout();
			this.uiLayoutTableShowHideRows(visibleRows, this.tableLayoutTrigSyncRowHeights_, this.tableLayoutTrigSync, hiddenRow);
			this.ResumeLayout(true);
		}

		private void uiShowHighSpeedInternalSyncPanel()
		{
			this.labelSelectedTrigger.Text = "Internal sync, no external trig";
			// High-speed panels pass -1, so the stop-after choice never hides a row here; the
			// repeat-for row is shown instead of the stop-after rows.
			int[] visibleRows = new int[] { TRIG_TBL_ROW_DESC, TRIG_TBL_ROW_FREQ_HIGH_SPEED, TRIG_TBL_ROW_HIGH_SPEED_REPEAT_FOR };
			this.SuspendLayout();
			this.uiLayoutTableShowHideRows(visibleRows, this.tableLayoutTrigSyncRowHeights_, this.tableLayoutTrigSync, -1);
			this.ResumeLayout(true);
		}

		private void uiShowHighSpeedInternalSyncExtTriggerPanel()
		{
			this.labelSelectedTrigger.Text = "Internal sync, external trig";
			int[] visibleRows = new int[] { TRIG_TBL_ROW_DESC, TRIG_TBL_ROW_EDGE_SELECT, TRIG_TBL_ROW_TRIGGER_DELAY,
				TRIG_TBL_ROW_FREQ_HIGH_SPEED, TRIG_TBL_ROW_HIGH_SPEED_REPEAT_FOR };
			this.SuspendLayout();
			this.uiLayoutTableShowHideRows(visibleRows, this.tableLayoutTrigSyncRowHeights_, this.tableLayoutTrigSync, -1);
			this.ResumeLayout(true);
		}

		private void uiShowHighSpeedExternalSyncPanel()
		{
			this.labelSelectedTrigger.Text = "External sync";
			int[] visibleRows = new int[] { TRIG_TBL_ROW_DESC, TRIG_TBL_ROW_EDGE_SELECT, TRIG_TBL_ROW_TRIGGER_DELAY };
			this.SuspendLayout();
			this.uiLayoutTableShowHideRows(visibleRows, this.tableLayoutTrigSyncRowHeights_, this.tableLayoutTrigSync, -1);
			this.ResumeLayout(true);
		}

		/// <summary>
		/// Ignored while formsEventsDisabled_ is set, so Checked changes made in code do not reach
		/// the generator. Because the type is read before and after the change, the pattern is
		/// rebuilt only when the edge type actually changed.
		/// </summary>
		private void radioButtonEdgeRising_CheckedChanged(object sender, EventArgs e)
		{
			if (!this.formsEventsDisabled_)
			{
				ExtTriggerType extTriggerType = this.signalGenerator_.GetExtTriggerType();
				if (!this.radioButtonEdgeRising.Checked)
				{
					this.signalGenerator_.SetExtTriggerType(ExtTriggerType.FALLING_EDGE);
				}
				else
				{
					this.signalGenerator_.SetExtTriggerType(ExtTriggerType.RISING_EDGE);
				}
				if (extTriggerType != this.signalGenerator_.GetExtTriggerType())
				{
					this.SwitchPulsePattern(this.pulsePattern_, true);
				}
			}
		}

		/// <summary>
		/// Acts only on the first checked sync menu item and then returns. In normal speed it
		/// writes REPEAT or INFINITE into the trigger mode that item uses: the internal mode for
		/// the two internal items and the external mode for external sync. At high speed, or while
		/// events are disabled, nothing is written.
		/// </summary>
		private void radioButtonRepeatContinuous_CheckedChanged(object sender, EventArgs e)
		{
			MenuItem[] syncMenuItems = new MenuItem[] { this.menuItemIntSyncNoTrig, this.menuItemIntSyncExtTrig, this.menuItemExtSync };
			for (int i = 0; i < syncMenuItems.Length; i++)
			{
				if (!syncMenuItems[i].Checked)
				{
					continue;
				}
				if (!this.formsEventsDisabled_ && this.signalGenerator_.GetSpeedMode() == SpeedMode.NORMAL)
				{
					MenuItem menuItem = syncMenuItems[i];
					if (menuItem != this.menuItemIntSyncNoTrig && menuItem != this.menuItemIntSyncExtTrig)
					{
						if (menuItem == this.menuItemExtSync)
						{
							if (!this.radioButtonRepeatContinuous.Checked)
							{
								this.signalGenerator_.SetExtTriggerMode(ExtTriggerMode.REPEAT);
							}
							else
							{
								this.signalGenerator_.SetExtTriggerMode(ExtTriggerMode.INFINITE);
							}
						}
					}
					else if (!this.radioButtonRepeatContinuous.Checked)
					{
						this.signalGenerator_.SetIntTriggerMode(IntTriggerMode.REPEAT);
					}
					else
					{
						this.signalGenerator_.SetIntTriggerMode(IntTriggerMode.INFINITE);
					}
				}
				// PerformClick calls the checked menu handler again with a real sender, which
				// reapplies all trigger settings and refreshes the panel; not while the settings
				// are synced from the generator, whose menu item may not be checked yet.
				if (!this.formsEventsDisabled_ && this.signalGenerator_.GetSpeedMode() == SpeedMode.NORMAL)
				{
					syncMenuItems[i].PerformClick();
					return;
				}
				else
				{
					return;
				}
			}
		}

		/// <summary>
		/// Copies the generator's trigger settings into the radio buttons and menu, the reverse of
		/// the click handlers. formsEventsDisabled_ stays true throughout so that Checked changes
		/// do not feed back into the generator, and the menu handlers are called with a null sender
		/// so they only update check marks and panels.
		/// </summary>
		private void SyncAndUpdateTrigSyncSettingPanel()
		{
			this.formsEventsDisabled_ = true;
			if (this.signalGenerator_.GetTriggerMode() != TriggerMode.INTERNAL)
			{
				ExtTriggerMode extTriggerMode = this.signalGenerator_.GetExtTriggerMode();
				ExtTriggerType extTriggerType = this.signalGenerator_.GetExtTriggerType();
				// A NONE trigger type is not valid once an external trigger is in use, so it is
				// replaced with Rising.
				if (extTriggerType == ExtTriggerType.NONE)
				{
					this.signalGenerator_.SetExtTriggerType(ExtTriggerType.RISING_EDGE);
					this.signalGenerator_.SetTriggerMode(TriggerMode.EXTERNAL);
					if (!this.radioButtonEdgeRising.Checked)
					{
						this.radioButtonEdgeRising.Checked = true;
					}
				}
				else if (extTriggerType != ExtTriggerType.RISING_EDGE)
				{
					if (extTriggerType == ExtTriggerType.FALLING_EDGE && !this.radioButtonEdgeFalling.Checked)
					{
						this.radioButtonEdgeFalling.Checked = true;
					}
				}
				else if (!this.radioButtonEdgeRising.Checked)
				{
					this.radioButtonEdgeRising.Checked = true;
				}
				// With INTERNAL_SETTINGS the repeat choice comes from the internal trigger mode.
				// Other external modes carry it themselves, where INFINITE means continuous and
				// anything else means stop after.
				if (extTriggerMode == ExtTriggerMode.INTERNAL_SETTINGS)
				{
					if (this.signalGenerator_.GetIntTriggerMode() != IntTriggerMode.REPEAT)
					{
						if (!this.radioButtonRepeatContinuous.Checked)
						{
							this.radioButtonRepeatContinuous.Checked = true;
						}
					}
					else if (!this.radioButtonStopAfter.Checked)
					{
						this.radioButtonStopAfter.Checked = true;
					}
					this.signalGenerator_.SetFrequencyHighSpeedEnabled(this.signalGenerator_.GetSpeedMode() == SpeedMode.HIGH);
					this.menuItemIntSyncExtTrig_Click(null, null);
				}
				else
				{
					if (extTriggerMode == ExtTriggerMode.INFINITE)
					{
						if (!this.radioButtonRepeatContinuous.Checked)
						{
							this.radioButtonRepeatContinuous.Checked = true;
						}
					}
					else if (!this.radioButtonStopAfter.Checked)
					{
						this.radioButtonStopAfter.Checked = true;
					}
					// External sync runs with high-speed frequency turned off, as
					// menuItemExtSync_Click also sets.
					this.signalGenerator_.SetFrequencyHighSpeedEnabled(false);
					this.menuItemExtSync_Click(null, null);
				}
			}
			else
			{
				if (this.signalGenerator_.GetIntTriggerMode() != IntTriggerMode.REPEAT)
				{
					if (!this.radioButtonRepeatContinuous.Checked)
					{
						this.radioButtonRepeatContinuous.Checked = true;
					}
				}
				else if (!this.radioButtonStopAfter.Checked)
				{
					this.radioButtonStopAfter.Checked = true;
				}
				if (this.signalGenerator_.GetExtTriggerType() != ExtTriggerType.NONE)
				{
					// Without an external trigger, the trigger type is forced to NONE so it
					// stays consistent with the no-trigger mode.
					this.signalGenerator_.SetExtTriggerType(ExtTriggerType.NONE);
				}
				this.menuItemIntSyncNoTrig_Click(null, null);
			}
			// Events are turned back on before the repaint; Invalidate followed by Update makes
			// the group box redraw at once instead of at the next idle.
			this.formsEventsDisabled_ = false;
			this.groupBoxTrigSync.Invalidate();
			this.groupBoxTrigSync.Update();
		}

		/// <summary>
		/// Toggles the check mark, stores it in the config, and then rebuilds the pattern view, the
		/// channel times, the voltage controls and the form size in that order.
		/// </summary>
		private void menuItemShowMultipliers_Click(object sender, EventArgs e)
		{
			if (!this.formsEventsDisabled_)
			{
				this.menuItemShowMultipliers.Checked = !this.menuItemShowMultipliers.Checked;
				AppConfig.GetAppConfig().SetRowDurationMultipliersChecked(this.menuItemShowMultipliers.Checked);
				this.SwitchPulsePattern(this.pulsePattern_, true);
				this.UpdateAllChannelTimesAndFrequencies();
				this.doVoltageControlsLayout();
				this.AdjustFormSize();
			}
		}

		/// <summary>
		/// Channel 0's visible row count stands for all channels. If the chosen number differs from
		/// it, every channel of the current pattern gets the new count in both PulsePattern and the
		/// config, and the view is rebuilt; choosing the same number does nothing.
		/// </summary>
		private void menuItemSetNumberOfRows_Click(object sender, EventArgs e)
		{
			using (SelectNumberDialog selectNumberDialog = new SelectNumberDialog(2))
			{
				if (selectNumberDialog.ShowDialog(this) == DialogResult.OK)
				{
					int selectedNumber = selectNumberDialog.GetSelectedNumber();
					if (PulsePattern.GetChannelShowPulses(0) != selectedNumber)
					{
						AppConfig appConfig = AppConfig.GetAppConfig();
						int channelCount = this.pulsePattern_.GetChannelCount();
						for (int i = 0; i < channelCount; i++)
						{
							PulsePattern.SetChannelShowPulses(i, selectedNumber);
							appConfig.SetChannelsNumberOfVisibleRows(i, selectedNumber);
						}
						this.SwitchPulsePattern(this.pulsePattern_, true);
						this.UpdateAllChannelTimesAndFrequencies();
						this.Update();
					}
				}
			}
		}

		/// <summary>
		/// Acts only while the item is visible. The config is written only when it exists and its
		/// stored value differs from the new check state.
		/// </summary>
		private void menuItemAutoStartAfterCooling_Click(object sender, EventArgs e)
		{
			if (this.menuItemAutoStartAfterCooling.Visible)
			{
				bool isChecked = !this.menuItemAutoStartAfterCooling.Checked;
				this.menuItemAutoStartAfterCooling.Checked = isChecked;
				AppConfig appConfig = AppConfig.GetAppConfig();
				if (appConfig != null && isChecked != appConfig.GetRerunAfterCoolingBoxChecked())
				{
					appConfig.SetRerunAfterCoolingBoxChecked(isChecked);
					return;
				}
			}
		}

		/// <summary>
		/// Estimates the horizontal scale as the group box's actual width divided by its design
		/// width; for example, 600 px against a design width of 400 gives 1.5. The division is done
		/// in double.
		/// </summary>
		private double guessDpiScaleX()
		{
			double width = Module1.GEN_CONTROLS_DESIGN_WIDTH;
			Size size = this.groupBoxGenControls.Size;
			return size.Width / width;
		}

		private double guessDpiScaleY()
		{
			double height = Module1.GEN_CONTROLS_DESIGN_HEIGHT;
			Size size = this.groupBoxGenControls.Size;
			return size.Height / height;
		}

		/// <summary>
		/// A scale of 0 returns the value unchanged. Otherwise the scaled value plus the margin is
		/// rounded up: 100 at scale 1.25 with margin 2 gives 127, and at scale 1.255 it gives 128.
		/// </summary>
		private int dpiScaleWidth(int xValue, double margin)
		{
			double scale = this.xDpiScale_;
			if (scale == 0)
			{
				return xValue;
			}
			else
			{
				return (int)Math.Ceiling(xValue * scale + margin);
			}
		}

		/// <summary>
		/// Same rule as dpiScaleWidth, using the vertical scale yDpiScale_.
		/// </summary>
		private int dpiScaleHeight(int yValue, double margin)
		{
			double scale = this.yDpiScale_;
			if (scale == 0)
			{
				return yValue;
			}
			else
			{
				return (int)Math.Ceiling(yValue * scale + margin);
			}
		}

		/// <summary>
		/// Context for delegates.
		/// </summary>
		private class AppStateCont
		{
			/// <summary>
			/// Holds an ApplicationState so it can travel in the object[] argument of
			/// Control.Invoke, as MyTestDelegateCaller passes it to MyTestDelegateImpl.
			/// </summary>
			private ApplicationState state_;

			/// <summary>
			/// Constructs a new delegate context.
			/// </summary>
			/// <param name="state">Delegate state.</param>
			public AppStateCont(ApplicationState state)
			{
				this.state_ = state;
			}

			/// <summary>
			/// Gets / sets delegate state.
			/// </summary>
			public ApplicationState State
			{
				get
				{
					return this.state_;
				}
				set
				{
					this.state_ = value;
				}
			}
		}
	}
}
