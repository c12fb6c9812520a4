/*
 * Runs the laser pod through three states (Idle, Primed and Running) held in state_, and builds
 * the Windows Forms controls for each channel column. RemoteChangeState moves between Idle and
 * Primed by preparing the signal generator or leaving the pod's active mode. It turns USB,
 * channel-constraint and buffer-constraint exceptions into RemoteError codes, and into dialogs
 * only while remote mode is off. buttonGenerate_Click and RemoteStart switch between Primed and
 * Running with Stop and Generate. Both hold monitor_ for that switch, and RemoteStartWithDelegate
 * first moves a call from another thread onto the thread that owns the button. The factory methods
 * create NumericUpDown boxes and one channel panel, and the panel method records its parts in
 * shared lists that stay aligned per call.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace Cyravia
{
	public partial class Form1 : System.Windows.Forms.Form, IPodEvents
	{
		// Remote Control
		// **************

		/// <summary>
		/// Moves between Idle and Primed for remote control and returns a RemoteError
		/// code; any other pair of requested and current state leaves state_ as it is and returns
		/// OK.
		/// </summary>
		private int RemoteChangeState(ApplicationState state)
		{
			// remoteState_ is reset on every call, so a code from an earlier call never becomes
			// this call's result. The branches below overwrite it on failure or on confirmed
			// success.
			remoteState_ = (int)RemoteError.OK;
			// The wait cursor is set before any pod call. Each catch block resets it before a
			// dialog can appear, and the final assignment resets it again, so every path that
			// returns ends with the default cursor.
			this.Cursor = Cursors.WaitCursor;

			if (state == ApplicationState.Idle)
			{
				// Leaving only happens from Primed; a request to go Idle while Running or already
				// Idle does nothing.
				if (state_ == ApplicationState.Primed)
				{
                    try
                    {
                        // ExitActiveMx is expected to answer 99. Any other value is written to the
                        // debug window and reported as SOFTWARE.
                        int result = pod_.ExitActiveMx();
                        if (result != 99)
                        {
                            DebugForm.AppendText("Error: Pod returned state response: " + result);
                            remoteState_ = (int)RemoteError.SOFTWARE;
                        }
                        else
                        {
                            remoteState_ = (int)RemoteError.OK;
                        }
                    }
                    catch (FTDIException ftdiE)
                    {
                        // Handle FTDIException.
                        bool tryReconnect = pod_.usbConnectionLostEventExceptionFilter(ftdiE);
                        // usbConnectionLostEventExceptionFilter decides whether a reconnect should
                        // be tried. The reconnect handler or the warning dialog is used only when
                        // remote mode is off, so a remote caller learns of the failure only from
                        // the SOFTWARE code.
                        string message = ftdiE.Message(),
                                captionUSB = "USB Error";

                        this.Cursor = Cursors.Default; // Normal cursor.

                        if (!remoteModeEnabled_)
                        {
                            if (tryReconnect)
                                this.podUsbConnectionLostEvent(ftdiE);
                            else
                                MessageBox.Show(this, message, captionUSB, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        remoteState_ = (int)RemoteError.SOFTWARE;
                    }
                    // state_ becomes Idle even when the pod call failed or threw.
                    state_ = ApplicationState.Idle;
                }
            }
			else if (state == ApplicationState.Primed && state_ == ApplicationState.Idle)
			{
                try
                {
                    this.Cursor = Cursors.WaitCursor;
                    // PrepareGeneration is given pulsePattern_ and may throw the channel and
                    // buffer constraint exceptions handled below. A return of 99 is the only
                    // outcome that moves state_ to Primed, so a bad result or any exception leaves
                    // state_ at Idle.
                    int result = signalGenerator_.PrepareGeneration(pulsePattern_);
					if (result != 99)
					{
						DebugForm.AppendText("Error: Pod returned state response: " + result);
						remoteState_ = (int)RemoteError.SOFTWARE;
					}
					else
					{
						state_ = ApplicationState.Primed;
						remoteState_ = (int)RemoteError.OK;
						// After a successful prepare, the calling thread is blocked for one second
						// before returning, and the wait cursor stays on for that second.
						System.Threading.Thread.Sleep(1000);
					}
				}
				catch (FTDIException ftdiE)
				{
                    // Handle FTDIException.
                    bool tryReconnect = pod_.usbConnectionLostEventExceptionFilter(ftdiE);
					string message = ftdiE.Message(),
							captionUSB = "USB Error";

					this.Cursor = Cursors.Default; // Normal cursor.

					if (!remoteModeEnabled_)
					{
						if (tryReconnect)
							this.podUsbConnectionLostEvent(ftdiE);
						else
							MessageBox.Show(this, message, captionUSB, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}

					remoteState_ = (int)RemoteError.SOFTWARE;
                }
				catch (ChannelConstraintException ccE)
				{
					int channelControlPanelHighlight = -1;

					string message = "", caption = "", reasonPlus = "";
					// The channel index carried by the exception selects both the label text
					// quoted in the message and the controls that get highlighted.
					int channelIndex = (int)ccE.ChannelIndex();
					string channelLabel = GetChannelLabel(channelIndex).Text;

					// Each error code picks a caption, a message and the RemoteError returned to a
					// remote caller, and several codes share one result. For example, DC, HS_DC,
					// HS_FREQ and HW_BUG_50NS all report DC, while ACTIVE_TIME_EXC and
					// HS_ACTIVE_TIME_EXC both report TMTC and the continuous-run variant reports
					// TTM.
					switch (ccE.Error())
					{
						case ChannelConstraintException.ErrorCode.ACTIVE_TIME_EXC:
							caption = "Safety check failed: tm/tc.";
							message = "Laser active time on channel \"" + channelLabel + "\" during control time interval is too high.";

							channelControlPanelHighlight = highlightPulseControls(channelIndex, Color.Orange);
							remoteState_ = (int)RemoteError.TMTC;
							break;
						case ChannelConstraintException.ErrorCode.ACTIVE_TIME_EXC_CONT:
							caption = "Safety check failed: tm/tc.";
							message = "Laser active time on channel \"" + channelLabel + "\" during control time interval is too high when run continuously.";

							channelControlPanelHighlight = highlightPulseControls(channelIndex, Color.Orange);
							remoteState_ = (int)RemoteError.TTM;
							break;
						case ChannelConstraintException.ErrorCode.DC:
							caption = "Safety check failed: dc.";
							// Limit() fills {0} with the maximum repeat frequency in Hz. The
							// channel label is joined into the format string itself rather than
							// passed as an argument.
							message = String.Format("Laser duty cycle on channel \"" + channelLabel + "\" is too high. Maximum repeat frequency is {0} Hz.", ccE.Limit());

							channelControlPanelHighlight = highlightPulseControls(channelIndex, Color.Orange);
							remoteState_ = (int)RemoteError.DC;
							break;
						case ChannelConstraintException.ErrorCode.HS_ACTIVE_TIME_EXC:
							caption = "Safety check failed: ttm.";
							message = String.Format("Total laser active time on channel \"" + channelLabel + "\" is too high for this duty cycle."
								+ " Ttm limit is {0}.", ccE.Limit());

							channelControlPanelHighlight = highlightPulseControls(channelIndex, Color.Orange);
							remoteState_ = (int)RemoteError.TMTC;
							break;
						case ChannelConstraintException.ErrorCode.HS_DC:
							caption = "Safety check failed: hsdcm.";
							message = String.Format("Laser duty cycle on channel \"" + channelLabel + "\" is too high."
								+ " Maximum repeat frequency is {0} Hz.", ccE.Limit());

							channelControlPanelHighlight = highlightPulseControls(channelIndex, Color.Orange);
							remoteState_ = (int)RemoteError.DC;
							break;
						case ChannelConstraintException.ErrorCode.HS_FREQ:
							caption = "Safety check failed: hsfreq.";
							message = String.Format("The sequence on channel \"" + channelLabel + "\" limits repeat frequency to {0} Hz.", ccE.Limit());

							channelControlPanelHighlight = highlightPulseControls(channelIndex, Color.Orange);
							remoteState_ = (int)RemoteError.DC;
							break;
						case ChannelConstraintException.ErrorCode.HW_BUG_50NS:
							caption = "Safety check failed";
							// Here Limit() is the period of the repeat frequency in microseconds,
							// shown as T={0}us. The channel's own T must be at least 50 ns shorter
							// than that period.
							message = String.Format("T of channel \"" + channelLabel + "\" is too long. T should be at least 50ns shorter than "
								+ "T of repeat frequency (T={0}us).", ccE.Limit());

							channelControlPanelHighlight = highlightPulseControls(channelIndex, Color.Orange);
							remoteState_ = (int)RemoteError.DC;
							break;
						case ChannelConstraintException.ErrorCode.HW_BUG_LASER_1_DOES_NOT_SUPPORT_20NS:
							caption = channelLabel + " pulse pattern check failed";
							message = channelLabel + " does not currently support 20 ns pulse duration.\r\n"
								+ "Please, use other pulse duration or other laser channel (if available).";

							// 20 * 1e-3 = 0.02, which is 20 ns expressed in the microsecond units
							// the time boxes use (their column title reads t(µs)). Only controls
							// holding that value are marked, rather than the whole channel.
							channelControlPanelHighlight = highlightPulseControlsWithValue(channelIndex, 20 * 1e-3);
							remoteState_ = (int)RemoteError.HW_BUG_LASER_0_DOES_NOT_SUPPORT_20NS;
							break;
						case ChannelConstraintException.ErrorCode.MIDDLE_STATE_TIME_ZERO:
							caption = "Pulse pattern check failed";
							message = "Error: Channel " + channelLabel + ": Pulses of zero duration are not supported between two\r\n" + "pulses of nonzero duration.";
							channelControlPanelHighlight = highlightMiddleZeroPulseControls(channelIndex);
							remoteState_ = (int)RemoteError.HW_BUG_LASER_0_DOES_NOT_SUPPORT_20NS;
							break;
						case ChannelConstraintException.ErrorCode.FIRST_1_STATE_TIME_ZERO:
							caption = "Pulse pattern check failed";
							message = "Channel: " + channelLabel + "\r\n" + "Error: First 1-state must be nonzero.";
							channelControlPanelHighlight = highlightPulseControl(channelIndex, Util.firstOneStatePulseIndex_);
							remoteState_ = (int)RemoteError.HW_BUG_LASER_0_DOES_NOT_SUPPORT_20NS;
							break;
						default:
							break;
					}

					this.Cursor = Cursors.Default; // Normal cursor.

					// Dialogs appear only outside remote mode. A remote caller gets just the
					// RemoteError code chosen above.
					if (!remoteModeEnabled_)
					{
						MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}

					// Unhighlight the channel control.
					if (channelControlPanelHighlight != -1)
					{
						// highlightPulseControls and its variants return a value that is later
						// handed to restorePulseControlBackgrounds; -1 means nothing was
						// highlighted. MessageBox.Show is modal, so the orange marking stays
						// visible while the dialog is open and is removed once it closes. In
						// remote mode the colour is restored straight away.
						restorePulseControlBackgrounds(channelControlPanelHighlight);
					}
				}
				catch (BufferConstraintException bcE)
				{
					string message = "", caption = "";

					// BUFFER_SIZE_EXC reports RBSIZE and BUFFER_EMPTY reports EMPTY. In both cases
					// state_ stays Idle, because it is only changed after a successful prepare.
					switch (bcE.Error())
					{
						case BufferConstraintException.ErrorCode.BUFFER_SIZE_EXC:
							caption = "Signal buffer too large.";
							message = "The signal cannot be generated, since the buffer would exceed the set limit.\n"
								+ "Try decreasing the number of repeats.";
							remoteState_ = (int)RemoteError.RBSIZE;
							break;
						case BufferConstraintException.ErrorCode.BUFFER_EMPTY:
							caption = "Empty signal buffer.";
							message = "The signal cannot be generated, since the buffer length is zero.\n"
								+ "Try adding some pulse patterns to channels.";
							remoteState_ = (int)RemoteError.EMPTY;
							break;
					}

					this.Cursor = Cursors.Default; // Normal cursor.

					if (!remoteModeEnabled_)
					{
						MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}

			this.Cursor = Cursors.Default; // Normal cursor.
			// The result is a RemoteError value cast to int, and the same value also remains in
			// remoteState_ after the method returns.
			return remoteState_;
		}

		private void buttonGenerate_Click(object sender, System.EventArgs e)
		{
			// Clicks do nothing until podIdOk is true and the poller thread exists.
			if (podIdOk && podPollerThread_ != null)
			{
				// Handle repeated clicking.

				Monitor.Enter(monitorGenerateClick_);

				// The check and set of generateClickEventsDisabled_ happen together under
				// monitorGenerateClick_. Of several clicks that arrive before the flag is cleared,
				// only the first gets past this point, and the others skip the whole handler.
				var allowGenerateClick = false;
				if (generateClickEventsDisabled_ == false)
				{
					generateClickEventsDisabled_ = true;
					allowGenerateClick = true;
				}

				Monitor.Exit(monitorGenerateClick_);


				// Generate, if possible.
				// ======================

				if (allowGenerateClick)
				{
					// RemoteStart takes the same monitor_, so a button click and a remote start or
					// stop cannot both change state_ or talk to the pod at once.
					Monitor.Enter(monitor_); // !!! Important.

					buttonGenerate.Enabled = false;

					// Changing state.
					// ---------------
					if (state_ == ApplicationState.Running)
					{
						// state_ is switched before Stop is sent so other code sees the stop at
						// once; on a USB failure it is set back to Running.
						state_ = ApplicationState.Primed; // Fast switch.

						try
						{
							// Try Stop first.
							//
							doNotRestartAfterCooling_ = true;
							// doNotRestartAfterCooling_ is set to true before Stop is sent. The
							// generate path below sets it back to false.
							pod_.Stop();

							// Lock here. waiting for STOP response. But other functions may work.
							// Otherwise, we can receive GENERATing_200ms and will want to execute it.
							//
							while (true)
							{
								// The loop polls the pod until it reports neither Active nor
								// Pulsing. It has no delay or timeout, so the UI thread and
								// monitor_ stay held until the pod leaves those states or a USB
								// exception ends the wait in the catch below.
								uint podState = pod_.GetPodStateMx();
								if (podState == (uint)POD_RESPONSE.State_Response_Active || podState == (uint)POD_RESPONSE.State_Response_Pulsing)
									continue;

								break;
							}
						}
						catch (FTDIException ftdiE)
						{
							// Handle FTDIException.
							bool tryReconnect = pod_.usbConnectionLostEventExceptionFilter(ftdiE);
							string message = ftdiE.Message(),
								captionUSB = "USB Error";

							this.Cursor = Cursors.Default; // Normal cursor.

							if (!remoteModeEnabled_)
							{
								if (tryReconnect)
									this.podUsbConnectionLostEvent(ftdiE);
								else
									MessageBox.Show(this, message, captionUSB, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}

							// If the stop could not be sent, state_ goes back to Running, undoing
							// the fast switch made before Stop.
							state_ = ApplicationState.Running;
							updateButtons();
						}
					}
					else
					{
						if (coolingDown_)
						{
							// The cooldown check comes before any change to state_, so a refused
							// start leaves the state as it was.
							MessageBox.Show(this, "Laser is cooling down! Wait a moment!", "Cooling down!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
							buttonGenerate.Enabled = true;
							generateClickEventsDisabled_ = false;

							// This early return must release monitor_ and clear the click flag
							// itself, because the Exit and the reset at the end of the handler are
							// skipped.
							Monitor.Exit(monitor_);
							return;
						}

						else
						{
							// Cleared so a later cooldown may restart generation, then state_ is
							// set before Generate so it already reads Running while the call
							// runs.
							doNotRestartAfterCooling_ = false;
							state_ = ApplicationState.Running;

							try
							{
								pod_.Generate(false, true);
							}
							catch (FTDIException ftdiE)
							{
								// Handle FTDIException.
								bool tryReconnect = pod_.usbConnectionLostEventExceptionFilter(ftdiE);
								string caption = "USB Error",
									message = ftdiE.Message();

								this.Cursor = Cursors.Default; // Normal cursor.

								if (!remoteModeEnabled_)
								{
									if (tryReconnect)
										this.podUsbConnectionLostEvent(ftdiE);
									else
										MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
								}

								state_ = ApplicationState.Primed;
							}

							// Log file.
							//
							string log = signalGenerator_.GetStateInformationString();
							if (userLogFile_ != null)
							{
								string filePath = validateLogFilePath(userLogFile_);
								pulsePattern_.AppendLog(filePath, log);
							}
							else if (defaultLogFile_ != null)
							{
								pulsePattern_.AppendLog(defaultLogFile_, log);
							}
						}

						updateButtons();
						// Clearing the flag only after updateButtons lets the next click through
						// once this one has fully finished.
						generateClickEventsDisabled_ = false;
					}

					Monitor.Exit(monitor_); // !!! Important.
				}
			}
        }

		/// <summary>
		/// Forwards straight to RemoteStart. The MarshalAs(U1) attribute takes effect only when the
		/// method is reached through interop, where the bool is passed as a single byte.
		/// </summary>
		int RemoteStartWithDelegateImpl([MarshalAs(UnmanagedType.U1)] bool start)
		{
			return RemoteStart(start);
		}

		int RemoteStartWithDelegate([MarshalAs(UnmanagedType.U1)] bool start)
		{
			// Without the button there is no control to marshal to, so SOFTWARE is returned and
			// state_ is left untouched.
			if (buttonGenerate != null)
			{
				// When called from a thread other than the one that owns buttonGenerate, the call
				// runs synchronously on that thread through remoteStartDelegate_, and the boxed
				// result is unboxed here. Otherwise RemoteStart runs directly.
				if (buttonGenerate.InvokeRequired)
				{
					object[] args = new object[1];
					args[0] = start;

                    return (int)buttonGenerate.Invoke(remoteStartDelegate_, args);
				}
				else
				{
					return RemoteStart(start);
				}
			}
			else
			{
				return (int)RemoteError.SOFTWARE;
			}
		}

		/// <summary>
		/// Remote start/stop: start=true from Primed begins generation and start=false
		/// from Running stops it; every other case changes nothing and returns OK, so Idle is
		/// never left here.
		/// </summary>
		int RemoteStart([MarshalAs(UnmanagedType.U1)] bool start)
		{
			// Every return path releases monitor_. The two catch blocks do so themselves because
			// they return early.
			Monitor.Enter(monitor_); // !!! Important

			switch (state_)
			{
				case ApplicationState.Running:
					{
						if (!start)
						{
							// As in the button handler, state_ switches to Primed before Stop and
							// goes back to Running if Stop throws. Unlike the button handler, no
							// pod state poll follows Stop, no dialog is shown and
							// doNotRestartAfterCooling_ is not changed.
							state_ = ApplicationState.Primed;

							try
							{
								pod_.Stop();
							}
							catch (FTDIException ftdiE)
							{
								// Handle FTDIException.
								pod_.usbConnectionLostEventExceptionFilter(ftdiE);

								this.Cursor = Cursors.Default; // Normal cursor.

								state_ = ApplicationState.Running;
								Monitor.Exit(monitor_); // !!! Important

								return (int)RemoteError.SOFTWARE;
							}
						}
						break;
					}
				case ApplicationState.Primed:
					{
						if (start)
						{
							// state_ already reads Running while Generate runs. If Generate
							// throws, state_ goes back to Primed and SOFTWARE is returned without
							// writing a log entry.
							state_ = ApplicationState.Running;

							try
							{
								pod_.Generate(false, true);
							}
							catch (FTDIException ftdiE)
							{
								// Handle FTDIException.
								pod_.usbConnectionLostEventExceptionFilter(ftdiE);

								state_ = ApplicationState.Primed;
								Monitor.Exit(monitor_); // !!! Important

								return (int)RemoteError.SOFTWARE;
							}

							// Log file.
							//
							string log = signalGenerator_.GetStateInformationString();
							if (userLogFile_ != null)
							{
								string filePath = validateLogFilePath(userLogFile_);
								pulsePattern_.AppendLog(filePath, log);
							}
							else if (defaultLogFile_ != null)
							{
								pulsePattern_.AppendLog(defaultLogFile_, log);
							}
						}
						break;
					}
			}

			Monitor.Exit(monitor_); // !!! Important
			// updateButtons runs only on the path that did not fail, and only after monitor_ has
			// been released.
			updateButtons();

			return (int)RemoteError.OK;
		}

		/// <summary>
		/// Builds a time entry box with two decimal places and no practical upper limit. BeginInit
		/// and EndInit bracket the property settings. The Click and Leave handlers are attached
		/// after the initial value is assigned, so creating the box never calls TimeValueChanged.
		/// </summary>
		private System.Windows.Forms.NumericUpDown CreateTimeBox(decimal initialValue)
		{
			System.Windows.Forms.NumericUpDown box = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(box)).BeginInit();
			box.DecimalPlaces = 2;
			box.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			box.Increment = new decimal(new int[] {
							 1621797547,
							 1117184025,
							 22587545,
							 1835008});
			box.Location = new System.Drawing.Point(40, 32);
			box.Maximum = decimal.MaxValue;
			box.Minimum = new decimal(new int[] {
							0,
							0,
							0,
							131072});
			box.Name = "numericUpDown1";
			box.Size = new System.Drawing.Size(77, textHeight_);
			box.TabIndex = 0;
			box.TextAlign = HorizontalAlignment.Right;
			try
			{
				// If assigning the requested value throws, the value and the exception message go
				// to the debug window, and the box falls back to its Minimum instead of stopping
				// panel creation.
				box.Value = initialValue;
			}
			catch (Exception exception)
			{
				DebugForm.AppendText("Exception creating TimeBox " + System.Convert.ToString(initialValue));
				DebugForm.AppendText(exception.Message);
				box.Value = box.Minimum;
			}
			((System.ComponentModel.ISupportInitialize)(box)).EndInit();
			box.Click += new System.EventHandler(TimeValueChanged);
			box.Leave += new System.EventHandler(TimeValueChanged);
			return box;
		}

		/// <summary>
		/// Builds a small label that shows the given integer as text, placed at y = textHeight_ and
		/// sized 14 by 22.
		/// </summary>
		private System.Windows.Forms.Label CreateLowHiLabel(int initialValue)
		{
			System.Windows.Forms.Label label = new System.Windows.Forms.Label();
			label.Name = "labelTriggerDelay";
			label.Size = new System.Drawing.Size(14, 22);
			label.TabIndex = 46;
			label.Text = Convert.ToString(initialValue);
			label.Visible = true;
			label.Location = new System.Drawing.Point(6, textHeight_);
			return label;
		}

		/// <summary>
		/// Builds a 0 or 1 state box: Maximum is decimal 1 and Minimum keeps the NumericUpDown
		/// default of 0. Unlike the time and multiplier boxes, PulseValueChanged is hooked to
		/// ValueChanged and Leave before the initial value is assigned.
		/// </summary>
		private System.Windows.Forms.NumericUpDown CreateLowHiBox(int initialValue)
		{
			System.Windows.Forms.NumericUpDown box = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(box)).BeginInit();
			box.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			box.ImeMode = ImeMode.NoControl;
			box.Location = new System.Drawing.Point(8, 32);
			box.Maximum = new decimal(new int[] {
							1,
							0,
							0,
							0});
			box.Name = "numericUpDown1";
			box.Size = new System.Drawing.Size(32, textHeight_);
			box.TabIndex = 3;
			box.TextAlign = HorizontalAlignment.Right;
			box.ValueChanged += new System.EventHandler(PulseValueChanged);
			box.Leave += new System.EventHandler(PulseValueChanged);
			try
			{
				box.Value = initialValue;
			}
			catch (Exception exception)
			{
				DebugForm.AppendText("Exception creating LowHiBox " + System.Convert.ToString(initialValue));
				DebugForm.AppendText(exception.Message);
				box.Value = box.Minimum;
			}
			((System.ComponentModel.ISupportInitialize)(box)).EndInit();
			return box;
		}

		/// <summary>
		/// Builds a multiplier box that accepts whole numbers from 1 to 1000. If assigning the
		/// initial value throws, the catch sets the box to 1. The handlers are attached only after
		/// EndInit.
		/// </summary>
		private System.Windows.Forms.NumericUpDown CreateMultiplierBox(int initialValue)
		{
			System.Windows.Forms.NumericUpDown box = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(box)).BeginInit();
			box.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			box.Location = new System.Drawing.Point(122, 8);
			box.Maximum = new decimal(new int[] {
							1000,
							0,
							0,
							0});
			box.Minimum = new decimal(new int[] {
							1,
							0,
							0,
							0});
			box.Name = "numericUpDown3";
			box.Size = new System.Drawing.Size(XConst.MULTIPLIER_BOX_WIDTH, textHeight_);
			box.TabIndex = 4;
			box.TextAlign = HorizontalAlignment.Right;
			try
			{
				box.Value = initialValue;
			}
			catch (Exception exception)
			{
				DebugForm.AppendText("Exception creating MultiplierBox " + System.Convert.ToString(initialValue));
				DebugForm.AppendText(exception.Message);
				box.Value = box.Minimum;
			}
			((System.ComponentModel.ISupportInitialize)(box)).EndInit();
			box.ValueChanged += new System.EventHandler(MultiplierValueChanged);
			box.Leave += new System.EventHandler(MultiplierValueChanged);
			return box;
		}

		/// <summary>
		/// Builds one channel column from three parts. At the top is a header with the channel
		/// caption and the column titles 0 / 1, t(µs) and a blank multiplier label. In the middle
		/// is a scrollable pulse pattern area, and at the bottom a strip with the maximum frequency
		/// caption and value. The parts that other code updates later are stored in the shared
		/// lists before the column panel is returned.
		/// </summary>
		private System.Windows.Forms.Panel createPulsePanel(int index)
		{
			System.Windows.Forms.Panel panelChannel = new System.Windows.Forms.Panel();
			System.Windows.Forms.Label labelChannel = new System.Windows.Forms.Label();
			System.Windows.Forms.Panel panelChannelLabel = new System.Windows.Forms.Panel();
			System.Windows.Forms.Label labelTime = new System.Windows.Forms.Label();
			System.Windows.Forms.Label labelState = new System.Windows.Forms.Label();
			System.Windows.Forms.Label labelMultiplier = new System.Windows.Forms.Label();
			System.Windows.Forms.Panel panelChannelPulsePattern = new System.Windows.Forms.Panel();
			System.Windows.Forms.Panel panelChannelFreqInfo = new System.Windows.Forms.Panel();

			System.Windows.Forms.GroupBox holderGroupBox = new System.Windows.Forms.GroupBox();
			System.Windows.Forms.Label labelFreqCaption = new System.Windows.Forms.Label();
			System.Windows.Forms.Label labelFreqValue = new System.Windows.Forms.Label();
			System.Windows.Forms.Label labelDcTimeValue = new System.Windows.Forms.Label();

			holderGroupBox.Controls.Add(panelChannel);

			//
			// panelChannel
			//

			panelChannel.Controls.Add(panelChannelPulsePattern);
			// The three children dock Fill, Bottom and Top, so the pulse pattern area takes the
			// height left between the header and the frequency strip.
			panelChannel.Controls.Add(panelChannelFreqInfo);
			panelChannel.Controls.Add(panelChannelLabel);
            // Layout is suspended until ResumeLayout near the end, so the many size and dock
            // settings below are applied in a single layout pass.
            panelChannel.SuspendLayout();

			

			//
			// panelChannelLabel
			//
			panelChannelLabel.Controls.Add(labelState);
			panelChannelLabel.Controls.Add(labelTime);
			panelChannelLabel.Controls.Add(labelChannel);
			if (labelMultiplier != null) panelChannelLabel.Controls.Add(labelMultiplier);
			panelChannelLabel.Dock = System.Windows.Forms.DockStyle.Top;
			panelChannelLabel.Location = new System.Drawing.Point(0, 0);
			panelChannelLabel.Name = "panelChannelLabel";
			panelChannelLabel.Size = new System.Drawing.Size(channelPanelInnerWidth, dpiScaleHeight(45, -4));
			panelChannelLabel.TabIndex = 20;

			//
			// panelChannelPulsePattern
			//
			panelChannelPulsePattern.AutoScroll = true;
			panelChannelPulsePattern.Padding = new System.Windows.Forms.Padding(6);
			panelChannelPulsePattern.Margin = new System.Windows.Forms.Padding(6);
			panelChannelPulsePattern.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			panelChannelPulsePattern.Dock = System.Windows.Forms.DockStyle.Fill;
			panelChannelPulsePattern.DockPadding.All = 0;
			panelChannelPulsePattern.Location = new System.Drawing.Point(0, 0);
			panelChannelPulsePattern.Name = "panelChannelPulsePattern";
			panelChannelPulsePattern.Size = new System.Drawing.Size(channelPanelInnerWidth, 263);
			panelChannelPulsePattern.TabIndex = 21;

			//
			// panelChannelFreqInfo
			//
			panelChannelFreqInfo.Controls.Add(labelFreqValue);
			panelChannelFreqInfo.Controls.Add(labelFreqCaption);
			panelChannelFreqInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
			panelChannelFreqInfo.Location = new System.Drawing.Point(0, 193);
			panelChannelFreqInfo.Name = "panelChannelFreqInfo";
			panelChannelFreqInfo.Size = new System.Drawing.Size(channelPanelInnerWidth, 26);
			panelChannelFreqInfo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			panelChannelFreqInfo.TabIndex = 22;

			//
			// Destination frequency
			//

			float fontSize = 7.25f;
			// When the horizontal DPI scale is above 1.0, the strip uses a smaller font and drops
			// the 6 pixel width reduction. At 100% scaling the caption is freqCaptionWidth - 6
			// wide with 7.25 pt text; above 100% it is the full freqCaptionWidth with 6.75 pt
			// text.
			int subtractWidth = 6;
			if (xDpiScale_ > 1.0)
			{
				fontSize = 6.75f;
				subtractWidth = 0;
			}

			labelFreqCaption.BackColor = System.Drawing.Color.White;
			labelFreqCaption.BorderStyle = System.Windows.Forms.BorderStyle.None;
			labelFreqCaption.Location = new System.Drawing.Point(0, 0);
			labelFreqCaption.Name = "labelChannel1FLabel";
			labelFreqCaption.Size = new System.Drawing.Size(freqCaptionWidth - subtractWidth, 24);
			labelFreqCaption.TabIndex = 34;
			labelFreqCaption.Text = "F      (Hz)";
			labelFreqCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			labelFreqCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", fontSize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			labelFreqCaption.Dock = System.Windows.Forms.DockStyle.Left;
			labelFreqCaption.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
			labelFreqCaption.Margin = new Padding(0, 0, 0, 0);

			//
			// Frequency MAX label
			//
			var FMaxLabel = new System.Windows.Forms.Label();
			// The "max" label is a child of the caption label, drawn over it at (5, 3) with a
			// transparent background and a font a quarter point smaller. It sits in the gap the
			// caption text leaves between F and (Hz).
			FMaxLabel.BackColor = System.Drawing.Color.Transparent;
			FMaxLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
			FMaxLabel.Location = new System.Drawing.Point(5, 3);
			FMaxLabel.Name = "labelMax";
			FMaxLabel.Size = new System.Drawing.Size(30, 24);
			FMaxLabel.TabIndex = 35;
			FMaxLabel.Text = "max";
			FMaxLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			FMaxLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", fontSize - 0.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			labelFreqCaption.Controls.Add(FMaxLabel);

			//
			// Frequency value label
			//
			labelFreqValue.BorderStyle = System.Windows.Forms.BorderStyle.None;
			labelFreqValue.Name = "labelChannel1FValue";
			labelFreqValue.RightToLeft = System.Windows.Forms.RightToLeft.No;
			labelFreqValue.BackColor = System.Drawing.Color.White;
			labelFreqValue.TabIndex = 35;
			labelFreqValue.Text = "8966.6";
			labelFreqValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			labelFreqValue.Font = new System.Drawing.Font("Microsoft Sans Serif", fontSize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			labelFreqValue.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
			labelFreqValue.Margin = new Padding(0, 0, 0, 0);
			// The value label fills whatever width the left-docked caption leaves in the strip,
			// with its text right-aligned.
			labelFreqValue.Dock = System.Windows.Forms.DockStyle.Fill;

			//
			// panelChannel
			//
			panelChannel.Dock = System.Windows.Forms.DockStyle.Left;
			// Channels are laid side by side, each XConst.CHANNEL_PANEL_FULL_WIDTH wide, offset by
			// index; e.g. with width 166, channel 2 starts at x = 166 * 2 + 3 = 335.
			panelChannel.Location = new System.Drawing.Point(XConst.CHANNEL_PANEL_FULL_WIDTH * index + 3, 116);
			panelChannel.Name = "panelChannel";
			panelChannel.Size = new System.Drawing.Size(XConst.CHANNEL_PANEL_FULL_WIDTH, 276);
			panelChannel.TabIndex = 56;

			//
			// Label Channel
			//
			labelChannel.Dock = System.Windows.Forms.DockStyle.None;
			labelChannel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			labelChannel.Location = new System.Drawing.Point(0, 0);
			labelChannel.Name = "labelChannel";
			labelChannel.Size = new System.Drawing.Size(channelPanelInnerWidth - channelLabelOffset, 22);
			labelChannel.TabIndex = 20;
			labelChannel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			labelChannel.Text = String.Format("C {0}", index);
			// With AutoSize on and MaximumSize capping the width at the inner width minus
			// channelLabelOffset and the height at 45, a long channel caption wraps inside the
			// header instead of widening it.
			labelChannel.AutoSize = true;
			labelChannel.MaximumSize = new Size(channelPanelInnerWidth - channelLabelOffset, 45);

			//
			// Label Multiplier
			//
			int firstRowOffsetY = dpiScaleHeight(27, 0);
			if (labelMultiplier != null)
			{
				labelMultiplier.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				labelMultiplier.Location = new System.Drawing.Point(90, firstRowOffsetY);
				labelMultiplier.Name = "labelMultiplier";
				labelMultiplier.Size = new System.Drawing.Size(dpiScaleWidth(16, 2), 16);
				labelMultiplier.TabIndex = 8;
				labelMultiplier.Text = " ";
				labelMultiplier.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			}

			//
			// Label State
			//
			labelState.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			labelState.Location = new System.Drawing.Point(0, firstRowOffsetY);
			labelState.Name = "labelState";
			labelState.Size = new System.Drawing.Size(dpiScaleWidth(32, 0), 16);
			labelState.TabIndex = 7;
			labelState.Text = "0 / 1";
			labelState.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

			//
			// Label Time
			//
			labelTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			labelTime.Location = new System.Drawing.Point(40, firstRowOffsetY);
			labelTime.Name = "labelTime";
			labelTime.Size = new System.Drawing.Size(dpiScaleWidth(42, 0), 16);
			labelTime.TabIndex = 6;
			labelTime.Text = "t(µs)";
			labelTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

			panelChannel.ResumeLayout();

			// Each call appends exactly one entry to each of the five lists, so entries added by
			// the same call share the same position in all of them.
			panelChannelPulsePatterns_.Add(panelChannelPulsePattern);
			panelChannelLabels_.Add(labelChannel);
			panelChannels_.Add(panelChannel);
			freqLabels_.Add(labelFreqValue);
			// labelDcTimeValue is added to no container, so this entry never appears on screen.
			timeLabels_.Add(labelDcTimeValue);

			return panelChannel;
		} // END CreatePulsePanel
	} // End class Form1
} // namespace
