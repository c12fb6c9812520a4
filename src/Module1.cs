using System;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Native entry points for the D2XX library and C runtime helpers. Every FT_ call returns a status
/// code, and callers must check it themselves.
/// </summary>
internal class Module1
{
    /// generated from: FT_Read
    [DllImport("FTD2XX.dll", EntryPoint = "FT_Read")]
    unsafe public static extern uint FT_Read(void* ftHandle, void* lpBuffer, uint nBufferSize, UInt32* lpBytesReturned);
    /// generated from: FT_GetStatus
    [DllImport("FTD2XX.dll", EntryPoint = "FT_GetStatus")]
    unsafe public static extern uint FT_GetStatus(void* ftHandle, UInt32* dwRxBytes, UInt32* dwTxBytes, UInt32* dwEventDWord);
    /// generated from: FT_Write
    [DllImport("FTD2XX.dll", EntryPoint = "FT_Write")]
    unsafe public static extern uint FT_Write(void* ftHandle, void* lpBuffer, uint nBufferSize, UInt32* lpBytesWritten);
    /// generated from: FT_Close
    [DllImport("FTD2XX.dll", EntryPoint = "FT_Close")]
    unsafe public static extern uint FT_Close(void* ftHandle);
    /// generated from: FT_SetDataCharacteristics
    [DllImport("FTD2XX.dll", EntryPoint = "FT_SetDataCharacteristics")]
    unsafe public static extern uint FT_SetDataCharacteristics(void* ftHandle, byte WordLength, byte StopBits, byte Parity);
    /// generated from: FT_SetBaudRate
    [DllImport("FTD2XX.dll", EntryPoint = "FT_SetBaudRate")]
    unsafe public static extern uint FT_SetBaudRate(void* ftHandle, uint BaudRate);
    /// generated from: FT_SetTimeouts
    [DllImport("FTD2XX.dll", EntryPoint = "FT_SetTimeouts")]
    unsafe public static extern uint FT_SetTimeouts(void* ftHandle, uint ReadTimeout, uint WriteTimeout);
    /// generated from: FT_OpenEx
    [DllImport("FTD2XX.dll", EntryPoint = "FT_OpenEx")]
    unsafe public static extern uint FT_OpenEx(void* pArg1, uint Flags, void* *pHandle);
    /// generated from: FT_Open
    [DllImport("FTD2XX.dll", EntryPoint = "FT_Open")]
    unsafe public static extern uint FT_Open(int deviceNumber, void* *pHandle);
    /// generated from: FT_ListDevices
    [DllImport("FTD2XX.dll", EntryPoint = "FT_ListDevices")]
    unsafe public static extern uint FT_ListDevices(void* pArg1, void* pArg2, uint Flags);
    /// generated from: FT_ListDevices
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
    internal static extern /*pinvoke*/void Sleep(uint p0);

    /// <summary>
    /// Process entry point. It returns 0 on every path, including when an exception escapes the
    /// form loop.
    /// </summary>
    [STAThread]
    unsafe internal static int WinMain(HINSTANCE__* hInstance, HINSTANCE__* hPrevInstance, sbyte* lpCmdLine, int nCmdShow)
    {
        try
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            // Marks this thread STA, which Windows Forms controls and COM-based dialogs need.
            System.Threading.Thread.CurrentThread.ApartmentState = System.Threading.ApartmentState.STA;

            // Runs until the main form closes. Visual style settings must be applied before this
            // call.
            System.Windows.Forms.Application.Run(new Cyravia.Form1());;
            return 0;
        }
        catch (System.Exception)
        {
        }
        return 0;
    }
}
