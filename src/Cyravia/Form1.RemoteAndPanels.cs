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
		STATE_OK = 0x00, STATE_REJECTED = 0x10, STATE_BUSY = 0x11, STATE_NOT_FOUND = 0x12,
		STATE_INVALID_CONTENT = 0x13, STATE_INVALID_PACKET = 0x14
	}

	public enum RemoteError : byte
	{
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
			panelPulsePattern.Hide();
			GetTimeLabel(this.redColorMinIndex_).ForeColor = System.Drawing.Color.Black;
			GetFreqLabel(this.redColorMinIndex_).ForeColor = System.Drawing.Color.Black;
		    redColorMinIndex_ = 0;
			pulsePattern_ = pattern;
			int cc = pattern.GetChannelCount();

            Control.ControlCollection controls = groupBoxPulsePattern.Controls;
			bool ENABLED_PULSES_DISABLED = false;
		    int panelX = 0;
		    int channelMaxHeight = -1;
		    for (int channelIndex = panelChannels_.Count-1; -1 < channelIndex; channelIndex--)
			{
				bool enabled = PulsePattern.GetChannelEnabled(channelIndex);
				Panel panel = GetChannelPanel(channelIndex);
				panel.Visible = enabled;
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
					if (!controls.Contains(panel))
						controls.Add(panel);
				}
				int requiresHeight = 0;
				bool res = UpdatePulsePanel(channelIndex, GetChannelPulsePatternPanel(channelIndex), ref requiresHeight);
				if (res)
					ENABLED_PULSES_DISABLED = true;
			    if (requiresHeight > 0)
			        channelMaxHeight = requiresHeight > channelMaxHeight ? requiresHeight : channelMaxHeight;
			}

			panelPulsePattern.Width = panelX + 3;
            if (channelMaxHeight > 0)
            {
                int height = dpiScaleHeight(XConst.CHANNEL_PANEL_TOP_LOCATION, 0.0);
                panelPulsePattern.Height = height + channelMaxHeight;
            }
			UpdateVoltage(0, true);
			UpdateVoltage(1, true);
			UpdateVoltage(2, true);
			UpdateVoltage(3, true);
			panelPulsePattern.Show();
            AdjustFormSize();
			if (!lastTwoDisabled && ENABLED_PULSES_DISABLED && showNotification && menuItemShowMessages.Checked)
			{
				MessageBox.Show(this, MSG_PULSES_DISABLED_EXT_TRIG, MSG_PULSES_DISABLED_EXT_TRIG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

			}
		}

		protected bool UpdatePulsePanel(int channelIndex, Panel panel, ref int requiresMinHeigth)
		{
            bool NEED_MESSAGE = false;
            requiresMinHeigth = -1;
			if (!this.remoteModeEnabled_)
			{
				int cc = pulsePattern_.GetPulseCount(channelIndex);
				bool channelEnabled = PulsePattern.GetChannelEnabled(channelIndex);
				Point p = panel.Location;
				int x = p.X + 2;
				int y = 4;
                int yChannelHeigh = Int32.MinValue;
				for (int i = 0; i < cc; i++)
				{
					ArrayList ps1 = pulseControls_[channelIndex];
					if (ps1.Count <= i)
					{
						Label pcl = CreateLowHiLabel(pulsePattern_.GetPulseState(channelIndex, i));
						pcl.Location = new Point(x, y + 4);
						pulseControls_[channelIndex].Insert(i, pcl);
						panel.Controls.Add(pcl);
					}
					Label pc = (Label)ps1[i];
					ArrayList ps2 = timeControls_[channelIndex];
					if (ps2.Count <= i)
					{
                        decimal pTime = Convert.ToDecimal(pulsePattern_.GetPulseTime(channelIndex, i));
                        NumericUpDown tc = CreateTimeBox(pTime);
						tc.Location = new Point(pc.Width + x, y);
                        decimal pMin = Convert.ToDecimal(pulsePattern_.GetPulseMin(channelIndex, i));
						tc.Minimum = pMin;
                        decimal pMax = Convert.ToDecimal(pulsePattern_.GetPulseMax(channelIndex, i));
                        tc.Maximum = pMax;
                        decimal pIncrement = Convert.ToDecimal(pulsePattern_.GetPulseIncrement(channelIndex, i));
						tc.Increment = pIncrement;
						tc.DecimalPlaces = pulsePattern_.GetPulseDecimals(channelIndex, i);
						timeControls_[channelIndex].Insert(i, tc);
						panel.Controls.Add(tc);
					}
					NumericUpDown timeBox = (NumericUpDown)ps2[i];
                    decimal pTimeBox = Convert.ToDecimal(pulsePattern_.GetPulseTime(channelIndex, i));
                    timeBox.Value = pTimeBox;
                    ArrayList mc = multiplierControls_[channelIndex];
					if (mc.Count <= i)
					{
						NumericUpDown mb = CreateMultiplierBox(pulsePattern_.GetPulseMultiplier(channelIndex, i));
						mb.Location = new Point(pc.Width + x + timeBox.Width, y);
						multiplierControls_[channelIndex].Insert(i, mb);
						panel.Controls.Add(mb);
					}
					NumericUpDown multBox = (NumericUpDown)mc[i];
				    if (menuItemShowMultipliers.Checked)
				    {
				        decimal pTmpl = (decimal)pulsePattern_.GetPulseMultiplier(channelIndex, i);
				        multBox.Value = pTmpl;
				    }
				    else
				    {
				        decimal pTmpl = 1;
                        multBox.Value = pTmpl;
                        pulsePattern_.SetPulseMultiplier(channelIndex, i, 1);
				    }
					int channelEnabledPulses = PulsePattern.GetChannelShowPulses(channelIndex);
					if (channelEnabledPulses > i && channelEnabled)
					{
						pc.Visible = true;
						timeBox.Visible = true;
				        multBox.Visible = menuItemShowMultipliers.Checked;
					}
					else
					{
                        decimal pTimeBox2 = 0;
                        pulsePattern_.SetPulseTime(channelIndex, i, pTimeBox2);
                        pulsePattern_.SetPulseMultiplier(channelIndex, i, 1);
						pc.Visible = false;
						timeBox.Visible = false;
					    multBox.Visible = false;
                        decimal pTimeBox3 = 0;
                        timeBox.Value = pTimeBox3;
					}
					if (i < channelEnabledPulses)
					{
					    Point tmLoc = timeBox.Location;
                        Padding margin = timeBox.Padding;
						int bottom = margin.Bottom + timeBox.Height;
						int bottomMargin = tmLoc.Y + bottom;
						yChannelHeigh = bottomMargin <= yChannelHeigh ? yChannelHeigh : bottomMargin;
					}
					y = pc.Height + y;
				}
                if (yChannelHeigh != Int32.MinValue)
                    requiresMinHeigth = yChannelHeigh + 16;
			}
			else
			{
				int cc = pulsePattern_.GetPulseCount(channelIndex);
                bool channelEnabled = PulsePattern.GetChannelEnabled(channelIndex);
				for (int i = 0; i < cc; i++)
				{
				    try
				    {
                        int channelEnabledPulses = PulsePattern.GetChannelShowPulses(channelIndex);
                        if (channelEnabledPulses <= i
                            || channelEnabled == false)
                        {
                            decimal pTimeBox2 = 0;
                            pulsePattern_.SetPulseTime(channelIndex, i, pTimeBox2);
                            pulsePattern_.SetPulseMultiplier(channelIndex, i, 1);
                        }
				        NumericUpDown timeBox = (NumericUpDown)timeControls_[channelIndex][i];
                        try
                        {
                            decimal pTimeBox = Convert.ToDecimal(pulsePattern_.GetPulseTime(channelIndex, i));
                            timeBox.Value = pTimeBox;                            
                        }
				        catch (Exception ex)
				        {
						    DebugForm.AppendText("Exception setting time on ch index " + Convert.ToString(channelIndex) + " pulse index " + Convert.ToString(i));
                            DebugForm.AppendText(ex.Message);
                            decimal pTimeBox = timeBox.Minimum;
				            timeBox.Value = pTimeBox;
				        }
						NumericUpDown multBox = (NumericUpDown)multiplierControls_[channelIndex][i];
				        try
				        {
                            decimal pTimeBox = (decimal)pulsePattern_.GetPulseMultiplier(channelIndex, i);
                            multBox.Value = pTimeBox;
				        }
						catch (Exception ex)
						{
							DebugForm.AppendText("Exception setting multiplier on ch index " + Convert.ToString(channelIndex) + " pulse index " + Convert.ToString(i));
							DebugForm.AppendText(ex.Message);
							decimal pTimeBox = multBox.Minimum;
							multBox.Value = pTimeBox;
						}
				    }
                    catch (Exception ex)
                    {
                        DebugForm.AppendText("Remote UpdatePulsePanel failed");
                        DebugForm.AppendText(ex.Message);
                    }
				}
			}
			UpdateAllChannelTimesAndFrequencies();
			return NEED_MESSAGE;
		}
        #endregion FormUtils
        #region EventHandlers

        private void checkBoxRemoteMode_CheckedChanged(object sender, System.EventArgs e)
		{
			// Set while a refused tick is taken back, which must not run the untick branch.
			if (formsEventsDisabled_)
				return;
			this.Cursor = Cursors.WaitCursor;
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
							checkBoxRemoteMode.Checked = false;
							this.remoteModeEnabled_ = false;
						}
                        updateButtons();
						break;
				}
			}
			else
			{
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
					remoteWorker_.Abort();
					remoteWorker_.Interrupt();
					remoteWorker_.Join();
				}
				listening_ = false;
			}
		}

		private void Listen()
		{
			if (listening_ == true)
				StopListen();
            if (this.remoteWorker_ != null)
            {
                while (this.remoteWorker_.IsAlive == true)
                {
                    Thread.Sleep(100);
                    if (this.remoteWorker_ == null)
                        break;
                }
            }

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
			uint headerBytes = 0;
            Exception exceptone = null;
			tcpListener_ = new TcpListener(IPAddress.Any, (int) port_);
			this.tcpListener_.Start();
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
								headerBytes = 0;
								i = 0;
								while (i < 4)
								{
									int _n_ = this.networkStream_.ReadByte();
									if (_n_ == -1)
									{
										connectionBroken = true;
										break;
									}
									uint w = 0;
									w = (uint) _n_;
									w = w << ((int) i << 3);
									headerBytes = (uint) (headerBytes | w);
									i = i + 1;
								}
								if (connectionBroken)
									break;
								int toRead = (int) headerBytes;
								fileName = "";
								uint j = 0;
								chars = new char[(int) headerBytes];
								while (toRead > 0)
								{
									int _n_ = this.networkStream_.ReadByte();
                                    if (_n_ == -1)
                                    {
                                        connectionBroken = true;
                                        break;
                                    }
									toRead--;
									ushort w = Convert.ToUInt16(_n_);
									chars[(int) j] = Convert.ToChar(w);
									j++;
								}
								if (connectionBroken)
									break;
								fileName = new string(chars);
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
						    this.networkStream_.WriteByte((byte) RemoteObjectStates.STATE_INVALID_PACKET);
                            continue;
                        }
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
				    exceptone = ex2;
				    DebugForm.AppendText(exceptone.Message);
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
				        exceptone = ex1;
				        DebugForm.AppendText(exceptone.Message);
				    }
				}
			}
			// The loop also ends by itself once remote mode is left, and StopListen then skips the
			// listener: free the port here as well.
			this.tcpListener_.Stop();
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
		    int maxValue = 100;
		    int minValue = 0;

			if (numericUpDownVoltage1.Value > maxValue)
				numericUpDownVoltage1.Value = (decimal) maxValue;
			else if (numericUpDownVoltage1.Value < minValue)
				numericUpDownVoltage1.Value = (decimal)minValue;
            if (!formsEventsDisabled_)
				UpdateVoltage(0, false);
		}

        private void UpdateVoltage(int index, bool fromPod)
        {
            formsEventsDisabled_ = true;
            try
            {
                AppConfig pAppCfg = AppConfig.GetAppConfig();
                double percentsMin = pAppCfg.GetVoltageLimit((uint)index, false);
                double percentsMax = pAppCfg.GetVoltageLimit((uint)index, true);
                double percentsDif = percentsMax - percentsMin;
                bool enabled = pAppCfg.GetVoltageEnabled((uint)index);
                double percents = 0;
                int tmpVValue = PulsePattern.GetVoltage(index);
                if (percentsMin < 1.0)
                    percentsMin = 1.0;
                if (percentsMax > 100.0)
                    percentsMax = 100.0;
                if (percentsMax <= percentsMin)
                    percentsMax = percentsMin;
                percentsDif = percentsMax - percentsMin;
                double val = 0;
                double volt = 0;
                if (fromPod)
                {
                    // A zero span (min equal to max) shows the bottom of the box.
                    volt = percentsDif > 0 ? (tmpVValue - percentsMin) / percentsDif * 99.0 + 1.0 : 1.0;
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
                            numericUpDownVoltage1.Value = (decimal)AppConfig.Round(volt);
                        numericUpDownVoltage1.Enabled = smartLaserPresentByChannel_[1];
                        break;
                    case 1:
                        if (fromPod)
                            numericUpDownVoltage2.Value = (decimal)AppConfig.Round(volt);
                        numericUpDownVoltage2.Enabled = smartLaserPresentByChannel_[3];
                        break;
                    case 2:
                        if (fromPod)
                            numericUpDownVoltage3.Value = (decimal)AppConfig.Round(volt);
                        numericUpDownVoltage3.Enabled = smartLaserPresentByChannel_[5];
                        break;
                    case 3:
                        if (fromPod)
                            numericUpDownVoltage4.Value = (decimal)AppConfig.Round(volt);
                        numericUpDownVoltage4.Enabled = smartLaserPresentByChannel_[7];
                        break;
                }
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
            int _percent_max_value = 100;
            int _percent_min_value = 0;

            if (numericUpDownVoltage2.Value > _percent_max_value)
				numericUpDownVoltage2.Value = (decimal) _percent_max_value;
            else if (numericUpDownVoltage2.Value < _percent_min_value)
				numericUpDownVoltage2.Value = (decimal)_percent_min_value;
			if (!formsEventsDisabled_)
				UpdateVoltage(1, false);
		}

		private void numericUpDownVoltage3_ValueChanged(object sender, System.EventArgs e)
		{
            int _percent_max_value = 100;
            int _percent_min_value = 0;

            if (numericUpDownVoltage3.Value > _percent_max_value)
				numericUpDownVoltage3.Value = (decimal) _percent_max_value;
            else if (numericUpDownVoltage3.Value < _percent_min_value)
				numericUpDownVoltage3.Value = (decimal)_percent_min_value;
			if (!formsEventsDisabled_)
				UpdateVoltage(2, false);
		}

		private void numericUpDownVoltage4_ValueChanged(object sender, System.EventArgs e)
		{
            int _percent_max_value = 100;
            int _percent_min_value = 0;

            if (numericUpDownVoltage4.Value > _percent_max_value)
				numericUpDownVoltage4.Value = (decimal) _percent_max_value;
            else if (numericUpDownVoltage4.Value < _percent_min_value)
				numericUpDownVoltage4.Value = (decimal)_percent_min_value;
			if (!formsEventsDisabled_)
				UpdateVoltage(3, false);
		}

		private void numericUpDownInternalFrequency_ValueChanged(object sender, System.EventArgs e)
		{
		    if (!formsEventsDisabled_)
		    {
		        formsEventsDisabled_ = true;
		        NumericUpDown frequency = (NumericUpDown) sender;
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
		            decimal _tmpFreq = frequency.Maximum;
		            if (newValue > _tmpFreq)
		                newValue = Convert.ToInt32(frequency.Maximum);
		            else
		            {
		                decimal _tmpFreq2 = frequency.Minimum;
		                if (newValue < _tmpFreq2)
		                    newValue = Convert.ToInt32(frequency.Minimum);
		            }

		            if (newValue > oldValue)
		                going = PulseGenerator.Going.UP;
		            else
		                going = newValue < oldValue ? PulseGenerator.Going.DOWN : going;
		            int res = signalGenerator_.ValidateRepeatFreq(newValue, oldValue, going);
		            signalGenerator_.SetInternalRepeatFreq((double)res);
		            decimal _tmp = res;
		            frequency.Value = _tmp;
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
            menuItemShowMessages.Checked = !menuItemShowMessages.Checked;
            AppConfig.GetAppConfig().SetShowMessages(menuItemShowMessages.Checked);
        }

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
            return uiRunning_ && podPollerRunAllowed_;
        }
        #endregion PodPoller

        #region Delegates
        private void SyncUiWithPulsePatternImpl(PulsePattern pattern)
        {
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

        private void SetLaserCoolingTimeMessageImpl(int secondRemaining, int progressPercents)
        {
            if (secondRemaining > 0)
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
            if (secondRemaining > 0)
            {
                string Msg = String.Format("Cooling: {0}s", secondRemaining);
                this.toolStripStatusMessage.Text = Msg;
                this.toolStripProgressLaserCooling.Value = progressPercents;
            }
        }

        private void SetLaserCoolingTimeMessage(int secondRemaining, int progressPercents)
        {
            // InvokeRequired required comapres the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.statusStrip.InvokeRequired)
            {
                object[] argsArr = { secondRemaining, progressPercents };
                this.statusStrip.BeginInvoke(this.laserCoolingStateSetter_, argsArr);
            }
            else
            {
                SetLaserCoolingTimeMessageImpl(secondRemaining, progressPercents);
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
