/*
 * Keeps the form's pulse-pattern editor and generation settings in step with the signal generator
 * and pulse pattern objects. Change handlers push an edited value into signalGenerator_ or
 * pulsePattern_, take back the value that object kept, and write it back to the control. They then
 * refresh the derived per-channel time and frequency labels through
 * UpdateAllChannelTimesAndFrequencies. For each channel, the lists pulseControls_, timeControls_
 * and multiplierControls_ are parallel: index i in each holds one column of the same pulse row,
 * and adding or removing a pulse updates all three at the same index. formsEventsDisabled_ is
 * raised while code writes controls, so handlers that check it do not feed those writes back.
 * SwitchPulsePattern_ rebuilds the editor for a new pattern and ends with AdjustFormSize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.IO.Ports;

namespace Cyravia
{
    public partial class Form1 : System.Windows.Forms.Form, IPodEvents
    {

        
        /// <summary>
        /// Copies the generator's current settings into the speed radio buttons and the numeric
        /// boxes. Each box has its own try block, so one out-of-range value does not stop the
        /// remaining boxes from being filled.
        /// </summary>
        private void UpdateGenerationControls()
        {
            // While this is true, the speed radio, high-speed frequency and repeat-time handlers
            // skip their work, so values written here are not sent back to the generator. It is
            // cleared again at the end of the method.
            formsEventsDisabled_ = true;
            // A radio button is set only when it is not already checked, which avoids a needless
            // CheckedChanged. A mode other than NORMAL or HIGH leaves both buttons as they are.
            if (SpeedMode.NORMAL == signalGenerator_.GetSpeedMode())
            {
                if (!radioButtonSpeedNormal.Checked)
                    radioButtonSpeedNormal.Checked = true;
            }
            else if (SpeedMode.HIGH == signalGenerator_.GetSpeedMode())
            {
                if (!radioButtonSpeedHigh.Checked)
                    radioButtonSpeedHigh.Checked = true;
            }

            // trigger high speed values

            try
            {
                // The generator stores the repeat time in seconds and the control shows
                // milliseconds, so 0.25 s times 1000 displays as 250.
                // numericUpDownHighSpeedRepeatTime_ValueChanged applies the reverse step.
                decimal scale = new decimal( 1e3 );
                    
                    decimal repeatForTimeValue = signalGenerator_.GetRepeatForHighSpeedSeconds() * scale; 
                
                    numericUpDownHighSpeedRepeatForTime.Value = repeatForTimeValue;

            }
            catch (Exception e) 
            {
                // Setting a NumericUpDown Value outside its Minimum..Maximum throws. In that case
                // the value is logged to DebugForm and the box falls back to its Minimum, and the
                // blocks below follow the same pattern.
                decimal scale = new decimal( 1e3 );
                DebugForm.AppendText("Exception setting HS repeat time " + Convert.ToString(signalGenerator_.GetRepeatForHighSpeedSeconds() * scale));
                DebugForm.AppendText(e.Message );
                numericUpDownHighSpeedRepeatForTime.Value = numericUpDownHighSpeedRepeatForTime.Minimum; 

            }

             
            // frequency trigger high speed 
            try
            {         
                numericUpDownHighSpeedFreqHz.Value = new decimal( signalGenerator_.GetFrequencyHighSpeed() );
            }

            catch (Exception e )
            {
                DebugForm.AppendText("Exception setting HS freq " + Convert.ToString(signalGenerator_.GetFrequencyHighSpeed()));
                DebugForm.AppendText(e.Message );
                numericUpDownHighSpeedFreqHz.Value = numericUpDownHighSpeedFreqHz.Minimum; 
            }

            // trigger delay 
            try 
            { numericUpDownTriggerDelayUs.Value = signalGenerator_.GetTriggerDelayUs(); 
            }

            catch (Exception e) 
            {      
                DebugForm.AppendText("Exception setting trigg delay " + 
                    Convert.ToString(signalGenerator_.GetTriggerDelayUs()));
                DebugForm.AppendText(e.Message );
                numericUpDownTriggerDelayUs.Value = numericUpDownTriggerDelayUs.Minimum; 
            }

            // internal repeat frequency 
            try 
            { numericUpDownInternalFrequencyHz.Value = new decimal( signalGenerator_.GetInternalRepeatFrequency() ); 

            }
            catch (Exception e ) 
            { 
                DebugForm.AppendText("Exception setting internal repeat freq " 
                    + Convert.ToString(signalGenerator_.GetInternalRepeatFrequency()));
                DebugForm.AppendText(e.Message );
                numericUpDownInternalFrequencyHz.Value = numericUpDownInternalFrequencyHz.Minimum; 
            }

            // internal repeat stop after 
            try 
            { numericUpDownStopAfter.Value = new decimal( (int)signalGenerator_.GetInternalRepeatStopAfter() ); 
            }   
            catch (Exception e) 
            { 
                // Unlike the other blocks, this one picks the nearer bound: a count above Maximum
                // shows as Maximum, and anything else that failed shows as Minimum.
                DebugForm.AppendText("Exception setting internal stop after " 
                    + Convert.ToString(signalGenerator_.GetInternalRepeatStopAfter()));
                DebugForm.AppendText(e.Message );
                if (signalGenerator_.GetInternalRepeatStopAfter() > numericUpDownStopAfter.Maximum)
                {
                    numericUpDownStopAfter.Value = numericUpDownStopAfter.Maximum;
                }

                else
                    numericUpDownStopAfter.Value = numericUpDownStopAfter.Minimum; 
            }


            // external stop after 
            if(signalGenerator_.GetExtContStopAfter() < 1 )
            {
               // An external stop-after below 1 is raised to 1 in the generator itself, before it
               // is displayed, so this path always gives the box a count of at least 1.
               signalGenerator_.SetExtContStopAfter(1);
            }


            try 
            {
                numericUpDownTriggerExtStopAfter.Value = new decimal( signalGenerator_.GetExtContStopAfter() ); 
            }

            catch (Exception e ) 
            { 
                DebugForm.AppendText("Exception setting ext stop after " 
                    + Convert.ToString(signalGenerator_.GetExtContStopAfter()));
                DebugForm.AppendText(e.Message );
                numericUpDownTriggerExtStopAfter.Value = numericUpDownTriggerExtStopAfter.Minimum; 
            }

            formsEventsDisabled_ = false;
        }

        /// <summary>
        /// This handler does not check formsEventsDisabled_, so it also runs when
        /// UpdateGenerationControls writes the delay box, and the same value then goes back to the
        /// generator.
        /// </summary>
        private void UpDownTriggerDelay_changed(object sender, System.EventArgs e)
        {
            decimal delayUs = numericUpDownTriggerDelayUs.Value;
            signalGenerator_.SetTriggerDelayUs(delayUs);
        }

        private void upDownInternalStopAfter_changed(object sender, System.EventArgs e)
        {
           // Decimal.ToUInt32 drops any fraction, so 12.7 becomes 12. It throws OverflowException
           // for a value below 0 or above uint.MaxValue.
           uint stopAfter = Decimal.ToUInt32(numericUpDownStopAfter.Value);
           signalGenerator_.SetInternalRepeatStopAfter(stopAfter);
        }

        private void upDownExternalStopAfter_changed(object sender, System.EventArgs e)
        {
           uint stopAfter = Decimal.ToUInt32(numericUpDownTriggerExtStopAfter.Value);
           signalGenerator_.SetExtContStopAfter(stopAfter);
        }

        /// <summary>
        /// This runs both when the high-speed button becomes checked and when it becomes unchecked.
        /// HIGH enables the high-speed frequency unless the trigger mode is EXTERNAL with an
        /// external mode other than INTERNAL_SETTINGS. NORMAL always disables it.
        /// </summary>
        private void radioButtonSpeedHigh_CheckedChanged(object sender, System.EventArgs e)
        {
            if(!formsEventsDisabled_)
            {
                if (radioButtonSpeedHigh.Checked)
                {
                    signalGenerator_.SetSpeedMode(SpeedMode.HIGH);

                    TriggerMode trigMode = signalGenerator_.GetTriggerMode();
                    ExtTriggerMode extMode = signalGenerator_.GetExtTriggerMode(); 
                    if((trigMode == TriggerMode.EXTERNAL) && 
                        (extMode != ExtTriggerMode.INTERNAL_SETTINGS))
                    {
                        signalGenerator_.SetFrequencyHighSpeedEnabled(false);
                    }
                    else
                    {
                        signalGenerator_.SetFrequencyHighSpeedEnabled(true);
                    }
                }
                
                else
                {
                    signalGenerator_.SetSpeedMode(SpeedMode.NORMAL);
                    signalGenerator_.SetFrequencyHighSpeedEnabled(false); 
                }

                // Channel DC times depend on the speed mode passed to
                // GetChannelDCTimeInMicroSeconds, so the labels are recomputed first. The controls
                // and the trigger/sync panel are refreshed afterwards.
                UpdateAllChannelTimesAndFrequencies();
                UpdateGenerationControls();
                SyncAndUpdateTrigSyncSettingPanel();
            }
        }  


        private void numericUpDownHighspeedFreq_ValueChanged(object sender, System.EventArgs e)
        {
            if(!formsEventsDisabled_)
            {
                // Raised so that writing hsfChanged.Value below, and the refresh in
                // UpdateHighSpeedFreq, do not re-enter this handler.
                formsEventsDisabled_ = true; 

                NumericUpDown hsfChanged = (NumericUpDown)sender;
    
                // Text is read as the previous value and Value as the new one, and comparing the
                // two tells which way the user moved the box.
                string oldVal = hsfChanged.Text;

                PulseGenerator.Going pushedDir = PulseGenerator.Going.NONE;

                int newVal = 0;
                int oldValInt = 0;


                try
                {
                    // Convert.ToInt32(string) throws FormatException for text such as "" or "1.5",
                    // and OverflowException beyond the int range. These cases fall back to the
                    // box's Minimum or Maximum.
                    oldValInt = Convert.ToInt32(oldVal);
                    
                    
                }
                
                catch (FormatException) 
                {
                    oldValInt = (int)hsfChanged.Minimum;
                }
                catch (OverflowException)  
                {
                    oldValInt = (int)hsfChanged.Maximum;
                }   
                catch (Exception ex) 
                {
                    MessageBox.Show(this, ex.ToString(), "FAIL!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                try
                {
                   
                    // Convert.ToInt32(decimal) rounds to the nearest integer and sends halves to
                    // the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
                    newVal = Convert.ToInt32( hsfChanged.Value );
                    
                }
               
                catch(FormatException)
                {
                    newVal = (int)hsfChanged.Minimum;              
                }
                catch(OverflowException)
                {
                    newVal = (int)hsfChanged.Maximum;
                }
                catch (Exception ex) 
                {
                    MessageBox.Show(this, ex.ToString(), "FAIL!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                try
                {
                    

                    // Clamps newVal into the box's range; with a Maximum of 1000, a value of 1200
                    // becomes 1000.
                    if(newVal > hsfChanged.Maximum)
                    {
                        newVal = Convert.ToInt32(hsfChanged.Maximum);
                    }
                    else if (newVal < hsfChanged.Minimum)
                    { 
                        newVal = Convert.ToInt32(hsfChanged.Minimum);
                    
                    }
                    // up arrow =  .UP
                    // down arrow = .DOWN
                    if (newVal > oldValInt) 
                    {
                        pushedDir = PulseGenerator.Going.UP;
                    }
                    else if (newVal == oldValInt) 
                    {
                    }
                    else 
                    {
                        pushedDir = PulseGenerator.Going.DOWN; 
                    }

                    // The pattern's validation receives the new value, the old value and the
                    // direction, and returns the frequency it keeps. That value is stored in the
                    // generator and then written back, so the box shows what was accepted.
                    int validated = signalGenerator_.ValidateRepeatFreq(newVal, oldValInt, pushedDir);

                    signalGenerator_.SetFrequencyHighSpeed(validated);

                    hsfChanged.Value = validated; 

                    UpdateHighSpeedFreq();
                }
                catch (Exception ex) 
                {
                    // The flag is cleared before the message box is shown and cleared again just
                    // below, so the guarded handlers work again after a failure.
                    formsEventsDisabled_ = false;
                    MessageBox.Show(this, ex.ToString(), "FAIL!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                formsEventsDisabled_ = false;
            }
        }  
   
        private void checkBoxHighSpeedFreq_CheckedChanged(object sender, System.EventArgs e)	
        {
            
                 
        }


        
        /// <summary>
        /// The control shows milliseconds, so the value is divided by 1000 to give the seconds the
        /// generator stores. For example, 250 becomes 0.25.
        /// </summary>
        private void numericUpDownHighSpeedRepeatTime_ValueChanged(object sender, System.EventArgs e)
        {
            // Only user edits get through this check; values written by UpdateGenerationControls
            // are skipped.
            if(!formsEventsDisabled_)
            {
                decimal seconds;

                decimal scale = new decimal( 1e3 );

                seconds = numericUpDownHighSpeedRepeatForTime.Value / scale; 

                signalGenerator_.SetRepeatForHighSpeedSeconds( seconds );
            }
        } 

    
        /// <summary>
        /// GetChannelIndex on the parent panel gives the channel, and the box's position in
        /// pulseControls_ gives the pulse. The state is the Value truncated toward zero by
        /// decimal.ToInt32.
        /// </summary>
        private void PulseValueChanged(object sender, System.EventArgs e)
        {
            NumericUpDown stateBox = (NumericUpDown)sender; 

            if(stateBox.Parent != null)
            {
                int channelIndex;
                int pulseIndex;
                int state;
                
                Panel pan = (Panel)stateBox.Parent;
                channelIndex = GetChannelIndex(pan);
                pulseIndex = pulseControls_[channelIndex].IndexOf(stateBox);
                state = decimal.ToInt32(stateBox.Value);
                pulsePattern_.SetPulseState(channelIndex, pulseIndex, state);
                UpdateAllChannelTimesAndFrequencies();
                // A large Y value scrolls the channel panel to its end.
                pan.AutoScrollPosition = new System.Drawing.Point(0, 65535);
            }
        }

        /// <summary>
        /// The requested time goes to SetPulseTime, which returns the time the pattern kept.
        /// Writing that value back raises ValueChanged again, unless it equals the box's current
        /// Value.
        /// </summary>
        private void TimeValueChanged(object sender, System.EventArgs e)
        {
            NumericUpDown timeBox = (NumericUpDown)sender; 

            if(timeBox.Parent != null)
            {
                decimal keptTime;
                int channelIndex;
                decimal requestedTime;
                int pulseIndex;
                
                Panel pan = (Panel)(timeBox.Parent);
                channelIndex = GetChannelIndex(pan);
                pulseIndex = timeControls_[channelIndex].IndexOf(timeBox);

                try 
                {
                    requestedTime = timeBox.Value;
                    keptTime = Convert.ToDecimal( pulsePattern_.SetPulseTime(channelIndex, pulseIndex, requestedTime) );  
                    timeBox.Value = keptTime; 
                    
                } 
               
                catch (Exception ex) 
                { 
                    DebugForm.AppendText("Exception setting pulse time");
                    DebugForm.AppendText(ex.Message);
                    // If the kept time cannot be shown, the box falls back to its Minimum, and
                    // that write also raises this handler again.
                    timeBox.Value = timeBox.Minimum;
                }
                UpdateAllChannelTimesAndFrequencies();
                

            }
        }

        /// <summary>
        /// After the multiplier is stored, the box's current time is applied again, so the pattern
        /// reworks it under the new multiplier. The kept result is written back to the time box.
        /// </summary>
        private void MultiplierValueChanged(object sender, System.EventArgs e)
        {
            NumericUpDown multBox = (NumericUpDown)sender; 

            if(multBox.Parent != null)
            {
                Panel pan = (Panel)(multBox.Parent);
                int channelIndex = GetChannelIndex(pan);
                int pulseIndex = multiplierControls_[channelIndex].IndexOf(multBox);
                int multiplier = decimal.ToInt32(multBox.Value);
                pulsePattern_.SetPulseMultiplier(channelIndex, pulseIndex, multiplier);
                NumericUpDown timeBox = (NumericUpDown)timeControls_[channelIndex][pulseIndex];
                decimal time = timeBox.Value;
                double keptTime = pulsePattern_.SetPulseTime(channelIndex, pulseIndex, time);
                try 
                {
                    timeBox.Value = new decimal(keptTime);
                }
                catch (Exception ex) 
                {
                    DebugForm.AppendText("Exception setting time value for ch index " + Convert.ToString(channelIndex) + " pulse index " + Convert.ToString(pulseIndex) + " Value " + Convert.ToString(keptTime));
                    DebugForm.AppendText(ex.Message);
                    timeBox.Value = timeBox.Minimum;
                }
                UpdateAllChannelTimesAndFrequencies();
                
            }
        }


        /// <summary>
        /// Refreshes every channel's time and frequency labels, then moves the red highlight to the
        /// channel that the pattern reports as limiting for the current speed mode.
        /// </summary>
        private void UpdateAllChannelTimesAndFrequencies()
        {
            // The loop is a do-while that ends on !=, so without this guard a count of 0 would
            // still run once with index 0.
            if (0 != pulsePattern_.GetChannelCount())
            {
                int channelIndex = 0;
                do
                {
                    UpdateChannelTimeAndFrequency(channelIndex);
                    channelIndex++;
                }
                while (channelIndex != pulsePattern_.GetChannelCount());
            }
            // The old highlight goes black before the new index is fetched. For example, when the
            // limit moves from channel 2 to channel 0, channel 2's labels turn black and channel
            // 0's turn red. GetTimeLabel and GetFreqLabel assert that the index is in range.
            GetTimeLabel(redColorMinIndex_).ForeColor = System.Drawing.Color.Black;
            GetFreqLabel(redColorMinIndex_).ForeColor = System.Drawing.Color.Black;
            redColorMinIndex_ = (int)pulsePattern_.GetLimitingDCChannel(signalGenerator_.GetSpeedMode());
           
            GetTimeLabel(redColorMinIndex_).ForeColor = System.Drawing.Color.Red;
            GetFreqLabel(redColorMinIndex_).ForeColor = System.Drawing.Color.Red;
            UpdateHighSpeedFreq();
        }

        /// <summary>
        /// Writing the box raises numericUpDownHighspeedFreq_ValueChanged, unless
        /// formsEventsDisabled_ is already set, as it is when this is called from inside that
        /// handler.
        /// </summary>
        private void UpdateHighSpeedFreq()
        {
            try
            {
                numericUpDownHighSpeedFreqHz.Value = new decimal( signalGenerator_.GetFrequencyHighSpeed() ); 

            }
            catch (Exception e )
            {
                DebugForm.AppendText("Exception hs freq " + Convert.ToString(signalGenerator_.GetFrequencyHighSpeed()));
                DebugForm.AppendText(e.Message );
                numericUpDownHighSpeedFreqHz.Value = numericUpDownHighSpeedFreqHz.Minimum; 
            }
        }

        /// <summary>
        /// Fills one channel's labels from its DC time in microseconds. The frequency in Hz is 1e6
        /// divided by that time. A time of 0 or less leaves the frequency at 0 and shows "Inf".
        /// </summary>
        private void UpdateChannelTimeAndFrequency(int channelIndex)
        {
            
            decimal dcTime;
            int length;
            decimal freq;
            bool frequencyFinite;
            
            dcTime = Convert.ToDecimal(pulsePattern_.GetChannelDCTimeInMicroSeconds(channelIndex, signalGenerator_.GetSpeedMode()));
            frequencyFinite = true; 				
            freq = 0;
            if (dcTime <= 0)
            {
                frequencyFinite = false; 
            }
            else
            {
                // For example, 250 µs gives 1/250 = 0.004, which becomes 4000 Hz at the next step.
                // 2,000,000 µs gives 0.0000005, which becomes 0.5 Hz.
                freq = decimal.Divide(1, dcTime);
            }

            freq = freq * 1000 * 1000; 

            // Frequencies of 1 Hz or less keep 6 decimals, so 0.5 stays 0.5, while larger ones are
            // rounded to whole hertz.
            if (freq <= 1) 
            {  
                freq = decimal.Round(freq, 6);
            }

            
            else 
            {  
                freq = decimal.Round(freq, 0); 
            }
            
            // Both labels are cut to at most TIME_LABEL_DIGITS or FREQ_LABEL_MAX_CHARS characters.
            // Substring needs the length to be clamped to the string first.
            dcTime = decimal.Round(dcTime, (int)Module1.TIME_LABEL_DIGITS);
            // The time is first rounded to TIME_LABEL_DIGITS decimals and then cut to
            // TIME_LABEL_DIGITS characters, counting integer digits and the separator. If the
            // constant were 6, 1234.567891 would show as "1234.5".
            length = (int)Module1.TIME_LABEL_DIGITS;
            if (dcTime.ToString().Length < length)
                length = dcTime.ToString().Length;
            GetTimeLabel(channelIndex).Text = dcTime.ToString().Substring(0, length);
            if (!frequencyFinite) 
            {  
                GetFreqLabel(channelIndex).Text = "Inf"; 
            }

            else
            { 
                // ToString uses the current culture, so the separator and the number of characters
                // kept depend on it.
                length = (int)Module1.FREQ_LABEL_MAX_CHARS;
                if (freq.ToString().Length < length)
                    length = freq.ToString().Length;
                GetFreqLabel(channelIndex).Text = freq.ToString().Substring(0, length); 
            }
            
        }

        /// <summary>
        /// Inserts a new pulse row at the row whose control opened the context menu.
        /// </summary>
        private void ContextMenuItemAddPulse_Click(object sender, System.EventArgs e)
        {
            MenuItem MISender = (MenuItem)sender;
            NumericUpDown pulseBox = null; 
            
            {
                try
                {
                    // SourceControl can be a child control inside a NumericUpDown rather than the
                    // box itself, and then its Parent is used. If the Parent is not a
                    // NumericUpDown either, this cast throws.
                    pulseBox = (NumericUpDown) contextMenu1.SourceControl;
                }
                catch(InvalidCastException )
                {
                    pulseBox = (NumericUpDown) contextMenu1.SourceControl.Parent; 
                }
            }

            Panel panel = (Panel)pulseBox.Parent;

            int channelIndex;
            int insertIndex;
            int pulseIndex;

            channelIndex = GetChannelIndex(panel);
            // The menu can open from any of the three columns, so each list is searched. The
            // method returns without changes when no list holds the box.
            insertIndex = pulseControls_[channelIndex].IndexOf(pulseBox);
            if(insertIndex < 0)
            {
                insertIndex = timeControls_[channelIndex].IndexOf(pulseBox);
                if(insertIndex < 0)
                {
                   insertIndex = multiplierControls_[channelIndex].IndexOf(pulseBox);
                  if(insertIndex < 0)
                        return;
                }
            }

            NumericUpDown newTimeBox;
            Label stateLabel;
            NumericUpDown newMultBox;
            int lbLocX;
            int lbLocY;
            NumericUpDown multBox;
            Pulse pulse;
            NumericUpDown thisBox = (NumericUpDown)pulseControls_[channelIndex][insertIndex];
            // The pattern inserts at insertIndex first. The new label, time box and multiplier box
            // take the clicked row's location, and the rows from insertIndex+1 onward move down by
            // one box height.
            pulse = pulsePattern_.InsertPulse(channelIndex, insertIndex);
            lbLocX = thisBox.Location.X;
            lbLocY = thisBox.Location.Y;
            // The label shows the state of the pulse the pattern created. It sits at the clicked
            // row's X, the time box comes after the label's width, and the multiplier box comes
            // after both.
            stateLabel = CreateLowHiLabel(pulse.state_);
            stateLabel.Location = new System.Drawing.Point(lbLocX, lbLocY);
            panel.Controls.Add(stateLabel);
            pulseControls_[channelIndex].Insert(insertIndex, stateLabel);
            newTimeBox = CreateTimeBox(Convert.ToDecimal(pulse.time_));
            newTimeBox.Location = new System.Drawing.Point(stateLabel.Width + lbLocX, lbLocY);
            panel.Controls.Add(newTimeBox);
            // timeControls_ and multiplierControls_ get the new box at insertIndex too, so the
            // three lists stay parallel.
            timeControls_[channelIndex].Insert(insertIndex, newTimeBox);
            // A new row's multiplier starts at 1.
            newMultBox = CreateMultiplierBox(1);
            newMultBox.Location = new System.Drawing.Point(stateLabel.Width + (lbLocX + newTimeBox.Width), lbLocY);
            panel.Controls.Add(newMultBox);
            multiplierControls_[channelIndex].Insert(insertIndex, newMultBox);
            // For example, with 4 rows and an insert at 1, the old rows 1, 2 and 3 now sit at
            // indexes 2, 3 and 4, and each moves down one box height.
            pulseIndex = insertIndex + 1;
            if(pulseIndex != pulseControls_[channelIndex].Count)
            {
                do
                {
                    
                    // move the pulse higher state box
                    NumericUpDown stateBox = (NumericUpDown)pulseControls_[channelIndex][pulseIndex];
                    stateBox.Top = stateBox.Top + stateBox.Height;
                    
                    // move the time box
                    NumericUpDown timeBox = (NumericUpDown)timeControls_[channelIndex][pulseIndex];
                    timeBox.Top = timeBox.Top + timeBox.Height;
                    
                    // move the multiplier box
                    multBox = (NumericUpDown)multiplierControls_[channelIndex][pulseIndex];
                    multBox.Top = multBox.Top + multBox.Height;

                    pulseIndex++;

                } while (pulseIndex != pulseControls_[channelIndex].Count);
            }
            
            // make the last one be equal and non-editable 
            {
                NumericUpDown timeBoxToDisableEditing;
                timeBoxToDisableEditing = (NumericUpDown)timeControls_[channelIndex][timeControls_[channelIndex].Count-1];
                // The last row's time and multiplier boxes are disabled again after every insert.
                timeBoxToDisableEditing.Enabled = false;

                NumericUpDown multBoxToDisableEditing;
                multBoxToDisableEditing = (NumericUpDown)multiplierControls_[channelIndex][multiplierControls_[channelIndex].Count-1];
                multBoxToDisableEditing.Enabled = false; 

            }


            
            UpdateAllChannelTimesAndFrequencies();


            panel.AutoScrollPosition = new System.Drawing.Point(0, 65535);
        }

        /// <summary>
        /// Removes the pattern's pulse first, then takes that row's three controls out of the panel
        /// and out of all three lists at the same index, and moves the later rows up.
        /// </summary>
        private void ContextMenuItemRemovePulse_Click(object sender, System.EventArgs e)
        {
            MenuItem MISender = (MenuItem)sender;
            NumericUpDown pulseBox = null;

            try
            {
                pulseBox = (NumericUpDown) contextMenu1.SourceControl;
            }
            catch(InvalidCastException )
            {
                pulseBox = (NumericUpDown) contextMenu1.SourceControl.Parent; 
            }

            Panel panel = (Panel)pulseBox.Parent;

            int channelIndex;
            int pulseIndex;

            channelIndex = GetChannelIndex(panel);
            // The lookup follows the same column order as in the add handler and returns early
            // when the box is in none of the lists.
            pulseIndex = pulseControls_[channelIndex].IndexOf(pulseBox);
            if(pulseIndex < 0)
            {
                pulseIndex = timeControls_[channelIndex].IndexOf(pulseBox);
                if(pulseIndex < 0)
                {
                   pulseIndex = multiplierControls_[channelIndex].IndexOf(pulseBox);
                   if(pulseIndex < 0)
                        return;
                }
            }

            pulsePattern_.RemovePulse(channelIndex, pulseIndex);

            NumericUpDown thisBox = (NumericUpDown)pulseControls_[channelIndex][pulseIndex];
            NumericUpDown tBox = (NumericUpDown)timeControls_[channelIndex][pulseIndex];
            NumericUpDown mBox = (NumericUpDown)multiplierControls_[channelIndex][pulseIndex];

            panel.Controls.Remove(thisBox);
            panel.Controls.Remove(tBox);
            panel.Controls.Remove(mBox);

            pulseControls_[channelIndex].RemoveAt(pulseIndex);
            multiplierControls_[channelIndex].RemoveAt(pulseIndex);
            timeControls_[channelIndex].RemoveAt(pulseIndex);

            int i = pulseIndex;
            
            // For example, removing row 2 of 5 moves the old rows 3 and 4 to indexes 2 and 3, and
            // each moves up one height. Removing the last row skips the loop. The popup disables
            // menu item 1 for the first and last rows.
            if(pulseIndex != pulseControls_[channelIndex].Count)
            {                
                do
                {
                    // move the pulse higher state box
                    NumericUpDown stateBox = (NumericUpDown)pulseControls_[channelIndex][i];
                    stateBox.Top = stateBox.Top - stateBox.Height;
                    
                    // move the time box
                    NumericUpDown timeBox = (NumericUpDown)timeControls_[channelIndex][i];
                    timeBox.Top = timeBox.Top - timeBox.Height;
                    
                    // move the multiplier box
                    NumericUpDown multBox = (NumericUpDown)multiplierControls_[channelIndex][i];
                    multBox.Top = multBox.Top - multBox.Height;

                    i++;

                } while (i != pulseControls_[channelIndex].Count);
            }
            
            {
                NumericUpDown lastTimeBox;
                lastTimeBox = (NumericUpDown)timeControls_[channelIndex][timeControls_[channelIndex].Count-1];
            }

            
            UpdateAllChannelTimesAndFrequencies();

            panel.AutoScrollPosition = new System.Drawing.Point(0, 65535);
        }

        /// <summary>
        /// Runs before the context menu opens and decides whether menu item 1 is enabled for the
        /// row that was clicked.
        /// </summary>
        private void contextMenu1_Popup(object sender, System.EventArgs e)
        {
            int pulseIndex;
            NumericUpDown pulseBox = null; 
            
            {
                try
                {
                    pulseBox = (NumericUpDown) contextMenu1.SourceControl;
                }
                catch(InvalidCastException )
                {
                    pulseBox = (NumericUpDown) contextMenu1.SourceControl.Parent; 
                }
            }
            Panel panel = (Panel)pulseBox.Parent;

            int channelIndex;
            int pulseCount;

            channelIndex = GetChannelIndex(panel);
            // The count is taken before the lookup and is used to recognise the last row.
            pulseCount = pulseControls_[channelIndex].Count;
            
            // find index of the source box
            // --- check the high lo box
            pulseIndex = pulseControls_[channelIndex].IndexOf(pulseBox);
            if(pulseIndex < 0)
            {
                // not there check in the time box 
                pulseIndex = timeControls_[channelIndex].IndexOf(pulseBox);
                if(pulseIndex < 0)
                {
                    // not there either, check in the multiplier box 
                    pulseIndex = multiplierControls_[channelIndex].IndexOf(pulseBox);
                    // If the box is not found, the method returns and leaves item 1 as the
                    // previous popup set it.
                    if(pulseIndex < 0)
                        return;
                }
            }

            // -- check if the index is the index of the first or last pulse 
            if((pulseIndex == 0) || (pulseIndex == pulseCount-1))
            {
                contextMenu1.MenuItems[1].Enabled = false;
            }
            else
            {
                contextMenu1.MenuItems[1].Enabled = true; 
            }
        }

		private void Form1_Resize(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Sets both the minimum and the maximum width to desiredWidth, which pins the box at that
		/// width while keeping its height limits. Each size is assigned only when it differs,
		/// inside one suspended layout pass.
		/// </summary>
		protected void DoAdjustBoxWidth( 	int desiredWidth,
											GroupBox box)
		{
			box.SuspendLayout();

			if (box.MinimumSize.Width != desiredWidth)
				box.MinimumSize = new System.Drawing.Size(desiredWidth, box.MinimumSize.Height);

			if (box.MaximumSize.Width != desiredWidth)
				box.MaximumSize = new System.Drawing.Size(desiredWidth, box.MaximumSize.Height);    

			box.ResumeLayout();
		}

		protected void AdjustFormSize()
		{
			this.SuspendLayout();		

			// The margins come from the unshown DPI helpers and are added to the main layout
			// table's size to get the form size.
			int xMargins = dpiScaleWidth(20, 4d);
			int yMargins = dpiScaleHeight(90, 4d);

			System.Drawing.Size sizeAll = new System.Drawing.Size(tableMainLayout.Size.Width + xMargins, tableMainLayout.Size.Height + yMargins);
			// The form is resized on the first call, and afterwards only while its size still
			// equals the last computed size, so a size the user chose is kept. If the layout is
			// 800x600 and the margins come out as 20 and 90, the form becomes 820x690. If the user
			// later drags it to 900x700, it stays at that size.
			if(autoComputedFormSize_.IsEmpty)
			{
				this.Size = sizeAll;       
			}
			else
			{
				if( this.Size.Equals(autoComputedFormSize_) )
				{
					// User has not already altered form size; automatically adjust
					this.Size = sizeAll;  
				}
			}
			// This is stored on every call, so the next call compares the form against the newest
			// computed size.
			autoComputedFormSize_ = sizeAll; 

			// Status bar handling
			int statusMessageWidth = this.groupBoxPulsePattern.Right - this.toolStripProgressLaserCooling.Width;

			// The status message takes the pattern group box's right edge minus the width of the
			// cooling progress bar.
			if (this.toolStripStatusMessage.Size.Width != statusMessageWidth)
				this.toolStripStatusMessage.Size = new System.Drawing.Size( statusMessageWidth, this.toolStripStatusMessage.Size.Height );


			//Adjust settings box widths if needed 
			int adjWidth = groupBoxAbsMinWidth_;			//Adjust to minimum of pattern plot box

			// Always adjust group-boxes 
			// -- if there is only one camera don't let the pattern plotter resize this box or is presents a problem
			if(PulsePattern.GetNumberOfEnabledCameraLaserChannelPairs() == 1) 
				adjWidth = this.groupBoxPulsePattern.Width; 


			// groupBoxSpeed is adjusted only while it is visible, while the other two boxes are
			// always adjusted.
			DoAdjustBoxWidth(adjWidth, groupBoxGenControls);

			// mode may be disabled so don't change it
			if (this.groupBoxSpeed.Visible)
				DoAdjustBoxWidth(adjWidth, groupBoxSpeed);

			DoAdjustBoxWidth(adjWidth, groupBoxTrigSync);


			this.ResumeLayout();
		}
        /// <summary>
        /// A linear search by Equals through panelChannelPulsePatterns_ that returns -1 when the
        /// panel is not found. The handlers in this file index their lists with the result
        /// directly, so -1 would throw there.
        /// </summary>
        protected int GetChannelIndex(Panel p)
        {
            for (int index = 0; index < panelChannelPulsePatterns_.Count; ++index)
            {
                if (p.Equals(panelChannelPulsePatterns_[index]))
                    return index;
            }
            return -1;

        }        

        /// <summary>
        /// Debug.Assert checks the range only in debug builds; in any build, an out-of-range index
        /// still throws at the indexer.
        /// </summary>
        protected Panel GetChannelPanel(int channelIndex)
        {
            System.Diagnostics.Debug.Assert(channelIndex >= 0);
            System.Diagnostics.Debug.Assert(channelIndex < Util.nChannels_);
            Panel result = ((Panel)(panelChannels_[channelIndex]));
            return result;
        }

        protected Panel GetChannelPulsePatternPanel(int channelIndex)
        {
            System.Diagnostics.Debug.Assert(channelIndex >= 0);
            System.Diagnostics.Debug.Assert(channelIndex < Util.nChannels_);
            Panel result = ((Panel)(panelChannelPulsePatterns_[channelIndex]));
            return result;

        }

        protected System.Windows.Forms.Label GetTimeLabel(int channelIndex)
        {
            System.Diagnostics.Debug.Assert(channelIndex >= 0);
            System.Diagnostics.Debug.Assert(channelIndex < Util.nChannels_);
            Label result = ((Label)(timeLabels_[channelIndex]));
            return result;
        }

        protected System.Windows.Forms.Label GetFreqLabel(int channelIndex)
        {
            System.Diagnostics.Debug.Assert(channelIndex >= 0);
            System.Diagnostics.Debug.Assert(channelIndex < Util.nChannels_);
            Label result = ((Label)(freqLabels_[channelIndex]));
            return result;
        }


        protected System.Windows.Forms.Label GetChannelLabel(int channelIndex)
        {
            // For indexes at or past nChannels_, this returns a new Label that is not added to any
            // form, so callers can set it without checks. A negative index still reaches the
            // assert and the indexer.
            if (channelIndex >= Util.nChannels_)
                return new System.Windows.Forms.Label();

            System.Diagnostics.Debug.Assert(channelIndex >= 0);
            System.Diagnostics.Debug.Assert(channelIndex < Util.nChannels_);
            Label result = ((Label)(panelChannelLabels_[channelIndex]));
            return result;
        }

        /// <summary>
        /// Called off the UI thread, it queues the work with BeginInvoke and returns without
        /// waiting. On the UI thread it runs the work directly.
        /// </summary>
        protected void DisableControlsForGeneration()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(disableControlsForGenerationDelegate_);
                return;
            }

            DisableControlsForGenerationImpl();
        }

        protected void DisableControlsForGenerationImpl()
        {
            groupBoxTrigSync.Enabled = false;
            groupBoxSpeed.Enabled = false;
            panelPulsePattern.Enabled = false;
            groupBoxVoltages.Enabled = false;
            menuItemIntSyncExtTrig.Enabled = false;
            menuItemExtSync.Enabled = false;
            menuItemIntSyncNoTrig.Enabled = false;
            menuItemSetNumberOfRows.Enabled = false;
            menuItemShowMultipliers.Enabled = false;
        }

        /// <summary>
        /// This touches controls directly, so it needs the UI thread. While remote mode is on, it
        /// leaves everything disabled. Voltages are re-enabled only while visible, and
        /// checkBoxRemoteMode is enabled here although the disable step never turns it off.
        /// </summary>
        protected void EnableControlsAfterGeneration()
        {
            if (remoteModeEnabled_)
                return;

            groupBoxTrigSync.Enabled = true;
            groupBoxSpeed.Enabled = true;
            panelPulsePattern.Enabled = true;
            if (groupBoxVoltages.Visible)
                groupBoxVoltages.Enabled = true;
            menuItemIntSyncExtTrig.Enabled = true;
            menuItemExtSync.Enabled = true;
            menuItemIntSyncNoTrig.Enabled = true;
            menuItemSetNumberOfRows.Enabled = true;
            menuItemShowMultipliers.Enabled = true;
            checkBoxRemoteMode.Enabled = true;
            
        }

        /// <summary>
        /// Rebuilds the pulse editor for a new pattern while panelPulsePattern is hidden, then
        /// fills the voltage boxes, shows the panel again and resizes the form.
        /// </summary>
        protected void SwitchPulsePattern_(PulsePattern pattern)
        {
            const int BAD_PARSE_RETURN_DEFAULT_VALUE_ZERO = 0; 

            panelPulsePattern.Hide();
            {
                System.Drawing.Color c = System.Drawing.Color.Black;
                // The red highlight is cleared before pulsePattern_ changes, while
                // redColorMinIndex_ still refers to the old pattern's limiting channel.
                GetTimeLabel(redColorMinIndex_).ForeColor = c;
                c = System.Drawing.Color.Black;
                GetFreqLabel(redColorMinIndex_).ForeColor = c;
                redColorMinIndex_ = 0;
            }
            pulsePattern_ = pattern;

            pattern.GetChannelCount();
            Control.ControlCollection pos = groupBoxPulsePattern.Controls;
            pos.Clear();
            // In remote mode the per-channel control lists are kept; otherwise each channel's
            // three lists are emptied before the panels are rebuilt.
            if (!remoteModeEnabled_)
            {
                int n = 0;
                if (0 != pulseControls_.Length)
                {
                    do
                    {
                        pulseControls_[n].Clear();
                        timeControls_[n].Clear();
                        multiplierControls_[n].Clear();
                        n++;
                    }
                    while (n != pulseControls_.Length);
                }
            }
            int tpw = 0;
            int maxPdc = 0;
            int l = -1;
            int m = panelChannels_.Count - 1;
            // Walks the channels from last to first and shows only the enabled ones. Each enabled
            // panel adds its width plus 2 to tpw, so two panels 300 wide give 604.
            if (m > -1)
            {
                do
                {
                    bool channelEnabled = PulsePattern.GetChannelEnabled(m);
                    GetChannelPanel(m).Visible = channelEnabled;
                    if (channelEnabled)
                    {
                        tpw = GetChannelPanel(m).Width + tpw + 2;
                        // The height needed is the pulse count times PULSE_ROW_HEIGHT, and the
                        // tallest such height is kept in maxPdc.
                        int pdc = pulsePattern_.GetPulseCount(m) * (int)Module1.PULSE_ROW_HEIGHT;
                        int ch;
                        if (pdc <= maxPdc)
                        {
                            ch = maxPdc;
                        }
                        else
                        {
                            ch = pdc;
                        }
                        maxPdc = ch;
                        if (!pos.Contains(GetChannelPanel(m)))
                            pos.Add(GetChannelPanel(m)); 
                    }
                    // UpdatePulsePanel runs for every channel, enabled or not, and l is passed by
                    // ref, so its value carries from one channel to the next.
                    UpdatePulsePanel(m, GetChannelPulsePatternPanel(m), ref l);
                    m--;
                }
                while (m > -1);
            }
            panelPulsePattern.Width = tpw;
            try
            {
                // Each of the four voltage boxes gets its own try block; if reading or setting a
                // voltage fails, the box is set to 0.
                decimal nV = (decimal)PulsePattern.GetVoltage(0);
                numericUpDownVoltage1.Value = nV;
            }

            catch (Exception e ) 
            {     
                DebugForm.AppendText("Exception setting voltage 0");
                DebugForm.AppendText(e.Message );
                decimal voltMin = (decimal)BAD_PARSE_RETURN_DEFAULT_VALUE_ZERO;
                numericUpDownVoltage1.Value = voltMin; 
            }

            try
            {
                decimal nV = (decimal)PulsePattern.GetVoltage(1);
                numericUpDownVoltage2.Value = nV;
            }
            catch(Exception e)
            {
                DebugForm.AppendText("Exception setting voltage 2");
                DebugForm.AppendText(e.Message );
                decimal voltMin = (decimal)BAD_PARSE_RETURN_DEFAULT_VALUE_ZERO;
                numericUpDownVoltage2.Value = voltMin; 
            }

            try
            {
                decimal nV = (decimal)PulsePattern.GetVoltage(2);
                numericUpDownVoltage3.Value = nV;
            }
            catch (Exception e ) 
            { 
                DebugForm.AppendText("Exception setting voltage 3");
                DebugForm.AppendText(e.Message );  
                decimal voltMin = (decimal)BAD_PARSE_RETURN_DEFAULT_VALUE_ZERO;
                numericUpDownVoltage3.Value = voltMin; 
            }

            try
            {
                decimal nV = (decimal)PulsePattern.GetVoltage(3);
                numericUpDownVoltage4.Value = nV;
            }
            catch (Exception e ) 
            { 
                DebugForm.AppendText("Exception setting voltage 4");
                DebugForm.AppendText(e.Message );
                decimal voltMin = (decimal)BAD_PARSE_RETURN_DEFAULT_VALUE_ZERO;
                numericUpDownVoltage4.Value = voltMin; 
            }
            
            panelPulsePattern.Show();
            // This runs after Show, so the form is sized from the rebuilt layout.
            AdjustFormSize();
        }
    }
}
