using System;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.Net.Sockets;

using Cyravia;

namespace Cyravia
{
  // =======================================================================================
  // =======================================================================================
  // =======================================================================================
  public partial class Form1 : Form, IPodEvents
  {
    // -----------------------------------------------------------------------------
    // Static messages and state
    // -----------------------------------------------------------------------------
    private static bool lastTwoDisabled = false;    // Keeps track of a two channel pair disabled message buildup
    private static volatile bool coolingDown_ = false;
    private static object monitor_ = new object();
    private static object monitorGenerateClick_ = new object();

    private bool podIdOk = false; // Pod ID verified or not

    // Cooling down helpers
    private bool doNotRestartAfterCooling_;     // Normally do restart, but can be turned off.

    private LaserCoolingStateSetter laserCoolingStateSetter_;
    private ButtonGenerateClickDelegate buttonGenerateClickDelegate_;

    // Cooling down - invokes from arbitrary thread so needs to make UI calls this way as 'cooling'
    // thread completion is done using arbitrary thread to cause generate signals button pressed.
    private CanDoReRunAfterCoolingDelegate canDoReRunAfterCoolingDelegate_;
    // Cooling down - to update state in queue invoked methods
    private FinishSignalGenerationDelegate finishSignalGenerationDelegate_;
    // Remote
    private RemoteStartDelegate remoteStartDelegate_;
    private RemoteLoadFileDelegate remoteLoadFileDelegate_;
    private RemoteChangeStateDelegate remoteChangeStateDelegate_;
    private MenuItem menuItemHelpHighFreq;
    private MenuItem menuItemSeparator4;

    private DisableControlsForGenerationDelegate disableControlsForGenerationDelegate_;    // Used to sync button and controls in case not started generation
    private SyncUiWithPulsePatternDelegate syncUiWithPulsePatternDelegate_;

    // Unit test invoke helper
    private MyTestDelegate myTestDelegate_;

    // Pod communciation lost handling
    private PodUsbConnectionLostEvent podUsbLostDelegate_;
    private int podUsbLostHandlerBusy_ = 0;    // 1 while a USB-lost handler runs
    private ReStartAfterUsbConnectionLost reStartDelegate_;


    // -----------------------------------------------------------------------------
    // UI Laser cooling indications
    // -----------------------------------------------------------------------------
    private System.Drawing.Font laserCoolingFont_;        // Font for indicating the cooling stage
    private System.Drawing.Font statusMessageOrigFont_;   // To restore it for regular messages

    // -----------------------------------------------------------------------------
    // Windows designer generated
    // -----------------------------------------------------------------------------
    private System.Windows.Forms.ToolTip formToolTip;
    private System.Windows.Forms.Panel panelBackground;
    private System.Windows.Forms.TableLayoutPanel tableMainLayout;
    private System.Windows.Forms.GroupBox groupBoxGenControls;
    private System.Windows.Forms.StatusStrip statusStrip;
    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusMessage;
    private System.Windows.Forms.ToolStripProgressBar toolStripProgressLaserCooling;
    private System.Windows.Forms.GroupBox groupBoxTrigSync;
    private System.Windows.Forms.TableLayoutPanel tableLayoutTrigSync;
    private System.Windows.Forms.Panel panelRepeatOptions;
    private System.Windows.Forms.RadioButton radioButtonStopAfter;
    private System.Windows.Forms.RadioButton radioButtonRepeatContinuous;
    private System.Windows.Forms.Label labelSelectedTrigger;
    private System.Windows.Forms.Panel panelEdgeOptions;
    private System.Windows.Forms.RadioButton radioButtonEdgeFalling;
    private System.Windows.Forms.RadioButton radioButtonEdgeRising;
    private System.Windows.Forms.MenuItem menuTrigSync;
    private System.Windows.Forms.MenuItem menuItemIntSyncNoTrig;
    private System.Windows.Forms.MenuItem menuItemIntSyncExtTrig;
    private System.Windows.Forms.MenuItem menuItemExtSync;
    private System.Windows.Forms.MenuItem menuItemShowMultipliers;
    private System.Windows.Forms.MenuItem menuItemSetNumberOfRows;

    // Row used to collapse/enbale/disable selected trigger mode parameter controls
    // as in some modes control need not be available.
    // Need index as a row can be added by developers, but these indeces MUST remain
    // unchanged for this layout code to work.
    private float[] tableLayoutTrigSyncRowHeights_;
    private bool[] smartLaserPresentByChannel_;
    private bool atLeastOneSmartChannelFound_ = false;
    private System.Windows.Forms.MenuItem menuItemAutoStartAfterCooling;

    // Where we wish the form was
    private System.Drawing.Size autoComputedFormSize_;
    private int groupBoxAbsMinWidth_;
    private double xDpiScale_;
    private double yDpiScale_;
    private System.Windows.Forms.MainMenu mainMenu1;
    private System.Windows.Forms.Label labelChannel1;
    private System.Windows.Forms.Button buttonGenerate;
    private System.Windows.Forms.GroupBox groupBoxPulsePattern;
    private System.Windows.Forms.Label labelNormalTriggerFrequency;
    private System.Windows.Forms.Label labelTriggerStopAfterReps;
    private System.Windows.Forms.NumericUpDown numericUpDownStopAfter;
    private System.Windows.Forms.NumericUpDown numericUpDownTriggerExtStopAfter;
    private System.Windows.Forms.Label labelTriggerExternalStopAfterReps;
    private System.Windows.Forms.ContextMenu contextMenu1;
    private System.Windows.Forms.Panel panelPulsePattern;
    private System.Windows.Forms.Label labelChannel1FValue;
    private System.Windows.Forms.Label labelChannel1FLabel;
    private System.Windows.Forms.Label labelChannel1TValue;
    private System.Windows.Forms.Label labelChannel1TLabel;
    private System.Windows.Forms.Panel panelChannel1PulsePattern;
    private System.Windows.Forms.Panel panelChannel1;
    private System.Windows.Forms.Panel panelChannel1FreqInfo;
    private System.Windows.Forms.NumericUpDown upDownChannel1Time1;
    private System.Windows.Forms.NumericUpDown upDownChannel1Pulse1;
    private System.Windows.Forms.NumericUpDown upDownChannel1Multiplier1;
    private System.Windows.Forms.MenuItem menuFile;
    private System.Windows.Forms.MenuItem menuItemFileOpen;
    private System.Windows.Forms.MenuItem menuItemFileExit;
    private System.Windows.Forms.MenuItem menuSetup;
    private System.Windows.Forms.MenuItem menuHelp;
    private System.Windows.Forms.MenuItem menuItemHelpAbout;
    private System.Windows.Forms.MenuItem menuItemFileNew;
    private System.Windows.Forms.MenuItem menuItemFileSave;
    private System.Windows.Forms.MenuItem menuItemFileSaveAs;
    private System.Windows.Forms.MenuItem menuItemSeparator1;
    private System.Windows.Forms.MenuItem menuItemSeparator2;
    private System.Windows.Forms.MenuItem menuItemSeparator3;
    private System.Windows.Forms.MenuItem menuItemSetupSettings;
    private System.Windows.Forms.MenuItem menuItemAddPulseState;
    private System.Windows.Forms.MenuItem menuItemRemovePulseState;
    private System.Windows.Forms.MenuItem menuItemHelpHelp;
    private System.Windows.Forms.Label labelMultiplier;
    private System.Windows.Forms.Label labelState;
    private System.Windows.Forms.Label labelTime;
    private System.Windows.Forms.NumericUpDown numericUpDownTriggerDelayUs;
    private System.Windows.Forms.Label labelTriggerDelayUs;
    private System.Windows.Forms.RadioButton radioButtonSpeedNormal;
    private System.Windows.Forms.RadioButton radioButtonSpeedHigh;
    private System.Windows.Forms.GroupBox groupBoxSpeed;
    private System.Windows.Forms.Button buttonSet;
    private System.Windows.Forms.Label labelHighSpeedRepeatTimeMs;
    private System.Windows.Forms.NumericUpDown numericUpDownHighSpeedRepeatForTime;
    private System.Windows.Forms.Label labelHighSpeedFreqHz;
    private System.Windows.Forms.NumericUpDown numericUpDownHighSpeedFreqHz;
    private System.Windows.Forms.CheckBox checkBoxRemoteMode;
    private System.Windows.Forms.NumericUpDown numericUpDownVoltage1;
    private System.Windows.Forms.NumericUpDown numericUpDownVoltage2;
    private System.Windows.Forms.NumericUpDown numericUpDownVoltage3;
    private System.Windows.Forms.NumericUpDown numericUpDownVoltage4;
    private System.Windows.Forms.GroupBox groupBoxVoltages;
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.NumericUpDown numericUpDownInternalFrequencyHz;
    private System.Windows.Forms.MenuItem menuItemShowMessages;

    // POD poller
    private System.Threading.Thread podPollerThread_ = null;

    // Cooling thread
    private System.Threading.Thread coolerThread_ = null;

    // In case there are problems.
    private uint podPollerThreadIdCntr_ = 0;
    private uint coolerThreadIdCntr_ = 0;

    private static volatile bool uiRunning_ = false;

    // This is used to ensure no new cooling thread can be started while old is executing
    // The coolingDown_ state is used to do not handle state changes when cooling down 
    // was not started locally (i.e. from this UI)
    private static volatile bool coolingDownThreadRunAllowed_;

    // Used so the poller is not started within a thread that is not responding to stop requests
    private static volatile bool podPollerRunAllowed_;

    private static bool disposed_ = false;

    private bool formsEventsDisabled_ = false;
    private bool generateClickEventsDisabled_ = false;

    private bool remoteModeEnabled_ = false;

    private int initialNumChannels_;
    private int currentNumChanels_;
    private int pulsePatternPanelWidth_;
    private int layoutStyle_;

    private string currentFile_;
    private string currentDir_;
    private string defaultFile_;
    private string defaultLogFile_;
    private string userLogFile_;

    // Controls that are displayed in red due to some invalid pulse pattern setting (negative pulse etc)
    private int redColorMinIndex_ = -1;

    // will contain info about controls. Each array element is per channel 
    // Size of these will contain same num of elements, that is - array size (e g 8) 
    // prior to any being added (each element is a valid empty list at that point)
    private ArrayList[] pulseControls_;
    private ArrayList[] timeControls_;
    private ArrayList[] multiplierControls_;

    // Will contain vectors of time, frequency hz and frequncy MHz labels 
    private ArrayList panelChannelPulsePatterns_;
    private ArrayList panelChannelLabels_;
    private ArrayList panelChannels_;
    private ArrayList timeLabels_;
    private ArrayList freqLabels_;
    
    private ApplicationState state_;

    private PulsePattern pulsePattern_;

    private Pod pod_;

    private PulseGenerator signalGenerator_;

    // Remote support
    private System.Threading.Thread remoteWorker_;

    // Data received over port
    private uint port_;
    private bool listening_;
    private bool remoteMgnAllowed_;
    private TcpListener tcpListener_;
    private TcpClient tcpClient_;
    private NetworkStream networkStream_;
    private int remoteState_;

    /// <summary>
    /// Searches pulse pattern for row (per channel) in which at least 1 pulse exists 
    /// </summary>
    /// <param name="pulsePattern">Pulse pattern to be checked</param>
    /// <returns>Maximum number of pulses visible extracted from pulse pattern</returns>
    private int findMaximumNumOfPulseRowsVisible(PulsePattern pulsePattern)
    {
      Debug.Assert(null != pulsePattern);

      // Starts at Int32.MinValue so the first channel's count always wins the Max; the loop always
      // runs Util.nChannels_ times, so the result is never left at MinValue.
      int retVal = Int32.MinValue;

      // Fixed count of Util.nChannels_ channels, matching the per-channel arrays; the show pulses
      // count is read through the static PulsePattern accessor, not through the pulsePattern
      // argument.
      for (int i = 0; i < Util.nChannels_; ++i)
      {
        // Example: channels showing 1, 3, 2, 0, 0, 0, 0, 0 rows give 3, the number of rows the
        // pulse grid must show.
        retVal = Math.Max(retVal, PulsePattern.GetChannelShowPulses(i));
      }

      return retVal;
    }


    /// <summary>
    /// All channels (in pulse pattern) assume show pulses as whatever is passed 
    /// in the argumnet' numOfRowsVisible
    /// </summary>
    /// <param name="numOfRowsVisible">Number of visible rows for all channels</param>
    /// <param name="pulsePattern">Pulse pattern to be checked</param>
    private void unifyNumOfPulseRowsVisible(int numOfRowsVisible, PulsePattern pulsePattern)
    {
      Debug.Assert(null != pulsePattern);

      // Writes the same count to all channels through the static accessor; the pulsePattern
      // argument is only checked against null.
      for (int i = 0; i < Util.nChannels_; ++i)
        PulsePattern.SetChannelShowPulses(i, numOfRowsVisible);
    }

    // This is UI - visible only controls layout
    private void doVoltageControlsLayout()
    {
      NumericUpDown[] voltageControls = new NumericUpDown[4];

      // When no voltage control is visible the whole voltage group is hidden and taken out of the
      // main layout, so it leaves no empty band.
      if (!numericUpDownVoltage1.Visible && !numericUpDownVoltage2.Visible &&
               !numericUpDownVoltage3.Visible && !numericUpDownVoltage4.Visible)
      {
        groupBoxVoltages.Visible = false;
        groupBoxVoltages.Height = 0;

        tableMainLayout.Controls.Remove(groupBoxVoltages);
        // Row 3 of the main layout is taken to be the voltage row; its height is zeroed so the
        // remaining rows close up.
        tableMainLayout.RowStyles[3].Height = 0; // Float
      }
      else
      {
        // The group is made as wide as the pulse pattern group so that the channel panel positions
        // used below line up with it.
        groupBoxVoltages.Width = groupBoxPulsePattern.Width; // For the centering to work correctly

        // Disabled ones will not affect spacing
        voltageControls[0] = numericUpDownVoltage1;
        voltageControls[1] = numericUpDownVoltage2;
        voltageControls[2] = numericUpDownVoltage3;
        voltageControls[3] = numericUpDownVoltage4;

        // Voltage control i belongs to channel j = 1, 3, 5, 7, the odd numbered laser channels;
        // e.g. the third control is centred under channel panel 5.
        for (int i = 0, j = 1; i < voltageControls.Length; ++i, j += 2)
        {
          // Hidden controls are not moved and take no part in the spacing.
          if (voltageControls[i].Visible)
          {
            System.Windows.Forms.Panel channelPanel = GetChannelPanel(j);
            // Example: a 120 wide panel and an 80 wide control give an offset of 20, which centres
            // the control under its channel.
            int offs = (channelPanel.Width - voltageControls[i].Width) / 2;
            // A control wider than its panel would get a negative offset; clamping to 0 lines it
            // up with the panel's left edge instead.
            offs = Math.Max(offs, 0);

            voltageControls[i].Left = channelPanel.Left + offs;
          }
        }
      }

      return;
    }

    /// <summary>
    /// Checks pattern for smart laser configurations. 
    /// Rule: Laser channel (1, 3, 5, 7) is smart if
    ///  user configured for this channel and it is enabled - in Spec file all 
    ///  may be true regardless.
    /// For non smart one we must enforce rules.
    /// </summary>
    /// <param name="appConfig">Global application configuration</param>
    /// <param name="pattern">Current pattern</param>
    /// <returns>True if at least one of the channels is configured as smart</returns>
    private bool checkAndUpdateSmartLaserPresence(AppConfig appConfig, PulsePattern pattern)
    {
      Debug.Assert(null != appConfig);

      bool atLeastOneConfiguredSmart = false;

      // The array is made on first use and kept afterwards, so every call overwrites every entry
      // in place.
      if (null == smartLaserPresentByChannel_)
        smartLaserPresentByChannel_ = new bool[Util.nChannels_];

      for (int i = 0; i < Util.nChannels_; ++i)
      {
        // A channel counts as smart only when the configuration marks it smart and the channel is
        // enabled; a channel marked smart but disabled stays false. Enabled state is read through
        // the static PulsePattern accessor, and the pattern argument is not used.
        smartLaserPresentByChannel_[i] = appConfig.isLaserChannelSmartLaser(i) && PulsePattern.GetChannelEnabled(i);
        // Any one smart channel makes the result true; the per-channel flags stay in
        // smartLaserPresentByChannel_ for later use.
        atLeastOneConfiguredSmart |= smartLaserPresentByChannel_[i];
      }

      return atLeastOneConfiguredSmart;
    }

    /// <summary>
    /// Starts a new background thread for polling the POD 
    /// </summary>
    void startNewUiPodPollerThread()
    {
      DebugForm.AppendText("Init Poll thread");
      // A fresh Thread object is made on every call, and podPollerThread_ then refers only to the
      // newest poller.
      podPollerThread_ = new System.Threading.Thread(this.DoPollPod);
      // The counter gives every poller thread its own name, so restarted pollers can be told apart
      // in debugging.
      podPollerThread_.Name = "UI POD poller thread " + podPollerThreadIdCntr_;
      podPollerThread_.Start();
      // The counter goes up only after Start is called; a uint wraps back to 0 rather than
      // failing.
      podPollerThreadIdCntr_ = podPollerThreadIdCntr_ + 1; DebugForm.AppendText("Poll thread start called");
    }

    /// <summary>
    /// Checks pod to sync appropriately the UI. This is called by UI when POD state
    /// and UI state do not match - only mismatch can be in pulsing state. Then the UI goes into
    /// generating sstate and stops communication with POD - re-started still in follow POD poller mode.
    /// Looks like this is fine to do it from UI thread.
    /// </summary>
    /// <returns>State set to UI</returns>
    private ApplicationState syncUiWithPodStateImpl()
    {
      // Only Active and Pulsing are handled as running states; every other response, failures
      // included, falls to the idle branch.
      POD_RESPONSE podResponse = (POD_RESPONSE)pod_.GetPodStateMx();
      if (podResponse == POD_RESPONSE.State_Response_Active)
      {
        DebugForm.AppendText("POD in State_Response_Active");
        // Active and Pulsing replies both put the UI into Running.
        state_ = ApplicationState.Running;
      }
      else if (podResponse == POD_RESPONSE.State_Response_Pulsing)
      {
        DebugForm.AppendText("POD in State_Response_Pulsing");
        state_ = ApplicationState.Running;
      }
      else
      {
        DebugForm.AppendText("POD in idle state");
        // If the device is idle, Idle is kept so edits in progress are not lost; any other UI
        // state falls back to Idle.
        if (ApplicationState.Idle == state_)
        {
          // Nothing
        }
        else
          state_ = ApplicationState.Idle;
      }

      // This also runs when the UI was already Running, whatever reply the device gave.
      if (ApplicationState.Running == state_)
      {
        // The pulsing state is passed to the device's generation call before the controls are
        // disabled, so the screen only locks once that call has returned.
        pod_.Generate(false, true);
        // The controls are locked to match the pulsing state, so settings cannot be edited while
        // the device is pulsing.
        DisableControlsForGeneration();
      }

      return state_;
    }
  }
}
