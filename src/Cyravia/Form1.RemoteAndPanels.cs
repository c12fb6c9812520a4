/*
 * Runs the form's pulse-pattern panels, its remote TCP control, and the voltage and frequency
 * boxes. SwitchPulsePattern lays out one panel per channel and asks UpdatePulsePanel to create or
 * refresh each pulse's state label, time box and multiplier box. Ticking remote mode primes the
 * device and starts a worker thread (DoListen), which serves one TCP client at a time and answers
 * each one-byte command with one byte. The UI thread and the worker share remoteModeEnabled_,
 * listening_, state_ and the connection fields. formsEventsDisabled_ is set while code writes into
 * controls, so the ValueChanged and CheckedChanged handlers return early instead of writing the
 * values back.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Threading;

namespace Cyravia
{
	// Bytes of the remote TCP protocol (DoListen): the three enums share no value, so an answer
	// byte tells which kind it is. STATE_OK equals RemoteError.OK.
	public enum RemotePacket : byte { PACKET_START = 0x20, RISE_START = 0x21, PACKET_OPEN_FILE = 0x22 }

	public enum RemoteObjectStates : byte
	{
		/// <summary>
		/// DoListen writes these answers: REJECTED for a start while idle, BUSY for a file while
		/// running, NOT_FOUND for an empty or missing file, INVALID_CONTENT for a file that fails
		/// to load as valid, and INVALID_PACKET for any unknown command byte.
		/// </summary>
		STATE_OK = 0x00, STATE_REJECTED = 0x10, STATE_BUSY = 0x11, STATE_NOT_FOUND = 0x12,
		STATE_INVALID_CONTENT = 0x13, STATE_INVALID_PACKET = 0x14
	}

	public enum RemoteError : byte
	{
		/// <summary>
		/// DoListen compares only OK against the result of RemoteStartWithDelegate, to decide
		/// whether to wait for the pod worker before answering.
		/// </summary>
		OK = 0x00, SOFTWARE = 0x01, TMTC = 0x02, TTM = 0x03, DC = 0x04,
		HW_BUG_LASER_0_DOES_NOT_SUPPORT_20NS = 0x05, RBSIZE = 0x06, EMPTY = 0x07
	}

	/// <summary>
	/// Summary description for Form1.
	/// </summary>
    public partial class Form1 : System.Windows.Forms.Form, IPodEvents
	{
        #region FormUtils

        protected void SwitchPulsePattern(PulsePattern pattern, bool showNotification)
		{
			// The panel stays hidden while channel panels are resized and moved, and is shown
			// again near the end before AdjustFormSize runs.
			panelPulsePattern.Hide();
			// Resets the red highlight on the time and frequency labels at the previous index
			// before that index goes back to zero.
			GetTimeLabel(this.redColorMinIndex_).ForeColor = System.Drawing.Color.Black;
			GetFreqLabel(this.redColorMinIndex_).ForeColor = System.Drawing.Color.Black;
		    redColorMinIndex_ = 0;
			pulsePattern_ = pattern;

            Control.ControlCollection controls = groupBoxPulsePattern.Controls;
			bool pulsesDisabled = false;
		    int panelX = 0;
		    int channelMaxHeight = -1;
		    // Channels are walked from last to first, and panelX adds each enabled panel's width
		    // plus a 2-pixel gap. With two enabled panels of width 100, panelX ends at 204 and the
		    // container width becomes 207.
		    for (int channelIndex = panelChannels_.Count-1; -1 < channelIndex; channelIndex--)
			{
				bool enabled = PulsePattern.GetChannelEnabled(channelIndex);
				Panel panel = GetChannelPanel(channelIndex);
				panel.Visible = enabled;
                // The full width is used when multipliers show. Otherwise the multiplier box
                // width, minus an indent of 1 px (or 14 px DPI-scaled on scaled screens), is taken
                // off. Clamping at zero means the panel is never widened.
                int wTarget = XConst.CHANNEL_PANEL_FULL_WIDTH;
			    if (menuItemShowMultipliers.Checked == false)
			    {
			        int indentSub = 1;
			        if (xDpiScale_ > 1.0)
			        {
			            indentSub = dpiScaleWidth(14, 0.0);
			        }
			        int xMBoxSubst = Math.Max(XConst.MULTIPLIER_BOX_WIDTH - indentSub, 0);
                    wTarget = XConst.CHANNEL_PANEL_FULL_WIDTH - xMBoxSubst;
			    }
			    if (panel.Width != wTarget)
			    {
			        panel.Width = wTarget;
			    }
                Label channelLabel = GetChannelLabel(channelIndex);
			    // Centres the channel label in its parent; Math.Max keeps it at 0 when the label
			    // is wider than the parent. The location is written only when it differs.
			    int xTarget = Math.Max(channelLabel.Parent.Width - channelLabel.Width, 0)/2;
			    Point lrLoc = channelLabel.Location;
			    if (lrLoc.X != xTarget)
			    {
			        lrLoc = new Point(xTarget, lrLoc.Y);
			        channelLabel.Location = lrLoc;
			    }
				if (enabled)
				{
					panelX = panel.Width + panelX + 2;
					// Each panel is added once; disabled panels stay in the collection but are
					// hidden.
					if (!controls.Contains(panel))
						controls.Add(panel);
				}
				int requiresHeight = 0;
				// UpdatePulsePanel returns in requiresHeight the height its shown pulses need, or
				// -1 when it has none. The largest such height sets the container height.
				bool res = UpdatePulsePanel(channelIndex, GetChannelPulsePatternPanel(channelIndex), ref requiresHeight);
				if (res)
					pulsesDisabled = true;
			    if (requiresHeight > 0)
			        channelMaxHeight = requiresHeight > channelMaxHeight ? requiresHeight : channelMaxHeight;
			}

			panelPulsePattern.Width = panelX + 3;
            // The height is left as it is when no channel reported a need.
            if (channelMaxHeight > 0)
            {
                int height = dpiScaleHeight(XConst.CHANNEL_PANEL_TOP_LOCATION, 0.0);
                panelPulsePattern.Height = height + channelMaxHeight;
            }
			// Refreshes the four voltage boxes from the stored percentages, which also
			// re-evaluates each box's Enabled flag.
			UpdateVoltage(0, true);
			UpdateVoltage(1, true);
			UpdateVoltage(2, true);
			UpdateVoltage(3, true);
			panelPulsePattern.Show();
            AdjustFormSize();
			// The warning needs all of: lastTwoDisabled unset, a disabled pulse reported, the
			// caller asking for it, and messages turned on in the menu.
			if (!lastTwoDisabled && pulsesDisabled && showNotification && menuItemShowMessages.Checked)
			{
				MessageBox.Show(this, MSG_PULSES_DISABLED_EXT_TRIG, MSG_PULSES_DISABLED_EXT_TRIG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

			}
		}

		protected bool UpdatePulsePanel(int channelIndex, Panel panel, ref int requiredMinHeight)
		{
            bool needMessage = false;
            // -1 tells the caller that no pulse of this channel is shown.
            requiredMinHeight = -1;
			// In local mode, missing controls are created on demand. In remote mode, only the
			// values of existing controls are refreshed.
			if (!this.remoteModeEnabled_)
			{
				int pulseCount = pulsePattern_.GetPulseCount(channelIndex);
				bool channelEnabled = PulsePattern.GetChannelEnabled(channelIndex);
				Point p = panel.Location;
				// Rows stack downward. y starts at 4 and grows by the state label's height for
				// every pulse, shown or not, so hidden rows keep their slot.
				int x = p.X + 2;
				int y = 4;
                int channelBottomY = Int32.MinValue;
				for (int i = 0; i < pulseCount; i++)
				{
					ArrayList stateLabels = pulseControls_[channelIndex];
					// The per-channel control lists only grow. Index i exists once created, so a
					// later call with fewer pulses leaves the extra controls in place.
					if (stateLabels.Count <= i)
					{
						Label newStateLabel = CreateLowHiLabel(pulsePattern_.GetPulseState(channelIndex, i));
						newStateLabel.Location = new Point(x, y + 4);
						pulseControls_[channelIndex].Insert(i, newStateLabel);
						panel.Controls.Add(newStateLabel);
					}
					Label stateLabel = (Label)stateLabels[i];
					ArrayList timeBoxes = timeControls_[channelIndex];
					if (timeBoxes.Count <= i)
					{
                        NumericUpDown newTimeBox = CreateTimeBox(Convert.ToDecimal(pulsePattern_.GetPulseTime(channelIndex, i)));
						// The time box sits right of the state label, and the multiplier box sits
						// right of the time box. The label's y+4 lines it up with the boxes.
						newTimeBox.Location = new Point(stateLabel.Width + x, y);
						// Minimum, maximum, increment and decimals are set only when the box is
						// created; later calls change only Value.
						newTimeBox.Minimum = Convert.ToDecimal(pulsePattern_.GetPulseMin(channelIndex, i));
                        newTimeBox.Maximum = Convert.ToDecimal(pulsePattern_.GetPulseMax(channelIndex, i));
						newTimeBox.Increment = Convert.ToDecimal(pulsePattern_.GetPulseIncrement(channelIndex, i));
						newTimeBox.DecimalPlaces = pulsePattern_.GetPulseDecimals(channelIndex, i);
						timeControls_[channelIndex].Insert(i, newTimeBox);
						panel.Controls.Add(newTimeBox);
					}
					NumericUpDown timeBox = (NumericUpDown)timeBoxes[i];
                    timeBox.Value = Convert.ToDecimal(pulsePattern_.GetPulseTime(channelIndex, i));
                    ArrayList multBoxes = multiplierControls_[channelIndex];
					if (multBoxes.Count <= i)
					{
						NumericUpDown newMultBox = CreateMultiplierBox(pulsePattern_.GetPulseMultiplier(channelIndex, i));
						newMultBox.Location = new Point(stateLabel.Width + x + timeBox.Width, y);
						multiplierControls_[channelIndex].Insert(i, newMultBox);
						panel.Controls.Add(newMultBox);
					}
					NumericUpDown multBox = (NumericUpDown)multBoxes[i];
				    // With multipliers hidden, the pattern's multiplier is reset to 1 along with
				    // the box, so the stored pattern matches what is shown.
				    if (menuItemShowMultipliers.Checked)
				    {
				        multBox.Value = pulsePattern_.GetPulseMultiplier(channelIndex, i);
				    }
				    else
				    {
                        multBox.Value = 1;
                        pulsePattern_.SetPulseMultiplier(channelIndex, i, 1);
				    }
					int channelEnabledPulses = PulsePattern.GetChannelShowPulses(channelIndex);
					// A pulse shows only when its index is below the channel's shown-pulse count
					// and the channel is enabled. Otherwise its time is zeroed and its multiplier
					// reset to 1 in the pattern.
					if (channelEnabledPulses > i && channelEnabled)
					{
						stateLabel.Visible = true;
						timeBox.Visible = true;
				        multBox.Visible = menuItemShowMultipliers.Checked;
					}
					else
					{
                        pulsePattern_.SetPulseTime(channelIndex, i, 0);
                        pulsePattern_.SetPulseMultiplier(channelIndex, i, 1);
						stateLabel.Visible = false;
						timeBox.Visible = false;
					    multBox.Visible = false;
                        timeBox.Value = 0;
					}
					// The bottom is tracked for pulses under the shown count even on a disabled
					// channel. For example, a time box at Y=4 with height 20 and bottom padding 0
					// gives 24, and the reported height becomes 40 once 16 is added below.
					if (i < channelEnabledPulses)
					{
					    Point tmLoc = timeBox.Location;
                        Padding margin = timeBox.Padding;
						int bottom = margin.Bottom + timeBox.Height;
						int bottomMargin = tmLoc.Y + bottom;
						channelBottomY = bottomMargin <= channelBottomY ? channelBottomY : bottomMargin;
					}
					y = stateLabel.Height + y;
				}
                if (channelBottomY != Int32.MinValue)
                    requiredMinHeight = channelBottomY + 16;
			}
			else
			{
				// This branch indexes existing controls directly. A missing control throws, and
				// the outer catch logs it for that pulse and moves on to the next.
				int pulseCount = pulsePattern_.GetPulseCount(channelIndex);
                bool channelEnabled = PulsePattern.GetChannelEnabled(channelIndex);
				for (int i = 0; i < pulseCount; i++)
				{
				    try
				    {
                        int channelEnabledPulses = PulsePattern.GetChannelShowPulses(channelIndex);
                        if (channelEnabledPulses <= i
                            || channelEnabled == false)
                        {
                            pulsePattern_.SetPulseTime(channelIndex, i, 0);
                            pulsePattern_.SetPulseMultiplier(channelIndex, i, 1);
                        }
				        NumericUpDown timeBox = (NumericUpDown)timeControls_[channelIndex][i];
                        try
                        {
                            // A NumericUpDown throws when Value is outside Minimum..Maximum. The
                            // box then falls back to its minimum and the error is logged.
                            timeBox.Value = Convert.ToDecimal(pulsePattern_.GetPulseTime(channelIndex, i));
                        }
				        catch (Exception ex)
				        {
						    DebugForm.AppendText("Exception setting time on ch index " + Convert.ToString(channelIndex) + " pulse index " + Convert.ToString(i));
                            DebugForm.AppendText(ex.Message);
				            timeBox.Value = timeBox.Minimum;
				        }
						NumericUpDown multBox = (NumericUpDown)multiplierControls_[channelIndex][i];
				        try
				        {
                            multBox.Value = pulsePattern_.GetPulseMultiplier(channelIndex, i);
				        }
						catch (Exception ex)
						{
							DebugForm.AppendText("Exception setting multiplier on ch index " + Convert.ToString(channelIndex) + " pulse index " + Convert.ToString(i));
							DebugForm.AppendText(ex.Message);
							multBox.Value = multBox.Minimum;
						}
				    }
                    catch (Exception ex)
                    {
                        DebugForm.AppendText("Remote UpdatePulsePanel failed");
                        DebugForm.AppendText(ex.Message);
                    }
				}
			}
			// Channel times and frequencies are recomputed on every call, once per channel during
			// SwitchPulsePattern.
			UpdateAllChannelTimesAndFrequencies();
			return needMessage;
		}
        #endregion FormUtils
        #region EventHandlers

        private void checkBoxRemoteMode_CheckedChanged(object sender, System.EventArgs e)
		{
			// Set while a refused tick is taken back, which must not run the untick branch.
			if (formsEventsDisabled_)
				return;
			this.Cursor = Cursors.WaitCursor;
			// Ticking while Running or Primed is refused, and the tick is undone with the guard
			// flag set. Ticking while Idle tries to prime through buttonSet_Click. Only if that
			// reaches Primed are Set and Generate disabled, remote mode turned on and the listener
			// thread started.
			if (checkBoxRemoteMode.Checked == true)
			{
				switch (this.state_)
				{
					case ApplicationState.Running:
						formsEventsDisabled_ = true;
						checkBoxRemoteMode.Checked = false;
						formsEventsDisabled_ = false;
						this.remoteModeEnabled_ = false;
						break;
					case ApplicationState.Primed:
						formsEventsDisabled_ = true;
						checkBoxRemoteMode.Checked = false;
						formsEventsDisabled_ = false;
						this.remoteModeEnabled_ = false;
						break;
					case ApplicationState.Idle:
						this.buttonSet_Click(this, null);
						if (this.state_ == ApplicationState.Primed)
						{
							this.buttonSet.Enabled = false;
							this.buttonGenerate.Enabled = false;
							this.remoteModeEnabled_ = true;
							this.Listen();
						}
						else
						{
							// This untick runs without the guard flag, so the handler re-enters
							// through the untick branch below before this branch finishes.
							checkBoxRemoteMode.Checked = false;
							this.remoteModeEnabled_ = false;
						}
                        updateButtons();
						break;
				}
			}
			else
			{
				// A running generation is stopped through the Generate button handler, and a
				// primed state is dropped to Idle, before remote mode is cleared.
				if (this.state_ == ApplicationState.Running)
				{
					this.buttonGenerate_Click(this, null);
				}
				if (this.state_ == ApplicationState.Primed)
				{
					this.RemoteChangeState(ApplicationState.Idle);
					this.buttonSet.Enabled = true;
					this.buttonGenerate.Enabled = false;
				}
				// Clearing the flag before StopListen makes the listener's loop conditions false,
				// so the worker does not go back to accepting.
				this.remoteModeEnabled_ = false;
				EnableControlsAfterGeneration();
				this.StopListen();
				SwitchPulsePattern(pulsePattern_, true);
				UpdateGenerationControls();
				SyncAndUpdateTrigSyncSettingPanel();
                updateButtons();
			}
			this.Cursor = Cursors.Default;
		}

		private void StopListen()
		{
			if (listening_ == true)
			{
                // Local copies keep a field replaced by the worker between the null check and the
                // call from being used. Stopping the listener ends a blocked AcceptTcpClient with
                // an exception, and closing the stream and client ends a blocked ReadByte.
                TcpListener pTcpLstn = tcpListener_;
                if (pTcpLstn != null)
				pTcpLstn.Stop();
				if (remoteWorker_.IsAlive == true)
				{
                    NetworkStream pNetStm = networkStream_;
                    if (pNetStm != null)
                        pNetStm.Close();
                    TcpClient pTcpClient = tcpClient_;
                    if (pTcpClient != null)
	                    pTcpClient.Close();
					// The UI thread blocks in Join until the worker has ended.
					remoteWorker_.Abort();
					remoteWorker_.Interrupt();
					remoteWorker_.Join();
				}
				// DoListen also clears this flag itself when its loop ends.
				listening_ = false;
			}
		}

		private void Listen()
		{
			if (listening_ == true)
				StopListen();
            // Waits in 100 ms steps for any previous worker to end, so the new TcpListener does
            // not start while the old thread may still hold the port.
            if (this.remoteWorker_ != null)
            {
                while (this.remoteWorker_.IsAlive == true)
                {
                    Thread.Sleep(100);
                    if (this.remoteWorker_ == null)
                        break;
                }
            }

			// The flag is set before the thread starts, so a StopListen that runs at once finds it
			// set.
			listening_ = true;
			remoteWorker_ = new Thread(new ThreadStart(DoListen));
			remoteWorker_.Name = "Remote TCP/IP listener thread";
			remoteWorker_.Start();
		}

		private void DoListen()
		{
			char[] chars = null;
			string fileName = null;
            uint i;
			uint fileNameLength = 0;
			// Binds all local interfaces at port_.
			tcpListener_ = new TcpListener(IPAddress.Any, (int) port_);
			this.tcpListener_.Start();
			// Serves one client at a time. It closes the previous connection, blocks in
			// AcceptTcpClient, then reads commands until the peer disconnects or remote mode is
			// left.
			while (this.remoteModeEnabled_)
			{
				try
				{
                    NetworkStream pNetStm = networkStream_;
                    if (pNetStm != null)
                        pNetStm.Close();
                    TcpClient pTcpClient = tcpClient_;
				    if (pTcpClient != null)
                        pTcpClient.Close();
					tcpClient_ = tcpListener_.AcceptTcpClient();
					this.networkStream_ = this.tcpClient_.GetStream();
					bool connectionBroken = false;
					// Every command is one type byte followed by four bytes. START and RISE_START
					// discard those four bytes, and OPEN_FILE reads them as the name length.
					while (this.remoteModeEnabled_ && !connectionBroken)
					{
						i = 0;
						int n = -1;
						try
						{
							n = this.networkStream_.ReadByte();
						}
						catch (Exception)
						{
							connectionBroken = true;
							break;
						}
						// -1 means the peer closed. The break ends the inner loop, the finally
						// closes the connection, and the outer loop accepts the next client.
						if (n == -1)
						{
							connectionBroken = true;
							break;
						}
						if (n == (int) RemotePacket.PACKET_START)
						{
							i = 0;
							while (i < 4)
							{
								if (this.networkStream_.ReadByte() == -1)
								{
									connectionBroken = true;
									break;
								}
								i = i + 1;
							}
							if (connectionBroken)
								break;
							// START is answered OK with no action while Running, with the result
							// of RemoteStartWithDelegate(true) while Primed, and with REJECTED
							// while Idle. The continue there skips the second write.
							int answer = (int)RemoteObjectStates.STATE_OK;
							switch (this.state_)
							{
								case ApplicationState.Running:
									break;
								case ApplicationState.Primed:
                                    answer = RemoteStartWithDelegate(true);
									break;
								case ApplicationState.Idle:
									this.networkStream_.WriteByte((byte) RemoteObjectStates.STATE_REJECTED);
									continue;
							}
							this.networkStream_.WriteByte((byte) answer);
						}
                        else if (n == (int)RemotePacket.RISE_START)
                        {
                            int answer = (int)RemoteObjectStates.STATE_OK;
                            i = 0;
                            while (i < 4)
                            {
                                if (this.networkStream_.ReadByte() == -1)
                                {
                                    connectionBroken = true;
                                    break;
                                }
                                i = i + 1;
                            }
                            if (connectionBroken)
                                break;

                            // RISE_START acts only while Running; in any other state it is
                            // answered OK.
                            if (this.state_ == ApplicationState.Running)
                            {
                                answer = RemoteStartWithDelegate(false);
                                // Answer once the run has ended, so a start sent at once finds no
                                // old worker for Pod.Generate to wait on while it holds monitor_.
                                while (answer == (int)RemoteError.OK && pod_.isWorkerAlive())
                                    Thread.Sleep(10);
                            }
                            this.networkStream_.WriteByte((byte)answer);
                        }
                        else
                        {
							if (n == (int) RemotePacket.PACKET_OPEN_FILE)
							{
								fileNameLength = 0;
								i = 0;
								while (i < 4)
								{
									int readByte = this.networkStream_.ReadByte();
									if (readByte == -1)
									{
										connectionBroken = true;
										break;
									}
									// The length is little-endian, with byte i shifted left by
									// 8*i. Bytes 05 00 00 00 give 5, and 00 01 00 00 give 256.
									uint w = (uint) readByte << ((int) i << 3);
									fileNameLength = fileNameLength | w;
									i = i + 1;
								}
								if (connectionBroken)
									break;
								int toRead = (int) fileNameLength;
								fileName = "";
								uint j = 0;
								// Each received byte becomes one char with the same code, 0 to
								// 255. For example, length 3 followed by bytes 'a','b','c' gives
								// "abc".
								chars = new char[(int) fileNameLength];
								while (toRead > 0)
								{
									int readByte = this.networkStream_.ReadByte();
                                    if (readByte == -1)
                                    {
                                        connectionBroken = true;
                                        break;
                                    }
									toRead--;
									ushort w = Convert.ToUInt16(readByte);
									chars[(int) j] = Convert.ToChar(w);
									j++;
								}
								if (connectionBroken)
									break;
								fileName = new string(chars);
								// Checks run in this order: busy, empty name, then a Primed device
								// is dropped to Idle before loading. After a good load, the answer
								// is the result of priming again, converted to a byte.
								if (this.state_ == ApplicationState.Running)
								{
									this.networkStream_.WriteByte((byte) RemoteObjectStates.STATE_BUSY);
									continue;
								}
							    if (fileName == "")
							    {
							        this.networkStream_.WriteByte((byte) RemoteObjectStates.STATE_NOT_FOUND);
							        continue;
							    }
								if (this.state_ == ApplicationState.Primed)
								{
                                    RemoteChangeStateWithDelegate(ApplicationState.Idle);
								}
								int res = RemoteLoadFileWithDelegate(fileName);
								if (res == AppConfig.APP_CFG_ERROR_NOT_FOUND)
								{
									this.networkStream_.WriteByte((byte) RemoteObjectStates.STATE_NOT_FOUND);
									continue;
								}
								if (res == AppConfig.APP_CFG_ERROR_INVALID)
								{
									this.networkStream_.WriteByte((byte) RemoteObjectStates.STATE_INVALID_CONTENT);
									continue;
								}
								res = RemoteChangeStateWithDelegate(ApplicationState.Primed);
								this.networkStream_.WriteByte(Convert.ToByte(res));
								continue;
							}
						    // Shown from the UI thread, so the listener answers and goes on meanwhile.
						    BeginInvoke((MethodInvoker)delegate { MessageBox.Show(null, Convert.ToString(n), "Unknown packet type", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); });
						    // Posting the message box lets the answer go out at once, and the loop
						    // then waits for the next command.
						    this.networkStream_.WriteByte((byte) RemoteObjectStates.STATE_INVALID_PACKET);
                            continue;
                        }
					    // Reached only after a START that was not rejected and after RISE_START,
					    // because every other path ends in continue or break.
					    try
					    {
					        DebugForm.AppendText(Convert.ToString(n));
					    }
					    catch (Exception)
					    {
					    }
					}
					continue;
				}
				catch (Exception ex2)
				{
				    // Any other failure on this connection, including the one thrown when
				    // StopListen stops the listener, is logged here. The finally then closes the
				    // connection.
				    DebugForm.AppendText(ex2.Message);
			    }
				finally
				{
				    try
				    {
				        NetworkStream pNetStm = networkStream_;
				        if (pNetStm != null)
				            pNetStm.Close();
				        TcpClient pTcpClient = tcpClient_;
				        if (pTcpClient != null)
				            pTcpClient.Close();
				    }
				    catch (Exception ex1)
				    {
				        DebugForm.AppendText(ex1.Message);
				    }
				}
			}
			// The loop also ends by itself once remote mode is left, and StopListen then skips the
			// listener: free the port here as well.
			this.tcpListener_.Stop();
			// The worker clears the flag itself, so a later Listen does not call StopListen on a
			// thread that has already finished.
			listening_ = false;
		}

		private void groupBoxPulsePattern_Enter(object sender, System.EventArgs e)
		{

		}

		private void groupBoxTrigger_Enter(object sender, System.EventArgs e)
		{

		}

		private void numericUpDownVoltage1_ValueChanged(object sender, System.EventArgs e)
		{
		    // Clamps to 0..100 before mapping. Setting Value raises ValueChanged again, and that
		    // call finds the value in range.
		    int maxValue = 100;
		    int minValue = 0;

			if (numericUpDownVoltage1.Value > maxValue)
				numericUpDownVoltage1.Value = maxValue;
			else if (numericUpDownVoltage1.Value < minValue)
				numericUpDownVoltage1.Value = minValue;
            // Skipped while UpdateVoltage writes the boxes, so a refresh from the pod is not
            // written back as a user change.
            if (!formsEventsDisabled_)
				UpdateVoltage(0, false);
		}

        private void UpdateVoltage(int index, bool fromPod)
        {
            // The flag covers the whole update and is cleared after the catch, so it is also reset
            // when an exception is swallowed.
            formsEventsDisabled_ = true;
            try
            {
                AppConfig pAppCfg = AppConfig.GetAppConfig();
                double percentsMin = pAppCfg.GetVoltageLimit((uint)index, false);
                double percentsMax = pAppCfg.GetVoltageLimit((uint)index, true);
                int storedPercent = PulsePattern.GetVoltage(index);
                // The configured limits are clamped to 1..100, and max is raised to min when it is
                // not above min.
                if (percentsMin < 1.0)
                    percentsMin = 1.0;
                if (percentsMax > 100.0)
                    percentsMax = 100.0;
                if (percentsMax <= percentsMin)
                    percentsMax = percentsMin;
                double percentsDif = percentsMax - percentsMin;
                double val = 0;
                double volt = 0;
                if (fromPod)
                {
                    // A zero span (min equal to max) shows the bottom of the box.
                    volt = percentsDif > 0 ? (storedPercent - percentsMin) / percentsDif * 99.0 + 1.0 : 1.0;
                    if (volt < 1.0)
                        volt = 1.0;
                    else if (volt > 100.0)
                        volt = 100.0;
                }
                else
                {
                    double v = 0;
                    switch (index)
                    {
                        case 0:
                            v = (double)numericUpDownVoltage1.Value;
                            break;
                        case 1:
                            v = (double)numericUpDownVoltage2.Value;
                            break;
                        case 2:
                            v = (double)numericUpDownVoltage3.Value;
                            break;
                        case 3:
                            v = (double)numericUpDownVoltage4.Value;
                            break;
                    }
                    // The inverse mapping from box to percentage: with the same limits, a box
                    // value of 50 gives 49/99*60+20 ≈ 49.7, clamped to 1..100 and rounded before
                    // it is stored.
                    val = (v - 1.0) / 99.0 * percentsDif + percentsMin;
                    if (val < 1.0)
                        val = 1.0;
                    else if (val > 100.0)
                        val = 100.0;
                }
                switch (index)
                {
                    case 0:
                        if (fromPod)
                            numericUpDownVoltage1.Value = AppConfig.Round(volt);
                        // Each voltage index i takes its Enabled flag from
                        // smartLaserPresentByChannel_ at 2*i+1.
                        numericUpDownVoltage1.Enabled = smartLaserPresentByChannel_[1];
                        break;
                    case 1:
                        if (fromPod)
                            numericUpDownVoltage2.Value = AppConfig.Round(volt);
                        numericUpDownVoltage2.Enabled = smartLaserPresentByChannel_[3];
                        break;
                    case 2:
                        if (fromPod)
                            numericUpDownVoltage3.Value = AppConfig.Round(volt);
                        numericUpDownVoltage3.Enabled = smartLaserPresentByChannel_[5];
                        break;
                    case 3:
                        if (fromPod)
                            numericUpDownVoltage4.Value = AppConfig.Round(volt);
                        numericUpDownVoltage4.Enabled = smartLaserPresentByChannel_[7];
                        break;
                }
                // Only updates that start from the box write into the pattern.
                if (!fromPod)
                    PulsePattern.SetVoltage(index, AppConfig.Round(val));
            }
            catch (Exception)
            {
            }
            formsEventsDisabled_ = false;
        }

		private void numericUpDownVoltage2_ValueChanged(object sender, System.EventArgs e)
		{
            int maxValue = 100;
            int minValue = 0;

            if (numericUpDownVoltage2.Value > maxValue)
				numericUpDownVoltage2.Value = maxValue;
            else if (numericUpDownVoltage2.Value < minValue)
				numericUpDownVoltage2.Value = minValue;
			if (!formsEventsDisabled_)
				UpdateVoltage(1, false);
		}

		private void numericUpDownVoltage3_ValueChanged(object sender, System.EventArgs e)
		{
            int maxValue = 100;
            int minValue = 0;

            if (numericUpDownVoltage3.Value > maxValue)
				numericUpDownVoltage3.Value = maxValue;
            else if (numericUpDownVoltage3.Value < minValue)
				numericUpDownVoltage3.Value = minValue;
			if (!formsEventsDisabled_)
				UpdateVoltage(2, false);
		}

		private void numericUpDownVoltage4_ValueChanged(object sender, System.EventArgs e)
		{
            int maxValue = 100;
            int minValue = 0;

            if (numericUpDownVoltage4.Value > maxValue)
				numericUpDownVoltage4.Value = maxValue;
            else if (numericUpDownVoltage4.Value < minValue)
				numericUpDownVoltage4.Value = minValue;
			if (!formsEventsDisabled_)
				UpdateVoltage(3, false);
		}

		private void numericUpDownInternalFrequency_ValueChanged(object sender, System.EventArgs e)
		{
		    if (!formsEventsDisabled_)
		    {
		        formsEventsDisabled_ = true;
		        NumericUpDown frequency = (NumericUpDown) sender;
		        // The box's text is taken as the previous value and Value as the new one. Text
		        // that cannot be parsed falls back to the minimum, and an overflow falls back to
		        // the maximum.
		        string stringValue = frequency.Text;
		        PulseGenerator.Going going = PulseGenerator.Going.NONE;
		        int oldValue = 0;
		        int newValue = 0;
		        try
		        {
		            oldValue = Convert.ToInt32(stringValue);
		        }
		        catch (FormatException)
		        {
		            oldValue = (int)frequency.Minimum;
		        }
		        catch (OverflowException)
		        {
		            oldValue = (int)frequency.Maximum;
		        }
		        catch (Exception ex)
		        {
		            MessageBox.Show(this, ex.ToString(), "FAIL!", MessageBoxButtons.OK,
		                            MessageBoxIcon.Exclamation);
		        }
		        try
		        {
		            newValue = Convert.ToInt32(frequency.Value);
		        }
		        catch (FormatException)
		        {
		            newValue = (int) frequency.Minimum;
		        }
		        catch (OverflowException)
		        {
		            newValue = (int)frequency.Maximum;
		        }
		        catch (Exception ex)
		        {
		            MessageBox.Show(this, ex.ToString(), "FAIL!", MessageBoxButtons.OK,
		                            MessageBoxIcon.Exclamation);
		        }
		        try
		        {
		            if (newValue > frequency.Maximum)
		                newValue = Convert.ToInt32(frequency.Maximum);
		            else
		            {
		                if (newValue < frequency.Minimum)
		                    newValue = Convert.ToInt32(frequency.Minimum);
		            }

		            // The direction is UP, DOWN, or NONE when both values are equal. The value
		            // ValidateRepeatFreq accepts goes to the generator and back into the box while
		            // the flag suppresses this handler.
		            if (newValue > oldValue)
		                going = PulseGenerator.Going.UP;
		            else
		                going = newValue < oldValue ? PulseGenerator.Going.DOWN : going;
		            int res = signalGenerator_.ValidateRepeatFreq(newValue, oldValue, going);
		            signalGenerator_.SetInternalRepeatFreq((double)res);
		            frequency.Value = res;
		        }
		        catch (Exception ex)
		        {
		            formsEventsDisabled_ = false;
		            MessageBox.Show(this, ex.ToString(), "FAIL!", MessageBoxButtons.OK,
		                            MessageBoxIcon.Exclamation);
		        }
		        formsEventsDisabled_ = false;
		    }
		}
		#endregion EventHandlers

        private void menuItemShowMessages_Click(object sender, System.EventArgs e)
        {
            // The new checked state is also saved through AppConfig.
            menuItemShowMessages.Checked = !menuItemShowMessages.Checked;
            AppConfig.GetAppConfig().SetShowMessages(menuItemShowMessages.Checked);
        }

	    /// <summary>
	    /// Re-applies box 1's current value to voltage index 0, like the ValueChanged handler.
	    /// </summary>
	    private void checkBoxVoltage1_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!formsEventsDisabled_)
				UpdateVoltage(0, false);
		}

		private void checkBoxVoltage2_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!formsEventsDisabled_)
				UpdateVoltage(1, false);
		}

		private void checkBoxVoltage3_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!formsEventsDisabled_)
				UpdateVoltage(2, false);
		}

		private void checkBoxVoltage4_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!formsEventsDisabled_)
				UpdateVoltage(3, false);
		}

        #region PodPoller
        private bool IsPodPollerRunAllowed()
        {
            // Both the UI-running flag and the poller permission must be set.
            return uiRunning_ && podPollerRunAllowed_;
        }
        #endregion PodPoller

        #region Delegates
        private void SyncUiWithPulsePatternImpl(PulsePattern pattern)
        {
            // Rebuilds the layout without the disabled-pulse warning. Update repaints the form
            // before a Running state restarts generation, and both Running and Primed leave the
            // controls locked.
            SwitchPulsePattern(pattern, false);
            UpdateGenerationControls();
            SyncAndUpdateTrigSyncSettingPanel();
            UpdateAllChannelTimesAndFrequencies();
            updateButtons();
            this.Update();
            switch (state_)
            {
                case ApplicationState.Running:
                    pod_.Generate(true, true);
                    DisableControlsForGeneration();
                    break;

                case ApplicationState.Primed:
                    DisableControlsForGeneration();
                    break;
            }
        }

        private void SetLaserCoolingTimeMessageImpl(int secondsRemaining, int progressPercents)
        {
            // The first positive call switches the status label to the red cooling font and shows
            // the progress bar. A zero or negative count restores the original font and colour and
            // hides the bar.
            if (secondsRemaining > 0)
            {
                if (this.toolStripProgressLaserCooling.Visible != true)
                {
                    toolStripStatusMessage.Text = "";
                    this.toolStripStatusMessage.Font = this.laserCoolingFont_;
                    this.toolStripStatusMessage.ForeColor = System.Drawing.Color.Red;
                    this.toolStripProgressLaserCooling.Visible = true;
                    this.toolStripStatusMessage.Invalidate();
                    statusStrip.Invalidate();
                    statusStrip.Update();
                }
            }
            else
            {
                this.toolStripProgressLaserCooling.Value = 100;
                this.toolStripStatusMessage.Text = "";
                this.toolStripStatusMessage.Invalidate();
                this.toolStripStatusMessage.Font = this.statusMessageOrigFont_;
                this.toolStripStatusMessage.ForeColor = SystemColors.ControlText;
                this.toolStripProgressLaserCooling.Visible = false;
                statusStrip.Invalidate();
                statusStrip.Update();
            }
            // Text and progress are written on every positive call, not only when the bar first
            // appears.
            if (secondsRemaining > 0)
            {
                this.toolStripStatusMessage.Text = String.Format("Cooling: {0}s", secondsRemaining);
                this.toolStripProgressLaserCooling.Value = progressPercents;
            }
        }

        private void SetLaserCoolingTimeMessage(int secondsRemaining, int progressPercents)
        {
            // InvokeRequired required comapres the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.statusStrip.InvokeRequired)
            {
                // BeginInvoke posts the update to the UI thread without waiting, so the calling
                // thread is not held by the form.
                object[] argsArr = { secondsRemaining, progressPercents };
                this.statusStrip.BeginInvoke(this.laserCoolingStateSetter_, argsArr);
            }
            else
            {
                SetLaserCoolingTimeMessageImpl(secondsRemaining, progressPercents);
            }
        }

        /// <summary>
        /// to run simulation of "pressing "start" button by user
        /// </summary>
        private void DoButtonGenerateClick()
        {
            // InvokeRequired required comapres the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.buttonGenerate.InvokeRequired)
            {
                // The two nulls stand for the sender and EventArgs arguments of
                // buttonGenerate_Click.
                object[] args = new object[]{null, null};
                this.buttonGenerate.BeginInvoke(this.buttonGenerateClickDelegate_, args);
            }
            else
            {
                this.buttonGenerate_Click(null, null);
            }
        }

        private bool CanDoReRunAfterCoolingImpl()
        {
            // The result is true only when the auto-start menu item is visible, the poller thread
            // exists and the item is checked.
            bool res = false;
            if (menuItemAutoStartAfterCooling.Visible == true)
            {
                if (podPollerThread_ != null)
                    res = menuItemAutoStartAfterCooling.Checked;
            }
            return res;
        }
        #endregion Delegates
    }
}
