using System;
using System.Runtime.InteropServices;

namespace SolteTra.LogicUnit
{
    /// <summary>
    /// hidapi.dll for the headset and hand controllers, user32.dll for the mouse and keys.
    /// </summary>
    public class APIImport
    {
        [DllImport("hidapi.dll", EntryPoint = "hid_init")]
        public static extern int hidInit();

        [DllImport("hidapi.dll", EntryPoint = "hid_open")]
        public static extern IntPtr hidOpen(ushort vendorId, ushort productId, [MarshalAs(UnmanagedType.LPWStr)] string serialNumber = null);

        /// <summary>
        /// Fills handles with up to count devices of vendorId:productId and returns how many.
        /// </summary>
        [DllImport("hidapi.dll", EntryPoint = "hid_open_ex")]
        public static extern int hidOpenEx(ushort vendorId, ushort productId, [In, Out] IntPtr[] handles, int count);

        [DllImport("hidapi.dll", EntryPoint = "hid_get_device_ex")]
        public static extern IntPtr getDeviceEx(IntPtr handle);

        /// <summary>
        /// Blocks until a report arrives; -1 when the device is gone.
        /// </summary>
        [DllImport("hidapi.dll", EntryPoint = "hid_read")]
        public static extern int hidRead(IntPtr device, [Out] byte[] data, int length);

        /// <summary>
        /// 0 when no report arrives within milliseconds.
        /// </summary>
        [DllImport("hidapi.dll", EntryPoint = "hid_read_timeout")]
        public static extern int hidReadTimeout(IntPtr device, [Out] byte[] data, int length, int milliseconds);

        [DllImport("hidapi.dll", EntryPoint = "hid_write")]
        public static extern int hidWrite(IntPtr device, byte[] data, int length);

        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, int dwExtraInfo);

        [DllImport("user32.dll")]
        public static extern uint SendInput(uint nInputs, Input[] inputs, int cbSize);
    }
}
