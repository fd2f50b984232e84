using System;
using System.Text;

namespace SolteTra.LogicUnit
{
    /// <summary>
    /// Command reports of 32 bytes: [0] 0x81, [1] the command, [2] and [3] zero, payload from [4].
    /// A reply echoes the command at [2] and carries its payload from [8].
    /// </summary>
    public class SetStatusFunc
    {
        private static bool sendCmd(IntPtr handle, byte cmd, params byte[] payload)
        {
            byte[] report = new byte[32];
            report[0] = 0x81;
            report[1] = cmd;
            payload.CopyTo(report, 4);
            return APIImport.hidWrite(handle, report, report.Length) > -1;
        }

        public static bool setHMDState(IntPtr handle, byte cmd, byte value)
        {
            return sendCmd(handle, cmd, value);
        }

        /// <summary>
        /// 读取flash: sector, 24 bytes from address (low byte, high byte)
        /// </summary>
        public static bool setHMDSN(IntPtr handle, byte cmd, byte sector, int address)
        {
            return sendCmd(handle, cmd, sector, 24, (byte)(address % 256), (byte)(address / 256));
        }

        public static bool setHandstate(IntPtr handle, byte cmd, byte a, byte b)
        {
            return sendCmd(handle, cmd, a, b);
        }

        /// <summary>
        /// Reads up to ten replies until one echoes cmd and returns its length payload bytes as
        /// text, NULs kept; string.Empty when none came.
        /// </summary>
        public static string ReadBoardData(IntPtr handle, byte cmd, int length)
        {
            byte[] buffer = new byte[32];
            for (int i = 0; i < 10; i++)
            {
                if (APIImport.hidReadTimeout(handle, buffer, buffer.Length, 10) > 0 && buffer[2] == cmd)
                {
                    return Encoding.Default.GetString(buffer, 8, Math.Min(length, 24));
                }
            }
            return string.Empty;
        }
    }
}
