using System;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Opaque native module handle of the WinMain signature; only pointers to it are passed.
/// </summary>
internal struct HINSTANCE__
{
}

/// <summary>
/// Native entry points for the D2XX library and C runtime helpers. Every FT_ call returns a status
/// code, and callers must check it themselves.
/// </summary>
internal class Module1
{
    /// <summary>
    /// The open D2XX handle of the control unit, or null while none is open.
    /// </summary>
    unsafe internal static void* ftHandle;

    // Results of arming and loading that the remote interface reports (buttonSet_Click,
    // RemoteLoadFileWithDelegate).
    internal const int GUI_SET_START = 100;
    internal const int GUI_PRIMING_ERROR = 101;
    internal const int GUI_PULSE_DUTY_CYCLE = 102;
    internal const int GUI_CONTINUOUS_DUTY_CYCLE = 103;
    internal const int GUI_REPEAT_DUTY_CYCLE = 104;
    internal const int GUI_CHANNEL_INVALID = 105;
    internal const int GUI_PRIME_BUFFER_LENGTH_ERROR = 106;
    internal const int GUI_PRIME_BUFFER_SIZE_ERROR = 107;
    internal const int GUI_SHUTDOWN_ERROR = 108;

    internal const uint DEFAULT_COOLING_TIME_SECONDS = 10;
    internal const uint MAX_COOLING_TIME_SECONDS = 60;

    // Device settings buffer: 18 header bytes, the channel data, then the flags byte.
    internal const uint CHANNEL_DATA_SIZE = Cyravia.Util.bytesToSend_;
    internal const uint SETTINGS_BUFFER_SIZE = 18 + CHANNEL_DATA_SIZE + 1;

    // Characters kept in the frequency label, and decimals and characters kept in the time label.
    internal const uint FREQ_LABEL_MAX_CHARS = 9;
    internal const uint TIME_LABEL_DIGITS = 8;
    // Pixel height of one pulse row.
    internal const uint PULSE_ROW_HEIGHT = 22;
    // Design size of groupBoxGenControls at 100 % scale.
    internal const double GEN_CONTROLS_DESIGN_WIDTH = 240;
    internal const double GEN_CONTROLS_DESIGN_HEIGHT = 84;

    // Pulse editing defaults: camera = cooling channel, LED = laser channel; MIN = state 0, MAX = state 1.
    internal const double INCREMENT_CAM_MIN = Cyravia.Util.coolingOffIncrement_;
    internal const int DECIMALS_CAM_MIN = Cyravia.Util.coolingOffDecimals_;
    internal const double MIN_CAM_MIN = Cyravia.Util.coolingOffMinimum_;
    internal const double MAX_CAM_MIN = Cyravia.Util.coolingOffMaximum_;
    internal const double INCREMENT_CAM_MAX = Cyravia.Util.coolingOnIncrement_;
    internal const int DECIMALS_CAM_MAX = Cyravia.Util.coolingOnDecimals_;
    internal const double MIN_CAM_MAX = Cyravia.Util.coolingOnMinimum_;
    internal const double MAX_CAM_MAX = Cyravia.Util.coolingOnMaximum_;
    internal const double INCREMENT_LED_MIN = Cyravia.Util.laserOffIncrement_;
    internal const int DECIMALS_LED_MIN = Cyravia.Util.laserOffDecimals_;
    internal const double MIN_LED_MIN = Cyravia.Util.laserOffMinimum_;
    internal const double MAX_LED_MIN = Cyravia.Util.laserOffMaximum_;
    internal const double INCREMENT_LED_MAX = Cyravia.Util.laserOnIncrement_;
    internal const int DECIMALS_LED_MAX = Cyravia.Util.laserOnDecimals_;
    internal const double MIN_LED_MAX = Cyravia.Util.laserOnMinimum_;
    internal const double MAX_LED_MAX = Cyravia.Util.laserOnMaximum_;

    /// <summary>
    /// Runs WinMain. [STAThread] marks this thread STA, which Windows Forms controls and COM-based
    /// dialogs need; Mono refuses to change the apartment of a running thread.
    /// </summary>
    [STAThread]
    unsafe internal static int Main()
    {
        return WinMain(null, null, null, 1);
    }

    [DllImport("FTD2XX.dll", EntryPoint = "FT_Read")]
    unsafe public static extern uint FT_Read(void* ftHandle, void* lpBuffer, uint nBufferSize, UInt32* lpBytesReturned);
    [DllImport("FTD2XX.dll", EntryPoint = "FT_GetStatus")]
    unsafe public static extern uint FT_GetStatus(void* ftHandle, UInt32* dwRxBytes, UInt32* dwTxBytes, UInt32* dwEventDWord);
    [DllImport("FTD2XX.dll", EntryPoint = "FT_Write")]
    unsafe public static extern uint FT_Write(void* ftHandle, void* lpBuffer, uint nBufferSize, UInt32* lpBytesWritten);
    [DllImport("FTD2XX.dll", EntryPoint = "FT_Close")]
    unsafe public static extern uint FT_Close(void* ftHandle);
    [DllImport("FTD2XX.dll", EntryPoint = "FT_SetDataCharacteristics")]
    unsafe public static extern uint FT_SetDataCharacteristics(void* ftHandle, byte WordLength, byte StopBits, byte Parity);
    [DllImport("FTD2XX.dll", EntryPoint = "FT_SetBaudRate")]
    unsafe public static extern uint FT_SetBaudRate(void* ftHandle, uint BaudRate);
    [DllImport("FTD2XX.dll", EntryPoint = "FT_SetTimeouts")]
    unsafe public static extern uint FT_SetTimeouts(void* ftHandle, uint ReadTimeout, uint WriteTimeout);
    [DllImport("FTD2XX.dll", EntryPoint = "FT_OpenEx")]
    unsafe public static extern uint FT_OpenEx(void* pArg1, uint Flags, void* *pHandle);
    [DllImport("FTD2XX.dll", EntryPoint = "FT_Open")]
    unsafe public static extern uint FT_Open(int deviceNumber, void* *pHandle);
    [DllImport("FTD2XX.dll", EntryPoint = "FT_ListDevices")]
    unsafe public static extern uint FT_ListDevices(void* pArg1, void* pArg2, uint Flags);
    [DllImport("FTD2XX.dll", EntryPoint = "FT_ListDevices")]
    unsafe public static extern uint FT_ListDevices(uint pvArg1, void* pvArg2, uint dwFlags);

    /// <summary>
    /// Imports the C runtime rand, so its sequence follows that runtime's seeding, not
    /// System.Random.
    /// </summary>
    [DllImportAttribute("msvcr100_clr0400.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int rand();

    /// <summary>
    /// Blocks the calling thread for the given number of milliseconds. On the UI thread it also
    /// stops message processing.
    /// </summary>
    [DllImportAttribute("kernel32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    /// <summary>
    /// Process entry point. It returns 0 when the form closes, and 1 after printing an exception
    /// that escapes the form loop.
    /// </summary>
    [STAThread]
    unsafe internal static int WinMain(HINSTANCE__* hInstance, HINSTANCE__* hPrevInstance, sbyte* lpCmdLine, int nCmdShow)
    {
        try
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            // Runs until the main form closes. Visual style settings must be applied before this
            // call.
            System.Windows.Forms.Application.Run(new Cyravia.Form1());
            return 0;
        }
        catch (System.Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
        return 1;
    }
}
