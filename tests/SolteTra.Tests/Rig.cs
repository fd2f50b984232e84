using SolteTra.LogicUnit;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SolteTra.Tests
{
    /// <summary>
    /// Joins the tests to the stand-ins in stubs/ and starts the program's device layer once.
    /// </summary>
    public static class Rig
    {
        public const ushort Headset = 0x8820, Hand = 0x9920;

        [DllImport("hidapi.dll")] static extern int hidstub_plug(ushort pid, string serial, string version);
        [DllImport("hidapi.dll")] static extern void hidstub_unplug(int id);
        [DllImport("hidapi.dll")] static extern void hidstub_report(int id, byte[] data, int length);
        [DllImport("hidapi.dll")] static extern int hidstub_state(int id, string key, int set);
        [DllImport("user32.dll")] static extern int user32stub_record(StringBuilder buffer, int size);

        /// <summary>
        /// The application directory as the code joins file names to it (no trailing separator
        /// under this host).
        /// </summary>
        public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        static Rig()
        {
            File.Copy(Path.Combine(Base, "user.config"), Base + "user.config", true);
            SetBoardInfo.connectToDevice1();
        }

        public static void Start() { }

        /// <summary>
        /// Empties the user32 record and returns what it held.
        /// </summary>
        public static string Record()
        {
            StringBuilder buffer = new StringBuilder(65536);
            user32stub_record(buffer, buffer.Capacity);
            return buffer.ToString();
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            for (int waited = 0; !condition(); waited += 10)
            {
                if (waited > milliseconds)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// A quaternion for yaw then pitch (rad), as w, x, y, z.
        /// </summary>
        public static float[] Quaternion(double yaw, double pitch)
        {
            double cy = Math.Cos(yaw / 2), sy = Math.Sin(yaw / 2), cp = Math.Cos(pitch / 2), sp = Math.Sin(pitch / 2);
            return new[] { (float)(cp * cy), (float)(-sp * sy), (float)(sp * cy), (float)(cp * sy) };
        }

        public class Device : IDisposable
        {
            public readonly int Id;
            readonly bool hand;

            public Device(ushort pid, string serial = "AB-1234-C", string version = "HMD-1.0.7")
            {
                Rig.Start();
                Id = hidstub_plug(pid, serial, version);
                hand = pid == Hand;
            }

            public int State(string key, int set = -1)
            {
                return hidstub_state(Id, key, set);
            }

            /// <summary>
            /// Sends an orientation report: the headset's ([0] 2, floats from 4) or a hand
            /// controller's ([1] 2, floats from 6, buttons at 24).
            /// </summary>
            public void Orientation(double yaw, double pitch, byte buttons = 0)
            {
                byte[] report = new byte[32];
                int at = hand ? 6 : 4;
                report[hand ? 1 : 0] = 2;
                report[24] = buttons;
                float[] q = Quaternion(yaw, pitch);
                for (int i = 0; i < 4; i++)
                    BitConverter.GetBytes(q[i]).CopyTo(report, at + 4 * i);
                hidstub_report(Id, report, report.Length);
            }

            public void Dispose()
            {
                hidstub_unplug(Id);
                SetBoardInfo.casqueIntPtr = IntPtr.Zero;
            }
        }
    }
}
