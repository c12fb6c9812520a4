using System.Runtime.InteropServices;
using System.Threading;
using System;

namespace Cyravia
{
	/// <summary>
	/// Unit state codes while it generates (GetPodStateMx).
	/// </summary>
	public enum POD_RESPONSE : uint
	{
		State_Response_Active = 12,
		State_Response_Pulsing = 13
	}

	public partial class Pod {
		/// <summary>
		/// Controls one pulse generator: a worker thread activates it, polls its state every 500
		/// ms, and deactivates it when stopping.
		/// </summary>
		private IPodEvents eventHandler_;

		private PodClient client_;

		private ILogger logger_;

		private FTDIDevInfo lastDevice_;

		private bool initialized_;

		/// <summary>
		/// These flags are volatile because the worker thread and the caller's thread read and
		/// write them without a lock.
		/// </summary>
		private volatile bool running_;

		private volatile bool podGenerating_;

		private volatile bool usbConnectionLost_;

		private uint podNumber_;

		private Thread worker_;

		private byte[] usbBuffer_;

		private uint usbBufferLen_;

		public enum RunMode
		{
            NORMAL,
			INF,
			REPEAT_FOR,
			REPEAT_TRIGGER,
		}

		/// <summary>
		/// Lowercase digits; AsHexString uppercases the finished string.
		/// </summary>
		private static char[] hexval = new char[]
		{
			'0','1','2','3','4',
			'5','6','7','8','9',
			'a','b','c','d','e',
			'f'
		};


		/**
		 * Constructor of the class Pod. 
		 * @param eventHandler Receives the parameter eventHandler.
		 * @param myLogger Receives the parameter myLogger.
		 */
		public Pod(IPodEvents eventHandler, ILogger myLogger)
		{
			eventHandler_ = eventHandler;
			client_ = null;
			logger_ = myLogger;
			lastDevice_ = null;
			initialized_ = false;
			running_ = false;
			podGenerating_ = false;
			usbConnectionLost_ = false;
			podNumber_ = 0;
			worker_ = null;
			usbBuffer_ = null;
			usbBufferLen_ = 0;
		}

		/**
		 * Constructor of the class Pod. 
		 * @param eventHandler Receives the parameter eventHandler.
		 */
		public Pod(IPodEvents eventHandler)
		{
			eventHandler_ = eventHandler;
			client_ = null;
			logger_ = null;
			lastDevice_ = null;
			initialized_ = false;
			running_ = false;
			podGenerating_ = false;
			usbConnectionLost_ = false;
			podNumber_ = 0;
			worker_ = null;
			usbBuffer_ = null;
			usbBufferLen_ = 0;
		}



		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool UninitializeMx()
		{

			Stop();
			podGenerating_ = false;
			starting_ = false;
			running_ = false;
			Thread tmp_worker = worker_;
			if (tmp_worker != null)
			{
				tmp_worker.Join();
			}
			worker_ = null;

			try
			{
				// The lock is released by hand on both the success and the exception path; any new
				// early return inside must release it too.
				Monitor.Enter(mutex_);
				{
					int returnStatus = 0;
					if (Module1.ftHandle != null)
					{
						returnStatus = (int)Module1.FT_Close(Module1.ftHandle);
						Module1.ftHandle = null;
					}
					Monitor.Exit(mutex_);
					if (returnStatus != 0)
					{
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				Monitor.Exit(mutex_);
				throw ex;
			}

			return true;
		}


		/**
		 * Sets the pod's client.
		 * @param client The pod’s client
		 */
		public void SetClient(PodClient client)
		{
			this.client_ = client;
		}

		/**
		 * Sets the pod's logger.
		 * @param logger The pod’s logger
		 */
		public void SetLogger(ILogger logger)
		{
			this.logger_ = logger;
		}

		/**
		 * To know if the worker thread is alive.
		 * @return Returns true if the worker thread is alive or false in the opposite case.
		 */
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isWorkerAlive()
		{
			Thread tmp_worker = worker_;
			if ((tmp_worker != null) && tmp_worker.IsAlive)
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// podPollerStarted_ is read by this pod's worker; starting_ is static, so every Pod
		/// instance shares it.
		/// </summary>
		bool podPollerStarted_ = false;
		static bool starting_ = false;

		/// <summary>
		/// The same interned-literal lock as in Crc: every Pod and any code locking "mutex" share
		/// one lock.
		/// </summary>
		static string mutex_ = "mutex";


		/// <summary>
		/// Asks the worker to finish by clearing running_ but does not join it. While a start is
		/// still in progress it first waits in 100 ms steps until DoGenerate clears starting_.
		/// </summary>
		public void Stop()
		{
			while (starting_ && running_)
			{
				try
				{
					logMsg("WAITING starting_");
					Thread.Sleep(100);
				}
				catch (Exception ex)
				{
					if (logger_ != null)
					{
						logger_.Append(ex.Message);
					}
				}
			}

			if (logger_ != null)
			{
				logger_.Append("Stop");
			}
			if (worker_ == null)
			{
				if (logger_ != null)
				{
					logger_.Append("Stop worker_ == NULL");
				}
				return;
			}

			try
			{
				if (worker_.IsAlive)
				{
					logMsg("");
					logMsg("Stopping generation thread running_ -> false");
					running_ = false;
				}
				else
				{
					running_ = false;
					logMsg("");
					logMsg("Generation thread already stopped");
				}
			}
			catch (FTDIException ex)
			{
				if (logger_ != null)
				{
					logger_.Append(ex.Message());
				}
				running_ = false;
				throw ex;
			}
			catch (Exception ex)
			{
				running_ = false;
				if (logger_ != null)
				{
					logger_.Append(ex.Message);
				}
			}
		}


		/**
		 * To activate the pod to fire the pulses. 
		 */
		public void Generate([MarshalAsAttribute(UnmanagedType.U1)] bool podPollerStarted, [MarshalAsAttribute(UnmanagedType.U1)]  bool bAllowRunningWorkerThread)
		{
			podPollerStarted_ = podPollerStarted;

			if (logger_ != null)
			{
				logger_.Append("");
			}

			if (logger_ != null)
			{
				logger_.Append("Generate");
			}

			if (bAllowRunningWorkerThread)
			{
				if (!podPollerStarted)
				{
					Stop();
				}

				if (!podPollerStarted_)
				{
					// Setting starting_ makes Stop wait until the new worker has finished
					// activating the unit.
					starting_ = true;
				}
			}

			Thread tmp_worker = worker_;
			if ((tmp_worker != null) && tmp_worker.IsAlive)
			{
				//allready running handle this 

				do
				{
					//All is already in progress.
					if (podPollerStarted)
					{
						return;
					}

					//else well shoot it. This will stop execution for the current mode
					Stop();

					//Sleep for 1 second before
					if (worker_.IsAlive)
					{
						if (logger_ != null)
						{
							logger_.Append("worker_ Is Alive");
						}
						Thread.Sleep(1000);
					}
					else
					{
						if (logger_ != null)
						{
							logger_.Append("worker_ Died");
						}
						break;
					}

				}
				while (worker_.IsAlive);
			}

			if (bAllowRunningWorkerThread)
			{
				Thread newWorker = new Thread(new ThreadStart(DoGenerate));
				worker_ = newWorker;
				FTDIDevInfo tmp = lastDevice_;
				if (tmp != null)
				{
					worker_.Name = "PodControl poller thread for " + tmp.ToString();
				}
				else
				{
					newWorker.Name = "PodControl poller thread";
				}
				// running_ is set before Start so the worker's polling loop does not exit straight
				// away.
				running_ = true;
				worker_.Start();
			}
		}





		[return: MarshalAs(UnmanagedType.U1)]
		public bool usbConnectionLostEventExceptionFilter(FTDIException ex)
		{
			if (ex != null)
			{
				switch (ex.Error())
				{
					case 0: break; //FT_OK
					case 1: break; //FT_INVALID_HANDLE

					case 2: break; //FT_DEVICE_NOT_FOUND
					case 3: break; //FT_DEVICE_NOT_OPENED
					default:
						usbConnectionLost_ = true;
						break;
				}
			}
			return usbConnectionLost_;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool isUsbConnectionLost()
		{
			return usbConnectionLost_;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool reConnectAndReInitializeMx()
		{
			bool result = false;
			try
			{
				Monitor.Enter(mutex_);
				{
					if ((lastDevice_ != null) && usbConnectionLost_)
					{
						UninitializeMx();
						result = InitializeMx(podNumber_, lastDevice_);
					}
					Monitor.Exit(mutex_);
				}

				return result;
			}
			catch (Exception)
			{
				Monitor.Exit(mutex_);
			}
			return false;
		}

		/// <summary>
		/// Returns a copy so callers cannot change the stored device info; returns null when no
		/// device has been used yet.
		/// </summary>
		public FTDIDevInfo getLastDevice()
		{
			FTDIDevInfo info = null;
			try
			{
				Monitor.Enter(mutex_);
				FTDIDevInfo tmp = lastDevice_;
				if (tmp != null)
				{
					info = new FTDIDevInfo(tmp);
				}
				Monitor.Exit(mutex_);
				return info;
			}
			catch (Exception)
			{
				Monitor.Exit(mutex_);
			}
			return null;
		}

		public void invokeUsbConnectionLostEvent([MarshalAsAttribute(UnmanagedType.U1)] bool bConnectionLost, FTDIException ex)
		{
			if (bConnectionLost)
			{
				IPodEvents tmp = this.eventHandler_;
				if (tmp != null)
				{
					tmp.podUsbConnectionLostEvent(ex);
				}
			}
		}

		/// <summary>
		/// Gives two uppercase hex digits per byte, with a space after each pair, e.g. {0x5A, 0x01}
		/// becomes "5A 01 ". The loop inserts from the end toward the front so earlier offsets stay
		/// valid.
		/// </summary>
		private string AsHexString(byte[] buffer, uint len)
		{
			char[] str = new char[2 * len]; //2 chars per byte
			for (uint i = 0; i < len; ++i)
			{
				uint h = (uint)(buffer[i] >> 4 & 0xF);
				uint l = (uint)(buffer[i] & 0xF);
				int idx = ((int)i) * 2;
				str[idx] = hexval[h];
				str[idx + 1] = hexval[l];
			}


			string result = new string(str);
			int count = result.Length;
			if (count > 0)
			{
				do
				{
					result = result.Insert(count, " ");
					count -= 2;
				}
				while (count > 0);
			}
			return result.ToUpper();
		}

		/// <summary>
		/// Layout: 0x5A, type, length low, length high, payload, 0xA5, CRC low, CRC high, which is
		/// 7 bytes beyond the payload. A payload longer than 65535 bytes silently loses its
		/// length's upper bits.
		/// </summary>
		private unsafe byte[] PackPacket(byte[] dataBuffer, byte packetType, uint* dwBytesToWrite)
		{
			int dataSize = dataBuffer.Length;
			int bufsize = dataSize + 7;
			*dwBytesToWrite = (uint)(bufsize);
			byte[] buffer = new byte[bufsize];

			uint index = 0;

			buffer[index++] = 0x5A; //Sync
			buffer[index++] = packetType;
			buffer[index++] = (byte)(dataSize); //lower 8 bits of payload length
			buffer[index++] = (byte)(dataSize >> 8); //upper 8 bits of payload length

			for (int i = 0; i < dataBuffer.Length; i++)
			{
				buffer[index++] = dataBuffer[i];
			}
			buffer[index] = 0xa5;
			// The CRC covers every byte from the sync byte through the 0xA5 end marker and leaves
			// out only its own two bytes.
			uint crc = Crc.GetCrc().calculate_crc(buffer, 0, bufsize - 2);
			index++;
			buffer[index] = (byte)(crc); //CRC lower 8 bits
			buffer[index + 1] = (byte)(crc >> 8); //CRC uper 8 bits

			return buffer;
		}

		/**
		 * Implements the start of execution of the worker thread.
		 */
		private void DoGenerate()
		{
			podGenerating_ = false;
			// 0xFE stays as the result only if the first state read throws.
			int answer = 0xFE;
			//activate the device
			try
			{
				//---------------------------------------------------------------
				int state = (int)GetPodStateMx();
				switch (state)
				{
					case (int)POD_RESPONSE.State_Response_Active:
					case (int)POD_RESPONSE.State_Response_Pulsing:
						{
							podGenerating_ = true;
							answer = 99;
							break;
						}
					default:
						{
							if (!podPollerStarted_)
							{
								answer = EnterActiveMx();
							}
							else
							{
								answer = 99;
							}
							break;
						}
				}
				//---------------------------------------------------------------
				starting_ = false;
				if (answer == 99)
				{
					podGenerating_ = true;
					try
					{
						uint podState;
						// Gives the unit time to enter a generating state before the first poll,
						// so a start that is still settling is not taken for the unit stopping
						// itself.
						Thread.Sleep(500);
						while (running_)
						{
							try
							{
								podState = GetPodStateMx();
								if (podState == (uint)POD_RESPONSE.State_Response_Active ||
									podState == (uint)POD_RESPONSE.State_Response_Pulsing)
								{
									//pod is generating
									Thread.Sleep(500);
								}
								else
								{
									podGenerating_ = false;
									running_ = false;
									logMsg("POD Stopped itself");
									break;
								}
							}
							catch (FTDIException ex)
							{
								// An FTDI error ends the polling loop because running_ is cleared;
								// unless the link is lost, the unit is then shut down by the block
								// after the outer try.
								bool bConnectionLost = usbConnectionLostEventExceptionFilter(ex);
								running_ = false;
								starting_ = false;
								podGenerating_ = !bConnectionLost;
								logMsg("USB Error" + ex.Message());
								invokeUsbConnectionLostEvent(bConnectionLost, ex);
							}
						}
					}
					catch (ThreadAbortException ex)
					{
						running_ = false;
						starting_ = false;
						try
						{
							if (podGenerating_)
							{
								int stateOnAbort = (int)GetPodStateMx();
								if (stateOnAbort == (int)POD_RESPONSE.State_Response_Active ||
									stateOnAbort == (int)POD_RESPONSE.State_Response_Pulsing)
								{
									ExitActiveMx();
									podGenerating_ = false;
									logMsg("Generation stopped by user");
								}
							}
						}
						catch (FTDIException ftdiEx)
						{
							bool bConnectionLost = usbConnectionLostEventExceptionFilter(ftdiEx);
							podGenerating_ = false;
							logMsg("USB Error" + ftdiEx.Message());
							invokeUsbConnectionLostEvent(bConnectionLost, ftdiEx);
						}
						logMsg("ThreadAbortException" + ex.Message);
						//send update if we stopped.
						if (client_ != null)
						{
							client_(0);
						}
						return;
					}
				}
				else
				{
					if (answer == 101) // unit is cooling down
					{
						logMsg("Pod is cooling down");
					}
					else
					{
						logMsg("DoGenerate failed, state response: " + answer.ToString());
					}
				}
			}
			catch (FTDIException ex)
			{
				bool bConnectionLost = usbConnectionLostEventExceptionFilter(ex);
				running_ = false;
				starting_ = false;
				podGenerating_ = false;
				if (logger_ != null)
				{
					logger_.Append("USB Error" + ex.Message());
				}

				//invoke USB_CRITICAL EVENT
				//if is NOT generating the pod is already idle,
				//nothing needs to be done
				if (bConnectionLost)
				{
					IPodEvents tmp = this.eventHandler_;
					if (tmp != null)
					{
						tmp.podUsbConnectionLostEvent(ex);
					}
				}
			}

			// Deactivates the unit only if it still reports a generating state, so a unit that
			// already stopped by itself gets no exit command.
			try
			{
				if (podGenerating_)
				{
					int state = (int)GetPodStateMx();
					if (state == (int)POD_RESPONSE.State_Response_Active ||
						state == (int)POD_RESPONSE.State_Response_Pulsing)
					{
						ExitActiveMx();
						podGenerating_ = false;
						logMsg("Pod Stopped");
					}
				}
			}
			catch (FTDIException ex)
			{
				bool bConnectionLost = usbConnectionLostEventExceptionFilter(ex);
				podGenerating_ = false;
				if (logger_ != null)
				{
					logger_.Append("USB Error" + ex.Message());
				}
				//invoke USB_CRITICAL EVENT
				//if is NOT generating the pod is already idle,
				//nothing needs to be done
				if (bConnectionLost)
				{
					IPodEvents tmp = this.eventHandler_;
					if (tmp != null)
					{
						tmp.podUsbConnectionLostEvent(ex);
					}
				}
			}

			if (client_ != null)
			{
				client_(answer);
			}

			if (logger_ != null)
			{
				logger_.Append("Exit DoGenerate Thread");
			}
		}

		private void logMsg(string label, string msg)
		{
			if (logger_ != null)
			{
				logger_.Append(label, msg);
			}
		}

		private void logMsg(string msg)
		{
			if (logger_ != null)
			{
				logger_.Append(msg);
			}
		}

		// USB layer: every request is one frame to the unit (PackPacket) and one frame back in the
		// same layout, carrying the same packet type. All handle access holds mutex_.

		private const byte PACKET_GET_STATE = 0x01;
		private const byte PACKET_ENTER_ACTIVE = 0x02;
		private const byte PACKET_EXIT_ACTIVE = 0x03;
		private const byte PACKET_WRITE_SETTINGS = 0x04;
		private const byte PACKET_READ_SETTINGS = 0x05;

		private const uint FT_LIST_NUMBER_ONLY = 0x80000000;
		private const uint FT_LIST_BY_INDEX = 0x40000000;
		private const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
		private const uint FT_OPEN_BY_DESCRIPTION = 2;

		private static void CheckStatus(uint status)
		{
			if (status != 0)
			{
				throw new FTDIException((int)status);
			}
		}

		/// <summary>
		/// Lists the attached D2XX devices by index, serial number and description.
		/// </summary>
		public static unsafe FTDIDevInfo[] ListDevicesMx()
		{
			System.Collections.Generic.List<FTDIDevInfo> devices = new System.Collections.Generic.List<FTDIDevInfo>();
			uint count = 0;
			sbyte* serial = stackalloc sbyte[64];
			sbyte* description = stackalloc sbyte[64];
			Monitor.Enter(mutex_);
			try
			{
				CheckStatus(Module1.FT_ListDevices(&count, null, FT_LIST_NUMBER_ONLY));
				for (uint i = 0; i < count; i++)
				{
					CheckStatus(Module1.FT_ListDevices(i, serial, FT_LIST_BY_INDEX | FT_OPEN_BY_SERIAL_NUMBER));
					CheckStatus(Module1.FT_ListDevices(i, description, FT_LIST_BY_INDEX | FT_OPEN_BY_DESCRIPTION));
					devices.Add(new FTDIDevInfo(i, new string(description), new string(serial)));
				}
			}
			catch (FTDIException)
			{
			}
			finally
			{
				Monitor.Exit(mutex_);
			}
			return devices.ToArray();
		}

		/// <summary>
		/// Opens the unit by its serial number and sets up the link. Returns false when the unit
		/// cannot be opened.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool InitializeMx(uint podNumber, FTDIDevInfo device)
		{
			Monitor.Enter(mutex_);
			try
			{
				void* handle = null;
				byte[] serial = System.Text.Encoding.ASCII.GetBytes(device.getSerialNumber() + "\0");
				fixed (byte* pSerial = serial)
				{
					CheckStatus(Module1.FT_OpenEx(pSerial, FT_OPEN_BY_SERIAL_NUMBER, &handle));
				}
				Module1.ftHandle = handle;
				CheckStatus(Module1.FT_SetBaudRate(handle, 115200));
				CheckStatus(Module1.FT_SetDataCharacteristics(handle, 8, 0, 0));
				CheckStatus(Module1.FT_SetTimeouts(handle, 1000, 1000));
				lastDevice_ = new FTDIDevInfo(device);
				podNumber_ = podNumber;
				usbConnectionLost_ = false;
				initialized_ = true;
				return true;
			}
			catch (FTDIException ex)
			{
				logMsg("USB Error", ex.Message());
				return false;
			}
			finally
			{
				Monitor.Exit(mutex_);
			}
		}

		/// <summary>
		/// The unit's state code: 11 stopped, 12 generating and waiting for triggers, 13 pulsing.
		/// </summary>
		public uint GetPodStateMx()
		{
			return TransactMx(PACKET_GET_STATE, new byte[0])[0];
		}

		public int EnterActiveMx()
		{
			return TransactMx(PACKET_ENTER_ACTIVE, new byte[0])[0];
		}

		public int ExitActiveMx()
		{
			return TransactMx(PACKET_EXIT_ACTIVE, new byte[0])[0];
		}

		/// <summary>
		/// Stores the settings buffer in the unit; returns its answer, 99 when armed.
		/// </summary>
		public int WriteSettingsMx(byte[] settings)
		{
			return TransactMx(PACKET_WRITE_SETTINGS, settings)[0];
		}

		/// <summary>
		/// Reads back the settings buffer the unit runs with.
		/// </summary>
		public byte[] ReadSettingsMx()
		{
			return TransactMx(PACKET_READ_SETTINGS, new byte[0]);
		}

		/// <summary>
		/// Sends one request and returns the payload of the answer. An answer without the sync and
		/// end bytes, of another type or with a wrong CRC throws FT_OTHER_ERROR (18); no answer
		/// within the read timeout throws FT_IO_ERROR (4).
		/// </summary>
		private unsafe byte[] TransactMx(byte packetType, byte[] payload)
		{
			Monitor.Enter(mutex_);
			try
			{
				if (Module1.ftHandle == null)
				{
					throw new FTDIException(3); // FT_DEVICE_NOT_OPENED
				}
				uint toWrite;
				uint written;
				byte[] request = PackPacket(payload, packetType, &toWrite);
				logMsg("USB >", AsHexString(request, toWrite));
				fixed (byte* pRequest = request)
				{
					CheckStatus(Module1.FT_Write(Module1.ftHandle, pRequest, toWrite, &written));
				}
				byte[] header = ReadMx(4);
				int len = header[2] | (header[3] << 8);
				byte[] answer = new byte[len + 7];
				header.CopyTo(answer, 0);
				ReadMx((uint)len + 3).CopyTo(answer, 4);
				logMsg("USB <", AsHexString(answer, (uint)answer.Length));
				uint crc = (uint)(answer[len + 5] | (answer[len + 6] << 8));
				if (header[0] != 0x5A || header[1] != packetType || answer[len + 4] != 0xA5 ||
					crc != Crc.GetCrc().calculate_crc(answer, 0, len + 5))
				{
					throw new FTDIException(18); // FT_OTHER_ERROR
				}
				byte[] data = new byte[len];
				Array.Copy(answer, 4, data, 0, len);
				return data;
			}
			finally
			{
				Monitor.Exit(mutex_);
			}
		}

		private unsafe byte[] ReadMx(uint count)
		{
			byte[] buffer = new byte[count];
			uint got = 0;
			uint read;
			fixed (byte* pBuffer = buffer)
			{
				while (got < count)
				{
					CheckStatus(Module1.FT_Read(Module1.ftHandle, pBuffer + got, count - got, &read));
					if (read == 0)
					{
						throw new FTDIException(4); // FT_IO_ERROR
					}
					got += read;
				}
			}
			return buffer;
		}


	}
}
