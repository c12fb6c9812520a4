using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Cyravia
{
	/// <summary>
	/// Start-up of the main form: builds its parts, opens the control unit and runs the UI POD
	/// poller.
	/// </summary>
	public partial class Form1 : Form, IPodEvents
	{
		// Channel panel layout (createPulsePanel, CreateTimeBox and its siblings), in pixels.
		private const int textHeight_ = 22;
		private const int channelPanelInnerWidth = XConst.CHANNEL_PANEL_FULL_WIDTH - 16;
		private const int freqCaptionWidth = 60;
		private const int channelLabelOffset = 4;

		private DebugForm DebugForm = new DebugForm();

		public Form1()
		{
			InitializeComponent();

			// The window runs: threads started from here on may run.
			uiRunning_ = true;
			coolingDownThreadRunAllowed_ = true;
			podPollerRunAllowed_ = true;
			disposed_ = false;

			initialNumChannels_ = Util.nChannels_;
			pulseControls_ = new ArrayList[initialNumChannels_];
			timeControls_ = new ArrayList[initialNumChannels_];
			multiplierControls_ = new ArrayList[initialNumChannels_];
			for (int i = 0; i < initialNumChannels_; i++)
			{
				pulseControls_[i] = new ArrayList();
				timeControls_[i] = new ArrayList();
				multiplierControls_[i] = new ArrayList();
			}
			panelChannelPulsePatterns_ = new ArrayList();
			panelChannelLabels_ = new ArrayList();
			panelChannels_ = new ArrayList();
			timeLabels_ = new ArrayList();
			freqLabels_ = new ArrayList();

			laserCoolingStateSetter_ = new LaserCoolingStateSetter(SetLaserCoolingTimeMessageImpl);
			buttonGenerateClickDelegate_ = new ButtonGenerateClickDelegate(buttonGenerate_Click);
			canDoReRunAfterCoolingDelegate_ = new CanDoReRunAfterCoolingDelegate(CanDoReRunAfterCoolingImpl);
			finishSignalGenerationDelegate_ = new FinishSignalGenerationDelegate(FinishSignalGenerationImpl);
			remoteStartDelegate_ = new RemoteStartDelegate(RemoteStartWithDelegateImpl);
			remoteLoadFileDelegate_ = new RemoteLoadFileDelegate(RemoteLoadFileWithDelegateImpl);
			remoteChangeStateDelegate_ = new RemoteChangeStateDelegate(RemoteChangeStateWithDelegateImpl);
			disableControlsForGenerationDelegate_ = new DisableControlsForGenerationDelegate(DisableControlsForGenerationImpl);
			syncUiWithPulsePatternDelegate_ = new SyncUiWithPulsePatternDelegate(SyncUiWithPulsePatternImpl);
			myTestDelegate_ = new MyTestDelegate(MyTestDelegateImpl);
			podUsbLostDelegate_ = new PodUsbConnectionLostEvent(handlePodUsbConnectionLostEventImpl);
			reStartDelegate_ = new ReStartAfterUsbConnectionLost(startNewUiPodPollerThread);

			statusMessageOrigFont_ = toolStripStatusMessage.Font;
			laserCoolingFont_ = new Font(statusMessageOrigFont_, FontStyle.Bold);
			xDpiScale_ = guessDpiScaleX();
			yDpiScale_ = guessDpiScaleY();
			groupBoxAbsMinWidth_ = groupBoxGenControls.Width;
			tableLayoutTrigSyncRowHeights_ = new float[tableLayoutTrigSync.RowStyles.Count];
			for (int i = 0; i < tableLayoutTrigSyncRowHeights_.Length; i++)
			{
				tableLayoutTrigSyncRowHeights_[i] = tableLayoutTrigSync.RowStyles[i].Height;
			}

			AppConfig cfg = AppConfig.GetAppConfig();
			for (int i = 0; i < initialNumChannels_; i++)
			{
				PulsePattern.SetChannelEnabled(i, cfg.GetChannelEnabled(i));
				PulsePattern.SetChannelShowPulses(i, cfg.GetChannelsNumberOfVisibleRows(i));
				PulsePattern.SetMaxDcTime(i, cfg.GetMaxDcTime(i));
				PulsePattern.SetMaxHSDcTime(i, cfg.GetMaxHSDcTime(i));
				PulsePattern.SetTcTime(i, cfg.GetTcTime(i));
				PulsePattern.SetTmTime(i, cfg.GetTmTime(i));
				PulsePattern.SetTotalTmTime(i, cfg.GetTotalTmTime(i));
				PulsePattern.SetCoolingTimeEqDc(i, cfg.GetCoolingTimeEqDc(i));
			}
			menuItemShowMessages.Checked = cfg.GetShowMessages();
			menuItemShowMultipliers.Checked = cfg.GetRowDurationMultipliersChecked();
			menuItemAutoStartAfterCooling.Checked = cfg.GetRerunAfterCoolingBoxChecked();
			port_ = cfg.GetRemotePort();
			checkBoxRemoteMode.Visible = (port_ != 0);
			defaultFile_ = cfg.GetDefaultFilePath();
			userLogFile_ = cfg.GetUserLogFilePath();
			defaultLogFile_ = validateLogFilePath(cfg.GetDefaultLogFilePath());
			currentDir_ = Directory.GetCurrentDirectory();

			ILogger logger = new ConsoleLogger();
			pod_ = new Pod(this, logger);
			pod_.SetClient(new PodClient(podControl_Done));
			signalGenerator_ = new PulseGenerator(pod_, cfg.GetMaxHighSpeedRepeatTimeSeconds(), logger);
			signalGenerator_.SetSettingCoolingTimeInSeconds((uint)cfg.GetCoolingTimeSeconds());
			state_ = ApplicationState.Idle;

			redColorMinIndex_ = 0;
			for (int i = 0; i < initialNumChannels_; i++)
			{
				createPulsePanel(i);
			}
			checkAndUpdateSmartLaserPresence(cfg, null);
			LoadFile(defaultFile_);
			if (pulsePattern_ == null)
			{
				// New patterns start at the configured minimum channel voltages, as in File > New.
				PulsePattern.SetLaserVoltages(cfg.GetChannelMinVoltages());
				pulsePattern_ = PulsePattern.CreateDefault(initialNumChannels_);
			}
		}

		private void Form1_Shown(object sender, EventArgs e)
		{
			// The control unit is the first D2XX device.
			FTDIDevInfo[] devices = Pod.ListDevicesMx();
			if (devices.Length > 0)
			{
				podIdOk = pod_.InitializeMx(0, devices[0]);
			}
			startNewUiPodPollerThread();

			SwitchPulsePattern(pulsePattern_, false);
			UpdateGenerationControls();
			SyncAndUpdateTrigSyncSettingPanel();
			checkAndUpdateSmartLaserPresence(AppConfig.GetAppConfig(), pulsePattern_);
			initVoltageControls();
			doVoltageControlsLayout();
			updateButtons();
			AdjustFormSize();

			toolStripStatusMessage.Text = podIdOk ? "Control Unit found: " + devices[0] : "No Control Unit found";
		}

		/// <summary>
		/// UI POD poller thread: a unit found generating while the window is not Running (a unit
		/// left running) brings the window in line with the unit's own settings and pattern.
		/// </summary>
		private void DoPollPod()
		{
			while (IsPodPollerRunAllowed())
			{
				PulsePattern podPattern = null;
				// monitor_ keeps the check apart from starting and stopping; never waited on for
				// long, since the UI thread may hold it.
				if (podIdOk && Monitor.TryEnter(monitor_, 100))
				{
					try
					{
						// Generating without this program's worker: a unit left running.
						if (state_ != ApplicationState.Running && !pod_.isWorkerAlive())
						{
							uint podState = pod_.GetPodStateMx();
							if (podState == (uint)POD_RESPONSE.State_Response_Active || podState == (uint)POD_RESPONSE.State_Response_Pulsing)
							{
								podPattern = signalGenerator_.ImportPulsePattern(pod_.ReadSettingsMx());
							}
						}
					}
					catch (FTDIException ex)
					{
						if (pod_.usbConnectionLostEventExceptionFilter(ex))
						{
							podUsbConnectionLostEvent(ex);
							return;
						}
					}
					finally
					{
						Monitor.Exit(monitor_);
					}
				}

				if (podPattern != null)
				{
					// Posted, not invoked: the UI thread may be joining this thread.
					BeginInvoke(new Func<ApplicationState>(syncUiWithPodStateImpl));
					IAsyncResult synced = BeginInvoke(syncUiWithPulsePatternDelegate_, podPattern);
					while (!synced.IsCompleted && IsPodPollerRunAllowed())
					{
						Thread.Sleep(50);
					}
				}
				Thread.Sleep(500);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool CanDoReRunAfterCooling()
		{
			if (buttonGenerate.InvokeRequired)
			{
				return (bool)buttonGenerate.Invoke(canDoReRunAfterCoolingDelegate_);
			}
			return CanDoReRunAfterCoolingImpl();
		}

		/// <summary>
		/// Shows or hides the controls in the given row of a table layout.
		/// </summary>
		private void uiLayoutTableShowHideRowControls(bool show, int row, int columns, TableLayoutPanel panel)
		{
			for (int column = 0; column < columns; column++)
			{
				Control control = panel.GetControlFromPosition(column, row);
				if (control != null)
				{
					control.Visible = show;
				}
			}
		}
	}
}
