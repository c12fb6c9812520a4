/*
 * Handles the main window's file menu, settings and help commands, arming and disarming the pulse
 * generator, and the window's updates when generation ends. Settings files are XML documents whose
 * root holds a SignalGeneratorControl section and a PulsePattern section: SaveFile writes them,
 * while LoadFile and RemoteLoadFile read them back and fall back to PulsePattern.InternalizeOld
 * when the XML cannot be parsed. The state_ field gates the commands, so New, Open, Save, Save As
 * and Settings run only while Idle. buttonSet_Click moves Idle to Primed and Primed back to Idle,
 * and podControl_Done moves Running to Primed. Remote requests reach the UI thread through the
 * WithDelegate methods, which marshal onto buttonGenerate's thread with a blocking Invoke.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Threading;

namespace Cyravia
{
  /// <summary>
  /// State of the application.
  /// </summary>
  public enum ApplicationState {
    /// <summary>
    /// Idle allows editing and file commands; buttonSet_Click moves it to Primed only when
    /// PrepareGeneration answers 99.
    /// </summary>
    Idle,
    /// <summary>
    /// Primed is left for Idle by buttonSet_Click through ExitActiveMx, whatever the device answers
    /// or throws; podControl_Done returns a Running window here.
    /// </summary>
    Primed,
    Running
  }

  /// <summary>
  /// Summary description for Form1.
  /// </summary>
  public partial class Form1 : System.Windows.Forms.Form, IPodEvents
  {
    void menuItemFileExit_Click( object sender, System.EventArgs e )
    {
      Application.Exit();
    }

    /// <summary>
    /// Resets the window to a fresh, unnamed pattern; refused unless Idle so nothing is changed
    /// while the device is armed or generating.
    /// </summary>
    void menuItemFileNew_Click( object sender, System.EventArgs e )
    {
      if ( state_ != ApplicationState.Idle ) {
        MessageBox.Show( this, "Cannot create a new file in set/run mode, please " +
                               "switch to change mode first!",
                         "Command Not Available While Generating", MessageBoxButtons.OK,
                         MessageBoxIcon.Exclamation );
        return;
      }

      // Clearing the current file makes the next Save fall through to Save As.
      currentFile_ = null;

      AppConfig cfg = AppConfig.GetAppConfig();
      // The configured minimum voltages are given to PulsePattern before the default pattern is
      // built, so the new pattern is created with those voltages in place.
      double[] laserMinVoltages = cfg.GetChannelMinVoltages();

      // Generator defaults are restored and shown first, then the trigger/sync panel is synced, so
      // the panel reflects the reset generator before the pattern is swapped.
      signalGenerator_.RestoreDefaultSettings();

      UpdateGenerationControls();

      SyncAndUpdateTrigSyncSettingPanel();
      
      PulsePattern.SetLaserVoltages ( laserMinVoltages );
      
      // Marked as modified because the default pattern has not been saved anywhere.
      SwitchPulsePattern ( PulsePattern.CreateDefault ( initialNumChannels_ ), /*modified:*/ true );

      UpdateAllChannelTimesAndFrequencies();

      pulsePattern_.Validate();

      AdjustFormSize();
    }

        /// <summary>
        /// Reads a settings file picked in the GUI and returns an AppConfig error code; the caller,
        /// not this method, records the path as the current file on success.
        /// </summary>
        int LoadFile(string filePath) {

            PulsePattern pp;
            int retVal;
            XmlDocument xDoc;
            XmlNode appRootNode;
            string versionStr;
            XmlElement appSettingVersion;

            // A null or nonexistent path is reported as not found before any parsing is tried.
            if (filePath == null) {
                return(AppConfig.APP_CFG_ERROR_NOT_FOUND);
            }

            if (!File.Exists(filePath)) {
               return(AppConfig.APP_CFG_ERROR_NOT_FOUND);
            }

            // Starts as invalid so that any path which never reaches a successful load, such as a
            // null result from Internalize, reports the file as invalid.
            retVal = AppConfig.APP_CFG_ERROR_INVALID;
            pp = null;

            xDoc = new XmlDocument();

            versionStr = "";
            appRootNode = null;
            try {
                xDoc.Load(filePath);

                // An XPath starting with "//" searches the whole document, so this and the later
                // PulsePattern and SignalGeneratorControl lookups find the first matching element
                // anywhere, not only under the root.
                appRootNode = xDoc.SelectSingleNode("//CaviluxSettings");
                if (appRootNode == null) {
                    return(AppConfig.APP_CFG_ERROR_INVALID);
                }
                // The version attribute is read here but takes no part in deciding whether the
                // load succeeds.
                appSettingVersion = (XmlElement) appRootNode;
                versionStr = appSettingVersion.GetAttribute("version");


                versionStr.Equals(XML_VERSION);

                // Load in the pulse pattern.
                pp = PulsePattern.Internalize(
                  appRootNode.SelectSingleNode("//PulsePattern") );

                // If Internalize returns null, nothing is changed and the file is reported
                // invalid.
                if ( pp != null ) {
                  // Load laser generation control settings.
                  signalGenerator_.ReadSettings(
                    appRootNode.SelectSingleNode("//SignalGeneratorControl") );
                    
                  // After the generator has read its settings, the generation controls,
                  // trigger/sync panel and voltage controls are refreshed before the new pattern
                  // is switched in and channel times are recomputed.
                  UpdateGenerationControls();

                  SyncAndUpdateTrigSyncSettingPanel();

                  initVoltageControls();
                  
                  // Passed as modified even though it was just loaded from disk.
                  SwitchPulsePattern( pp, /*modified:*/true );
                  
                  UpdateAllChannelTimesAndFrequencies();
                  
                  retVal = AppConfig.APP_CFG_ERROR_NONE;
                }
            } catch ( FileNotFoundException ) {
                retVal = AppConfig.APP_CFG_ERROR_NOT_FOUND;
            } catch (XmlException) {
                // A file that is not well-formed XML is handed to the older reader by path; on
                // success only the pulse pattern is replaced, and generator settings and controls
                // keep their current values.
                pp = PulsePattern.InternalizeOld(filePath);
                if (pp != null) {
                    SwitchPulsePattern(pp, true);
                    retVal = AppConfig.APP_CFG_ERROR_NONE;
                }
                else {
                    retVal = AppConfig.APP_CFG_ERROR_INVALID;
                }
            }
            return(retVal);
        }

    /// <summary>
    /// Target of remoteLoadFileDelegate_, run on the UI thread by Invoke.
    /// </summary>
    int RemoteLoadFileWithDelegateImpl ( string filePath ) {
      return RemoteLoadFile( filePath );
    }

    /// <summary>
    /// Runs RemoteLoadFile on the UI thread and returns its code; GUI_SHUTDOWN_ERROR comes back
    /// when the button is gone or the path is null.
    /// </summary>
    int RemoteLoadFileWithDelegate ( string filePath ) {
      // The if/else below is the whole body of this condition, so the final return is reached only
      // when the condition fails.
      if ( ( buttonGenerate != null ) && filePath != null )

        if ( buttonGenerate.InvokeRequired ) {
          object[] param = {
            filePath.Clone ()
          };

          // Invoke blocks the calling thread until the UI thread has run the delegate, then its
          // boxed int result is unboxed.
          return (int)buttonGenerate.Invoke(remoteLoadFileDelegate_, param);
        }
        else {      
          return RemoteLoadFile( filePath );
        }

      return Module1.GUI_SHUTDOWN_ERROR;
    }

    /// <summary>
    /// Loads a settings file on request of the remote interface.
    /// </summary>
    int RemoteLoadFile ( string filePath ) {
      PulsePattern pp;
      int retVal;
      XmlDocument xDoc;
      XmlNode appRootNode;

      retVal = AppConfig.APP_CFG_ERROR_INVALID;
      pp = null;

      xDoc = new XmlDocument();

      appRootNode = null;
      try {
        xDoc.Load( filePath );

        // If the root element is absent this is null, the next call throws, and the general catch
        // below turns that into a not-found code.
        appRootNode = xDoc.SelectSingleNode( "//CaviluxSettings" );

        // Load in the pulse pattern.
        pp = PulsePattern.Internalize(
          appRootNode.SelectSingleNode( "//PulsePattern" ) );

        if ( pp != null ) {
          // Load laser generation control settings.
          signalGenerator_.ReadSettings(
            appRootNode.SelectSingleNode( "//SignalGeneratorControl" ) );

          // The field is assigned before SwitchPulsePattern is called with the same object.
          pulsePattern_ = pp;

          UpdateGenerationControls();

          SyncAndUpdateTrigSyncSettingPanel();
          
          // Passed as not modified, since the pattern now matches the file the remote side named.
          SwitchPulsePattern( pp, /*modified:*/false );

          retVal = AppConfig.APP_CFG_ERROR_NONE;
        }
      } catch ( FileNotFoundException ) {
        // FileNotFoundException must be caught ahead of the general Exception clause for this
        // distinct code to be returned.
        retVal = AppConfig.APP_CFG_ERROR_NOT_FOUND;
      } catch (XmlException) {
        pp = PulsePattern.InternalizeOld(filePath);
        if (pp != null) {
          // The older format restores only the pulse pattern, again marked as unmodified.
          SwitchPulsePattern(pp, false);
          retVal = AppConfig.APP_CFG_ERROR_NONE;
        }
        else {
          retVal = AppConfig.APP_CFG_ERROR_INVALID;
        }
      }
      catch ( Exception ex ) {
        DebugForm.AppendText( "" );
        DebugForm.AppendText( ex.Message );
        retVal = AppConfig.APP_CFG_ERROR_NOT_FOUND;
      }

      return(retVal);
    }

    /// <summary>
    /// Lets the user pick a settings file, loads it, and shows an error box for the two failure
    /// codes; refused unless Idle.
    /// </summary>
    void menuItemFileOpen_Click( object sender, System.EventArgs e )
    {
        int retVal;
        String errorMessage;
        String errorTitle;

            if (state_ != ApplicationState.Idle) {
                MessageBox.Show(this, "Cannot open another file in set/run mode, please " +
                                      "switch to change mode first!",
                                "Command Not Available While Generating", MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.InitialDirectory = currentDir_;
            openFileDialog.Filter = "CAVILUX settings files (*.csf)|*.csf|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            if ( openFileDialog.ShowDialog() == DialogResult.OK )
            {
              // Only a successful load updates the remembered directory and current file, so a
              // failed open leaves later Save commands pointing where they did.
              if ( openFileDialog.FileName != "" ) {
                 retVal = LoadFile(openFileDialog.FileName);

                 if (retVal == AppConfig.APP_CFG_ERROR_NOT_FOUND) {
                    errorMessage = "The specified settings file: " +
                        openFileDialog.FileName +
                        " cannot be opened. Please, check that the file exists.";
                    errorTitle = "Error while opening settings file.";

                    MessageBox.Show(this, errorMessage, errorTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                  }
                  else if (retVal == AppConfig.APP_CFG_ERROR_INVALID) {
                    errorMessage = "The specified settings file: " +
                        openFileDialog.FileName +
                        " cannot be opened. Please, check that the file is in valid format.";
                    errorTitle = "Error while opening settings file.";

                    MessageBox.Show(this, errorMessage, errorTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                  }
                  else {

                    currentDir_ = Path.GetDirectoryName(openFileDialog.FileName);
                    currentFile_ = openFileDialog.FileName;
                  }
              }
            }
        }

        /// <summary>
        /// Builds a new document with a root carrying XML_VERSION, then appends the generator
        /// section and the pattern section under the names LoadFile and RemoteLoadFile look up;
        /// exceptions from writing are not caught here and reach the menu handler.
        /// </summary>
        void SaveFile(string filePath) {

            XmlDocument xDoc = new XmlDocument();
            string xStr;

            xStr = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>\n" +
                   "<CaviluxSettings Version=\"" + XML_VERSION + "\"></CaviluxSettings>";

            // The XML declaration in this string sets ISO-8859-1 as the encoding XmlDocument.Save
            // uses to write the file.
            xDoc.LoadXml( xStr );

            // Save laser settings.
            XmlElement genSignalCtrl;

            genSignalCtrl = xDoc.CreateElement( "SignalGeneratorControl" );

            // The generator fills the empty element before it is attached, and the pulse pattern
            // does the same below.
            signalGenerator_.WriteSettings( genSignalCtrl );

            xDoc.DocumentElement.AppendChild( genSignalCtrl );

            // Save the pulse pattern.
            XmlElement channelSchedule;

            channelSchedule = xDoc.CreateElement( "PulsePattern" );

            pulsePattern_.Externalize( channelSchedule );

            xDoc.DocumentElement.AppendChild( channelSchedule );

            xDoc.Save( filePath );
        }

        /// <summary>
        /// Writes to the current file, or asks for a name through Save As when there is none (a new
        /// pattern or nothing opened yet).
        /// </summary>
        void menuItemFileSave_Click(object sender, System.EventArgs e)
        {
            if ( state_ != ApplicationState.Idle ) {
               MessageBox.Show( this, "Cannot write to a file in set/run mode, please " +
                                      "switch to change mode first!",
                                "Command Not Available While Generating", MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation );
               return;
            }

            if (currentFile_ == null) {
                menuItemFileSaveAs_Click(sender, e);
            }
            else {
                SaveFile(currentFile_);
            }
        }

        /// <summary>
        /// The directory and current file are updated before writing, so later Save commands target
        /// the chosen path.
        /// </summary>
        void menuItemFileSaveAs_Click(object sender, System.EventArgs e)
        {
            if ( state_ != ApplicationState.Idle ) {
               MessageBox.Show( this, "Cannot write to a file in set/run mode, please " +
                                      "switch to change mode first!",
                                "Command Not Available While Generating", MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation );
               return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.InitialDirectory = currentDir_;
            saveFileDialog.Filter = "CAVILUX settings files (*.csf)|*.csf|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;


            if ( saveFileDialog.ShowDialog() == DialogResult.OK )
            {
              if ( saveFileDialog.FileName != "" ) {
                currentDir_ = Path.GetDirectoryName(saveFileDialog.FileName);
                string filePath = saveFileDialog.FileName;

                currentFile_ = filePath;

                SaveFile( filePath );
              }
            }
        }

        /// <summary>
        /// Shows the settings dialog modally, then re-reads the log file and default file paths
        /// from AppConfig, since the dialog may have changed them.
        /// </summary>
        void menuItemSetupSettings_Click(object sender, System.EventArgs e)
        {
          // Changing generation settings while generating makes no sense.
          if ( state_ != ApplicationState.Idle ) {
            MessageBox.Show( this, "Cannot open settings in set/run mode, please " +
                                   "switch to change mode first!",
                                   "Command Not Available While Generating", MessageBoxButtons.OK,
                                   MessageBoxIcon.Exclamation );
            return;
          }

          AppConfig cfg = AppConfig.GetAppConfig();
          SettingsForm settingsForm = new SettingsForm( cfg.GetDefaultFilePath(),
                                                        userLogFile_,
                                                        pod_ );

          settingsForm.ShowDialog( this );

          userLogFile_ = cfg.GetUserLogFilePath();

          defaultFile_ = cfg.GetDefaultFilePath();

          // Channel times and frequencies are recomputed because changed settings can affect how
          // they are derived.
          UpdateAllChannelTimesAndFrequencies();
        }

        void menuItemHelpAbout_Click(object sender, System.EventArgs e)
        {
          Form aboutDialog = new AboutDialog();

          aboutDialog.StartPosition = FormStartPosition.CenterParent;

          aboutDialog.ShowDialog(this);
        }

        /// <summary>
        /// Status messages from the pod are shown in the status strip.
        /// </summary>
        void podControl_Logger(String msg) {

            toolStripStatusMessage.Text = msg;
        }

    /// <summary>
    /// Must run on the UI thread; the finished message is not shown while a cool-down is in
    /// progress.
    /// </summary>
    private void FinishSignalGenerationImpl() {

      if ( !coolingDown_ ) {
        toolStripStatusMessage.Text = "Signal Generation Finished.";
      }

      updateButtons();
    }

    /// <summary>
    /// BeginInvoke queues the work without waiting, so a caller still holding podControl_Done's
    /// monitors does not block on the UI thread.
    /// </summary>
    private void FinishSignalGeneration() {

      if ( buttonGenerate.InvokeRequired ) {
        buttonGenerate.BeginInvoke(finishSignalGenerationDelegate_);
      }
      else {
        FinishSignalGenerationImpl();
      }
    }

        /// <summary>
        /// Handles the pod's generation-done notification; it is ignored unless the UI is running.
        /// </summary>
        void podControl_Done(Int32 status)
        {
            Thread waitCoolingThread;

            if ( uiRunning_ ) {
              // monitor_ is taken before monitorGenerateClick_ and both are held until the click
              // flag is cleared, so clicks are processed only after the dialog and state change
              // below.
              Monitor.Enter(monitor_);

              Monitor.Enter(monitorGenerateClick_);

              try {

                // Status 101 is answered with a modal cooling-down dialog shown while both locks
                // are held.
                if ( status == 101 ) {

                  // Dialogs need to be shown before lock is released.
                  // Signal generation events must wait until dialogs are
                  // shown.
                  MessageBox.Show( null, "Laser is cooling down! Wait a moment!",
                                   "Cooling down!", MessageBoxButtons.OK,
                                   MessageBoxIcon.Exclamation );

                }
                else if ( signalGenerator_.GetSpeedMode() == SpeedMode.HIGH &&
                     !pod_.isUsbConnectionLost() &&
                     coolingDownThreadRunAllowed_
                     ) {

                  // A new cooling-wait thread is started only in high-speed mode with a live USB
                  // link and cool-down allowed, and only if no earlier one is still alive; the
                  // counter gives each thread a distinct name.
                  waitCoolingThread = coolerThread_;

                  if ( waitCoolingThread == null ||
                       !waitCoolingThread.IsAlive ) {
                    coolerThread_ = new Thread( DoWaitCooling );
                    coolerThread_.Name = "Laser cooling wait thread " + coolerThreadIdCntr_;

                    coolerThread_.Start();

                    ++coolerThreadIdCntr_;
                  }

                }

                // Generation has ended, so a Running window drops back to Primed, not Idle, and
                // the device stays armed; a window already stopped or disarmed keeps its state.
                if ( state_ == ApplicationState.Running ) {
                  state_ = ApplicationState.Primed;
                }
                // Exceptions inside the try are caught, so the code after it, which re-enables
                // Generate clicks and releases both monitors, always runs.
                FinishSignalGeneration();

              } catch ( Exception ) {
              }

              // Generate button can now be clicked in the GUI.
              generateClickEventsDisabled_ = false;

              Monitor.Exit(monitor_);

              Monitor.Exit(monitorGenerateClick_);
            }
        }

    /// <summary>
    /// Sets button text, colours and enabled flags from state_. In remote mode both buttons are
    /// disabled while Idle or Primed, and Generate stays disabled while Running, so the remote side
    /// drives the device.
    /// </summary>
    private void updateButtons() {

      switch ( state_ ) {
        case ApplicationState.Idle:

          buttonSet.Text = buttonSetText_;

          if ( !remoteModeEnabled_ ) {
            buttonSet.Enabled  = true;
            buttonGenerate.Enabled = false;
          }
          else {
            buttonSet.Enabled  = false;
            buttonGenerate.Enabled = false;
          }

          checkBoxRemoteMode.Enabled = true;

          buttonGenerate.Text = buttonStartText_;
          // While Idle, Generate borrows Set's colours instead of the start colours.
          buttonGenerate.ForeColor = buttonSet.ForeColor;
          buttonGenerate.BackColor = buttonSet.BackColor;

          break;

        case ApplicationState.Primed:

          if ( !remoteModeEnabled_ ) {

            buttonSet.Enabled  = true;
            buttonGenerate.Enabled = true;

            // Remote mode cannot be toggled while Primed from the GUI.
            checkBoxRemoteMode.Enabled = false;
            
            buttonGenerate.ForeColor = buttonStartFgColor_;
            buttonGenerate.BackColor = buttonStartBgColor_;
          }
          else {

            buttonSet.Enabled  = false;
            buttonGenerate.Enabled = false;

            checkBoxRemoteMode.Enabled = true;

            buttonGenerate.ForeColor = buttonSet.ForeColor;
            buttonGenerate.BackColor = buttonSet.BackColor;
            
            buttonGenerate.ForeColor = buttonStartFgColor_;
            buttonGenerate.BackColor = buttonStartBgColor_;
          }

          buttonSet.Text = buttonChangeText_;
          buttonGenerate.Text = buttonStartText_;

          break;

        case ApplicationState.Running:

          buttonSet.Enabled      = false;

          buttonGenerate.Text = buttonStopText_;

          if ( !remoteModeEnabled_ ) {
            buttonGenerate.ForeColor = buttonStopFgColor_;
            buttonGenerate.BackColor = buttonStopBgColor_;
            buttonGenerate.Enabled = true;
          }
          else {
            buttonGenerate.ForeColor = buttonStopFgColor_;
            buttonGenerate.BackColor = buttonStopBgColor_;
            buttonGenerate.Enabled = false;
          }

          // Only the Running state writes a status message here; the other states leave the strip
          // as it was.
          toolStripStatusMessage.Text = "Generating...";

          break;
        }

    }

    /// <summary>
    /// Shows voltage box i (0 to 3) only if the config enables voltage i and a smart laser is
    /// present on channel 2i+1, e.g. box 2 depends on channel 5.
    /// </summary>
    private void initVoltageControls() {

      // Set for the duration of these updates and cleared at the end, so code that checks the flag
      // can tell the changes come from here.
      formsEventsDisabled_ = true;
      
      AppConfig cfg = AppConfig.GetAppConfig();
      
      numericUpDownVoltage1.Visible =
        cfg.GetVoltageEnabled(0) && smartLaserPresentByChannel_[1];
          
      refreshVisibleControl( numericUpDownVoltage1 );

      numericUpDownVoltage2.Visible =
        cfg.GetVoltageEnabled(1) && smartLaserPresentByChannel_[3];
          
      refreshVisibleControl( numericUpDownVoltage2 );

      numericUpDownVoltage3.Visible =
        cfg.GetVoltageEnabled(2) && smartLaserPresentByChannel_[5];
          
      refreshVisibleControl( numericUpDownVoltage3 );

      numericUpDownVoltage4.Visible =
        cfg.GetVoltageEnabled(3) && smartLaserPresentByChannel_[7];
          
      refreshVisibleControl( numericUpDownVoltage4 );

      UpdateVoltage( 0, true );
      UpdateVoltage( 1, true );
      UpdateVoltage( 2, true );
      UpdateVoltage( 3, true );

      formsEventsDisabled_ = false;

      return;
    }

    /// <summary>
    /// Repaints at once only controls that have a window handle and are visible; others are left
    /// alone.
    /// </summary>
    private void refreshVisibleControl( Control control ) {

      if ( control.IsHandleCreated ) {
        if ( control.Visible ) {
          control.Refresh();
        }
      }
    }

    /// <summary>
    /// Highlights every time control of a channel whose value times its multiplier equals the given
    /// total exactly, e.g. 0.020 with multiplier 1 matches 0.020. The multiplier list for the
    /// channel must have at least as many entries as the time list.
    /// </summary>
    private int highlightPulseControlsWithValue( int channelIdx,
                                                 double totTimeMicrosec ) {
      int jj;

      if ( timeControls_ != null ) {

        if ( channelIdx < timeControls_.Length ) {

          ArrayList timeCtrlArr = timeControls_[channelIdx];

          ArrayList mult = multiplierControls_[channelIdx];

          for (jj = 0; jj < timeCtrlArr.Count; ++jj) {

            var t = (NumericUpDown)timeCtrlArr[jj];
            var m = (NumericUpDown)mult[jj];

            double dt = (Double) t.Value;

            if((Double)m.Value * dt == totTimeMicrosec) {
              t.BackColor = Color.Orange;
              t.Invalidate();
              t.Update();
            }
          }
        }
      }

      // The channel index is returned so the caller can later pass it to
      // restorePulseControlBackgrounds.
      return(channelIdx);
    }

    /// <summary>
    /// Highlights one pulse control; out-of-range channel or pulse indices do nothing, but the
    /// index is still returned.
    /// </summary>
    private int highlightPulseControl( int channelIdx, int pulseIdx ) {


      if ( timeControls_ != null ) {

        if ( channelIdx < timeControls_.Length ) {

          ArrayList timeCtrlArr = timeControls_[channelIdx];

          if ( pulseIdx < timeCtrlArr.Count ) {

            NumericUpDown t = (NumericUpDown)timeCtrlArr[pulseIdx];
            t.BackColor = Color.Orange;
            t.Invalidate();
            t.Update();
          }
        }
      }

      return(channelIdx);
    }

    /// <summary>
    /// Highlights zero-valued controls lying between two nonzero ones. For values 5, 0, 0, 3, 0: at
    /// index 3 the previous nonzero is index 0, so indices 2 and 1 turn orange; leading and
    /// trailing zeros are never marked.
    /// </summary>
    private int highlightMiddleZeroPulseControls( int channelIdx ) {

      int jj, kk;
      int start;
      ArrayList timeCtrlArr;

      if ( timeControls_ != null ) {

        if ( channelIdx < timeControls_.Length ) {

          start = -1;

          timeCtrlArr = timeControls_[channelIdx];

          for ( jj = 0; jj < timeCtrlArr.Count; ++jj ) {

            if ( (Double) ((NumericUpDown)timeCtrlArr[jj]).Value != 0 ) {

              // A gap of exactly one means the two nonzero controls are adjacent, so there is
              // nothing between them to mark.
              if ( start >= 0 && jj - start > 1 ) {

                for ( kk = jj - 1; kk > start && kk >= 0; --kk ) {

                  var t = (NumericUpDown)timeCtrlArr[kk];
                  t.BackColor = Color.Orange;
                  t.Invalidate();
                  t.Update();
                }
              }

              start = jj;
            }
          }
        }
      }

      return(channelIdx);
    }

    /// Highlights all pulse controls of a channel with the given color.
    private int highlightPulseControls( int channelIdx, Color color ) {

      if ( timeControls_ != null ) {

        if ( channelIdx < timeControls_.Length ) {

          ArrayList timeCtrlArr = timeControls_[channelIdx];

          for (int jj = 0; jj < timeCtrlArr.Count; ++jj) {

            var t = (NumericUpDown)timeCtrlArr[jj];
            t.BackColor = color;
            // Invalidate followed by Update repaints at once, so the colour is visible while a
            // modal message box is open.
            t.Invalidate();
            t.Update();
          }
        }
      }

      return(channelIdx);
    }

    /// Restores the background color of timing controls, might be
    /// called, for example, after highlighting pattern errors.
    private int restorePulseControlBackgrounds ( int channelIdx ) {

      // Color.Empty as a WinForms BackColor drops the explicit colour so the control goes back to
      // its default.
      return highlightPulseControls( channelIdx, Color.Empty );
    }

    /// <summary>
    /// Arms or disarms the device and does nothing unless the pod is identified and its poller
    /// thread exists. remoteState_ holds the outcome code for the remote interface, and in remote
    /// mode error dialogs are suppressed.
    /// </summary>
    void buttonSet_Click(object sender, System.EventArgs e)
    {
      if ( podIdOk && podPollerThread_ != null ) {

        // Update the remote state (set, etc...)
        remoteState_ = Module1.GUI_SET_START;

        Cursor = Cursors.WaitCursor;

        int retCode;

        if ( state_ == ApplicationState.Primed ) {

          string podMsg;

          try {

            // Only a reply of 99 is taken as success; other replies are logged and flagged as a
            // priming error.
            retCode = pod_.ExitActiveMx();

            if ( retCode != 99 ) {

              podMsg = "Error: Pod returned state response: " + retCode;
              DebugForm.AppendText( podMsg );

              remoteState_ = Module1.GUI_PRIMING_ERROR;
            }
            else {
              remoteState_ = Module1.GUI_SET_START;
            }

          }
          catch ( FTDIException usbException ) {

            bool lostConnection;
            string caption;
            string msg;

            this.Cursor = Cursors.Default;

            // The filter decides whether the exception means the USB link was lost; if so the
            // lost-connection handler runs, otherwise the message is shown.
            lostConnection = pod_.usbConnectionLostEventExceptionFilter( usbException );

            caption = "USB Error";
            msg = usbException.Message();

            
            if ( !remoteModeEnabled_ ) {

              if ( lostConnection ) {
                podUsbConnectionLostEvent( usbException );
              }
              else {
                MessageBox.Show( this, msg, caption, MessageBoxButtons.OK,
                                 MessageBoxIcon.Exclamation );
              }
            }

            remoteState_ = Module1.GUI_PRIMING_ERROR;
          }

          // The window returns to Idle and controls are re-enabled even when leaving active mode
          // failed or threw.
          state_ = ApplicationState.Idle;

          EnableControlsAfterGeneration();
        }
        else {

          try {

            this.Cursor = Cursors.WaitCursor;

            // The pattern is checked and sent to the device here; constraint violations arrive as
            // the exceptions caught below.
            retCode = signalGenerator_.PrepareGeneration( pulsePattern_ );

            if ( retCode != 99 ) {

              string podMsg = "Error: Pod returned state response: " + retCode;
              DebugForm.AppendText( podMsg );

              remoteState_ = Module1.GUI_PRIMING_ERROR;
            }
            else {
              state_ = ApplicationState.Primed;

              DisableControlsForGeneration();

              remoteState_ = Module1.GUI_SET_START;

              // Let pod settle.
              System.Threading.Thread.Sleep(1000);
            }

          } catch ( FTDIException usbException ) {

            bool lostConnection;
            string caption;
            string msg;

            this.Cursor = Cursors.Default;

            lostConnection = pod_.usbConnectionLostEventExceptionFilter( usbException );

            caption = "USB Error";
            msg = usbException.Message();

            if ( !remoteModeEnabled_ ) {
              if ( lostConnection ) {
                podUsbConnectionLostEvent( usbException );
              }
              else {
                MessageBox.Show( this, msg, caption, MessageBoxButtons.OK,
                                 MessageBoxIcon.Exclamation );
              }
            }

            remoteState_ = Module1.GUI_PRIMING_ERROR;
          }
          catch ( ChannelConstraintException safetyException ) {

            int channelIdx;
            int highlightedIdx;
            string caption;
            string msg;
            string channelLabel;

            highlightedIdx = -1;

            // caption and msg start empty, so an unknown error code gives an empty message box.
            caption = "";
            msg     = caption;

            channelIdx = (int) safetyException.ChannelIndex();

            channelLabel = GetChannelLabel(channelIdx).Text;

            switch ( safetyException.Error() )
            {
              case ChannelConstraintException.ErrorCode.ACTIVE_TIME_EXC:
                caption = "Safety check failed: tm/tc.";
                msg     = "Laser active time on channel \"" +
                           channelLabel + "\"" + " during control time interval is too high.";

                // Every pulse control of the offending channel is coloured; the colour is cleared
                // again after the message box closes.
                highlightedIdx = highlightPulseControls( channelIdx, Color.Orange );

                remoteState_ = Module1.GUI_PULSE_DUTY_CYCLE;

                break;

              case ChannelConstraintException.ErrorCode.ACTIVE_TIME_EXC_CONT:
                caption = "Safety check failed: tm/tc.";
                msg     = "Laser active time on channel \""
                          + "the sequence on "
                          + "\"" + channelLabel + "\"" + " during control time interval is " +
                          "too high when run continuously.";

                highlightedIdx = highlightPulseControls( channelIdx, Color.Orange );

                remoteState_ = Module1.GUI_CONTINUOUS_DUTY_CYCLE;

                break;

              case ChannelConstraintException.ErrorCode.DC:
                caption = "Safety check failed: dc.";
                msg     = "Laser duty cycle on channel \"" + channelLabel + "\"" +
                           " is too high. Maximum repeat frequency is {0} Hz.";
                msg     = string.Format( msg, safetyException.Limit() );

                highlightedIdx = highlightPulseControls( channelIdx, Color.Orange );

                remoteState_ = Module1.GUI_REPEAT_DUTY_CYCLE;

                break;

              case ChannelConstraintException.ErrorCode.HS_ACTIVE_TIME_EXC:
                caption = "Safety check failed: ttm.";
                msg     = "Total laser active time on channel \"" + channelLabel + "\"" +
                          " is too high for this duty cycle. Ttm limit is {0}.";
                msg     = string.Format( msg, safetyException.Limit() );

                highlightedIdx = highlightPulseControls( channelIdx, Color.Orange );

                remoteState_ = Module1.GUI_PULSE_DUTY_CYCLE;

                break;

              case ChannelConstraintException.ErrorCode.HS_DC:
                caption = "Safety check failed: hsdcm.";
                msg     = "Laser duty cycle on channel \"" + channelLabel + "\"" +
                             " is too high. Maximum repeat frequency is {0} Hz.";
                msg     = string.Format( msg, safetyException.Limit() );

                highlightedIdx = highlightPulseControls( channelIdx, Color.Orange );

                remoteState_ = Module1.GUI_REPEAT_DUTY_CYCLE;

                break;

              case ChannelConstraintException.ErrorCode.HS_FREQ:
                caption = "Safety check failed: hsfreq.";
                msg     = "The sequence on channel \"" + channelLabel + "\"" +
                          " limits repeat frequency to {0} Hz.";
                msg     = string.Format( msg, safetyException.Limit() );

                highlightedIdx = highlightPulseControls( channelIdx, Color.Orange );

                remoteState_ = Module1.GUI_REPEAT_DUTY_CYCLE;
                break;

              case ChannelConstraintException.ErrorCode.HW_BUG_50NS:
                caption = "Safety check failed";
                msg     = "T of channel \"" + channelLabel + "\"" +
                          " is too long. T should be at least 50ns shorter than " +
                          "T of repeat frequency (T={0}us).";

                msg     = string.Format( msg, safetyException.Limit() );

                highlightedIdx = highlightPulseControls( channelIdx, Color.Orange );

                remoteState_ = Module1.GUI_PULSE_DUTY_CYCLE;
                break;

              case ChannelConstraintException.ErrorCode.HW_BUG_LASER_1_DOES_NOT_SUPPORT_20NS:
                caption = channelLabel + " pulse pattern check failed";
                msg = channelLabel + " does not currently support 20 ns pulse duration.\r\n" +
                       "Please, use other pulse duration or other laser channel (if available).";

                // Looks for controls whose time times multiplier is 0.020 µs, i.e. 20 ns.
                highlightedIdx = highlightPulseControlsWithValue( channelIdx, 0.020 );

                remoteState_ = Module1.GUI_CHANNEL_INVALID;
                break;

              case ChannelConstraintException.ErrorCode.MIDDLE_STATE_TIME_ZERO:
                caption = "Pulse pattern check failed";
                msg = "Error: Channel " + channelLabel + ": Pulses of zero duration are not supported between two\r\n" +
                       "pulses of nonzero duration.";

                highlightedIdx = highlightMiddleZeroPulseControls( channelIdx );

                remoteState_ = Module1.GUI_CHANNEL_INVALID;
                break;

              case ChannelConstraintException.ErrorCode.FIRST_1_STATE_TIME_ZERO:
                caption = "Pulse pattern check failed";
                msg = "Channel: " + channelLabel + "\r\n" +
                       "Error: First 1-state must be nonzero.";

                // Marks only the control at the index Util gives for the first 1-state.
                highlightedIdx = highlightPulseControl( channelIdx, Util.firstOneStatePulseIndex_ );

                remoteState_ = Module1.GUI_CHANNEL_INVALID;
                break;

              default:
                break;
            }

            this.Cursor = Cursors.Default;

            if ( !remoteModeEnabled_ ) {
              MessageBox.Show( this, msg, caption, MessageBoxButtons.OK,
                               MessageBoxIcon.Exclamation );
            }

            // Highlights stay visible while the modal box is open and are cleared once it closes;
            // with no box in remote mode they are cleared at once.
            if ( highlightedIdx != -1 ) {
              restorePulseControlBackgrounds( highlightedIdx );
            }
          }
          catch ( BufferConstraintException bufferException ) {

            string caption = "";
            string msg     = caption;

            BufferConstraintException.ErrorCode err = bufferException.Error();

            switch ( err ) {

              case BufferConstraintException.ErrorCode.BUFFER_EMPTY:

                caption = "Empty signal buffer.";
                msg = "The signal cannot be generated, since the buffer length is zero.\n" +
                      "Try adding some pulse patterns to channels.";

                remoteState_ = Module1.GUI_PRIME_BUFFER_LENGTH_ERROR;
                break;

              case BufferConstraintException.ErrorCode.BUFFER_SIZE_EXC:

                caption = "Signal buffer too large.";
                msg = "The signal cannot be generated, since the buffer would exceed " +
                      "the set limit.\nTry decreasing the number of repeats.";

                remoteState_ = Module1.GUI_PRIME_BUFFER_SIZE_ERROR;

                break;

              default:
                break;
            }

            this.Cursor = Cursors.Default;

            if ( !remoteModeEnabled_ ) {
              MessageBox.Show( this, msg, caption, MessageBoxButtons.OK,
                               MessageBoxIcon.Exclamation );
            }
          }
        }

        // Buttons are refreshed on every path through this method, success or failure.
        updateButtons();
        
        this.Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Target of remoteChangeStateDelegate_; AppStateCont carries the enum because Invoke passes
    /// its arguments as an object array.
    /// </summary>
    int RemoteChangeStateWithDelegateImpl(AppStateCont stateCont) {
      return RemoteChangeState( stateCont.State );
    }

    /// <summary>
    /// Runs RemoteChangeState on the UI thread and returns its code, or GUI_SHUTDOWN_ERROR once the
    /// Generate button no longer exists.
    /// </summary>
    int RemoteChangeStateWithDelegate(ApplicationState state) {
      if ( buttonGenerate != null ) {
        if ( buttonGenerate.InvokeRequired ) {
          object[] param = {
            new AppStateCont( state )
          };

          return (int)buttonGenerate.Invoke(remoteChangeStateDelegate_, param);
          }
          else {
            return RemoteChangeState( state );
          }
        }
      return Module1.GUI_SHUTDOWN_ERROR;
    }
  }
}
