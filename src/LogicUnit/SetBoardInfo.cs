/*
 * Talks to a HID headset and up to two hand controllers through APIImport and SetStatusFunc. It
 * reads orientation reports on background threads, turns angle changes into relative mouse moves
 * through cbMouse, and switches the headset screen on or off after motion or idle time. It also
 * reads serial numbers, firmware versions and flash data, and streams a firmware file. State is
 * shared through static fields: casqueIntPtr and handIntPtr hold the open handles (IntPtr.Zero
 * means none), mMultiSrcData holds the last report, and eular holds the last angles.
 * connectToDevice1 must run before WaitThread or SetHandImu, because it creates the threads they
 * control and sets cbMouse.
 */
using SolteTra;
using SolteTra.LogicUnit;
using SolteTra.Module;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace SolteTra.LogicUnit
{
    /// <summary>
    /// Only static members, so every caller shares one set of handles, threads and angle baselines.
    /// </summary>
    public class SetBoardInfo
    {
        public delegate void DelegateCasqueMonitor();
        /// <summary>
        /// devIndex identifies which hand controller the handler is for.
        /// </summary>
        public delegate void DelegateHandMonitor(int devIndex);
        public delegate void monitorIMU();
        public delegate void callBackMouse(double d1, double d2);
        public delegate void callBackCalibration();
        /// <summary>
        /// Receives a progress fraction; writeDFUData passes 0.6 and 0.8.
        /// </summary>
        public delegate void IMUUp(float num);

        public static DelegateCasqueMonitor casqueMonitor;
        public static DelegateHandMonitor handMonitor;
        public static monitorIMU mIMU;
        /// <summary>
        /// Both IMU loops invoke this without a null check, so it must be assigned first;
        /// connectToDevice1 assigns MoveMouse.
        /// </summary>
        public static callBackMouse cbMouse;
        /// <summary>
        /// threadInvoke invokes this once per headset report while devIsCalibration is true, after
        /// it copies the four calibration bytes into calibration.
        /// </summary>
        public static callBackCalibration cbCalibration;
        /// <summary>
        /// Invoked by writeDFUData without a null check, so it must be set before a firmware write.
        /// </summary>
        public static IMUUp imuUp;
        public static bool devIsCalibration = false;//头盔处于校准状态

        /// <summary>
        /// CalcIMU sets this to true when any angle moves by more than 0.01 rad, and the
        /// Calculagraph monitor handler sets it to false; SetScreenStatus turns it into screen on
        /// or off.
        /// </summary>
        public static bool timeFlag = false;
        /// <summary>
        /// Gates mouse movement from the headset in CalcIMU; hand controller movement does not
        /// check it.
        /// </summary>
        public static bool isCMouse = false;
        public static bool isCStart = false;
        /// <summary>
        /// When true, threadInvoke calls SetScreenStatus after every parsed headset report.
        /// </summary>
        public static bool isCSleep = false;

        public static bool casqueOnline = false;
        public static bool handOnline1 = false;
        public static bool handOnline2 = false;

        public static bool isTouch = false;

        /// <summary>
        /// Last screen state sent to the headset, so SetScreenStatus sends a command only on a
        /// change; CalcIMU starts the idle timer only while it is true.
        /// </summary>
        public static bool screenStatus = true;

        /// <summary>
        /// Headset handle; IntPtr.Zero means none. threadInvoke polls every second while it is
        /// zero, and a failed read sets it back to zero.
        /// </summary>
        public static IntPtr casqueIntPtr;
        /// <summary>
        /// Hand controller slots. GetHandInfo uses slots 0 and 1 of a three-element array, HandIMU
        /// reads only slot 0, and WaitThread replaces the array with a two-element one.
        /// </summary>
        public static IntPtr[] handIntPtr = new IntPtr[3];
        /// <summary>
        /// A 64-byte report buffer that threadInvoke, HandIMU and readProcess all read into, so it
        /// holds whichever report was read last.
        /// </summary>
        static byte[] mMultiSrcData = new byte[64];

        public static List<string> handInfo1 = new List<string>();
        public static List<string> handInfo2 = new List<string>();

        /// <summary>
        /// Angles from the latest headset report: [0] goes to eular.pitch, [1] to yaw and [2] to
        /// roll.
        /// </summary>
        private static List<double> tmpEular;
        /// <summary>
        /// Angles from the latest hand report: [0] is compared with eular.roll and [1] with
        /// eular.yaw.
        /// </summary>
        private static List<double> tmpEularHand;
        public static IAP_APP devInfo;
        public static IMUData imuData;
        public static IMUData imuOldData;
        public static Calibration calibration;
        /// <summary>
        /// The baseline for the next difference. HandIMU writes roll and yaw, and CalcIMU writes
        /// all three, so whichever loop ran last sets the reference.
        /// </summary>
        public static Eular eular;

        //socket
        private static mivetorSocket listSocket;
        //线程
        public static System.Threading.Thread headsetThread;
        public static System.Threading.Thread listenThread;
        public static System.Threading.Thread handThread;

        /// <summary>
        /// 阈值
        /// </summary>
        public static double mouseSensitive = 0;

        /// <summary>
        /// One reusable element for SendInput; MoveMouse overwrites only its dx, dy and dwFlags
        /// before each call.
        /// </summary>
        private static Input[] input = new Input[1];

        /// <summary>
        /// Moves the pointer by (dx, dy) with SendInput (MOUSEEVENTF_MOVE, relative).
        /// </summary>
        private static void MoveMouse(double dx, double dy)
        {
            // The cast truncates toward zero: 2.9 becomes 2 and -0.7 becomes 0, so moves under one
            // pixel are dropped and not accumulated.
            input[0].mi.dx = (int)dx;
            input[0].mi.dy = (int)dy;
            input[0].mi.dwFlags = 0x0001;
            APIImport.SendInput(1, input, System.Runtime.InteropServices.Marshal.SizeOf(typeof(Input)));
        }

        /// <summary>
        /// Set to true only after setVD starts the external process without an exception.
        /// </summary>
        public static bool isVirtualRun = false;

        /// <summary>
        /// Reply record shared by readFlashSector and writeDFUData; both allocate its data array
        /// before use because readProcess writes 28 bytes into it.
        /// </summary>
        public static ReadCmdData mReadCmdData;

        public static string stable;
        public static string diff;

        /// <summary>
        /// 连接设备1
        /// </summary>
        public static bool connectToDevice1()
        {
            // Only the UDP listener starts here. headsetThread and handThread are created unstarted.
            // SetHandImu starts handThread on demand, and WaitThread only suspends or resumes
            // headsetThread.
            try
            {
                headsetThread = new System.Threading.Thread(new System.Threading.ThreadStart(threadInvoke));
                headsetThread.IsBackground = true;
                // Because the mouse callback is assigned here, headset or hand movement before
                // this call would invoke a null delegate.
                cbMouse = MoveMouse;

                listenThread = new System.Threading.Thread(new System.Threading.ThreadStart(ListenInfo));
                listenThread.IsBackground = true;
                // The socket is bound on the new thread, so a Bind failure does not reach the
                // catch below.
                listenThread.Start();

                handThread = new System.Threading.Thread(new System.Threading.ThreadStart(HandIMU));
                handThread.IsBackground = true;
                return true;
            }
            catch
            {
                // Covers only thread creation and start; errors inside the started threads are not
                // caught here.
                return false;
            }
        }

        public static bool setVD()
        {
            // Opened only to test whether the headset is present; the handle is set back to zero
            // right after.
            casqueIntPtr = APIImport.hidOpen(0x2D28, 0x8820, null);
            if (casqueIntPtr == IntPtr.Zero)
            {
                MivetorMessageBox.Show("提示信息", "未检测到您的设备，请检查连接。");
                return false;
            }
            else
            {
                casqueIntPtr = IntPtr.Zero;
            }

            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo p1 = new System.Diagnostics.ProcessStartInfo();
                p1.FileName = "DesktopDuplication.exe";
                // The executable is looked for in the DX subfolder of the application base
                // directory.
                p1.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory + "DX";
                p.StartInfo = p1;
                p.Start();
                isVirtualRun = true;
                return true;
            }
            catch
            {
                // Reached when the process cannot be started, so isVirtualRun stays as it was.
                return false;
            }
        }

        /// <summary>
        /// Answers a "4:2" datagram on loopback UDP port 4162 with mivetorSocket.screenShape and
        /// ignores any other payload. The loop never exits, so listenThread is a background thread
        /// that does not keep the process alive.
        /// </summary>
        public static void ListenInfo()
        {
            IPEndPoint ipe = new IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), 4162);
            System.Net.Sockets.Socket socket1 = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            socket1.Bind(ipe);

            byte[] buffer = new byte[1024];
            while (true)
            {
                // Receive blocks until a datagram arrives, which is why this runs on its own
                // background thread.
                int get = socket1.Receive(buffer);
                string str = Encoding.Default.GetString(buffer, 0, get);
                // Only an exact match counts; for example "4:2\n" with a trailing newline is
                // ignored.
                if (str == "4:2")
                {
                    // The reply goes out through mivetorSocket.Send, not back through socket1.
                    mivetorSocket.Send(mivetorSocket.screenShape);
                }
            }
        }

        /// <summary>
        /// 线程开始
        /// </summary>
        /// <param name="command">40:睡眠  41:启动</param>
        public static void WaitThread(int command)
        {
            // ThreadState is compared for equality, so nothing happens when extra flags are set,
            // for example while headsetThread sleeps and WaitSleepJoin is added.
            if (command == 41 && headsetThread.ThreadState == (ThreadState.Background | ThreadState.Suspended))
            {
                // Returns at once, so a resume never falls through to the suspend check.
                headsetThread.Resume();
                return;
            }
            if (command == 40 && headsetThread.ThreadState == ThreadState.Background)
            {
                headsetThread.Suspend();
                // After suspending, both handles are dropped; SetHandImu or GetHandInfo reopen
                // hand controllers later.
                casqueIntPtr = IntPtr.Zero;
                handIntPtr = new IntPtr[2];
            }
        }

        /// <summary>
        /// 获取头盔硬件信息
        /// </summary>
        public static List<string> HMDInfo = new List<string>();
        /// <summary>
        /// Returns null when no headset opens. Otherwise it returns the shared HMDInfo list as
        /// [PSN, firmware version]; it is cleared and refilled on each call, so earlier callers see
        /// the new contents.
        /// </summary>
        public static List<string> GetHMDInfo()
        {
            APIImport.hidInit();
            casqueIntPtr = APIImport.hidOpen(0x2D28, 0x8820, null);

            if (casqueIntPtr == IntPtr.Zero)
            {
                return null;
            }

            //读取device sn
            int i = 0;
            // Tries the command up to five times and carries on even if every attempt fails.
            for (; i < 5; i++)
            {
                if (SetStatusFunc.setHMDState(casqueIntPtr, 0x89, 0))
                    break;
            }

            string APP_PSN = GetPSN();

            HMDInfo.Clear();
            HMDInfo.Add(APP_PSN);

            #region 隐藏硬件ID
            // Fills devInfo.APP_Version, which is added next; devInfo is not reset here.
            GetHardwareSN();

            //读取固件版本
            HMDInfo.Add(devInfo.APP_Version);
            #endregion
            //关闭连接
            SetStatusFunc.setHMDState(casqueIntPtr, 0x89, 1);
            // The handle is only cleared, so the headset reader thread sees no device until
            // something opens it again.
            casqueIntPtr = IntPtr.Zero;

            return HMDInfo;
        }

        /// <summary>
        /// Fills handInfo1 and handInfo2 with [serial, firmware] pairs for up to two controllers.
        /// Any exception is swallowed, which can leave the lists partly filled.
        /// </summary>
        public static void GetHandInfo()
        {
            handInfo1.Clear();
            handInfo2.Clear();
            try
            {
                // A fresh three-slot array; hidOpenEx is asked for at most three handles and only
                // runs when hidInit returns 0.
                handIntPtr = new IntPtr[3];
                if (APIImport.hidInit() == 0)
                {
                    APIImport.hidOpenEx(0x2D28, 0x9920, handIntPtr, 3);
                }

                // Only a handle whose decimal text has at least eight digits is passed to
                // getDeviceEx and replaced by its result.
                if (handIntPtr[1] != IntPtr.Zero && handIntPtr[1].ToString().Length >= 8)
                    handIntPtr[1] = APIImport.getDeviceEx(handIntPtr[1]);

                if (handIntPtr[0] != IntPtr.Zero && handIntPtr[0].ToString().Length >= 8)
                    handIntPtr[0] = APIImport.getDeviceEx(handIntPtr[0]);

                // Slot 1 is handled first, so its data goes into handInfo1.
                if (handIntPtr[1] != IntPtr.Zero)
                {
                    SetStatusFunc.setHandstate(handIntPtr[1], 0x88, 0, 0);//CMD_OPEN_IAP
                    int data_size = 0;
                    int i = 0;
                    byte[] readIAPbuffer = new byte[32];
                    // Drains pending reports until a read returns 0 or less, stopping after 201
                    // reads at most (2 ms timeout each).
                    do
                    {
                        if (i++ > 200) break;
                        data_size = APIImport.hidReadTimeout(handIntPtr[1], readIAPbuffer, readIAPbuffer.Length, 2);
                    } while (data_size > 0);

                    handInfo1.Add(GetHandSN(handIntPtr[1]));
                    Thread.Sleep(50);
                    handInfo1.Add(GetFirmWareVersion(handIntPtr[1]));

                    // An empty serial clears the entry, so handInfo1 ends up empty for this
                    // controller.
                    if (handInfo1[0] == string.Empty || handInfo1[1] == null)
                    {
                        handInfo1.Clear();
                    }
                    SetStatusFunc.setHandstate(handIntPtr[1], 2, 1, 0);
                }

                if (handIntPtr[0] != IntPtr.Zero)
                {
                    byte[] readIAPbuffer = new byte[32];
                    APIImport.hidReadTimeout(handIntPtr[0], readIAPbuffer, readIAPbuffer.Length, 2);
                    SetStatusFunc.setHandstate(handIntPtr[0], 0x88, 0, 0);//CMD_OPEN_IAP

                    int data_size = 0;
                    int i = 0;
                    do
                    {
                        if (i++ > 200) break;
                        data_size = APIImport.hidReadTimeout(handIntPtr[0], readIAPbuffer, readIAPbuffer.Length, 2);
                    } while (data_size > 0);

                    // When slot 1 produced a full pair, slot 0 goes into handInfo2. Otherwise its
                    // pair goes into handInfo1, so a single controller always reports through
                    // handInfo1.
                    if (handInfo1.Count >= 2)
                    {
                        handInfo2.Add(GetHandSN(handIntPtr[0]));
                        Thread.Sleep(50);
                        handInfo2.Add(GetFirmWareVersion(handIntPtr[0]));

                        if (handInfo2[0] == string.Empty || handInfo2[1] == null)
                        {
                            handInfo2.Clear();
                        }
                    }
                    else
                    {
                        handInfo1.Add(GetHandSN(handIntPtr[0]));
                        Thread.Sleep(50);
                        // Unlike the other branches, this pair is kept even when the serial is
                        // empty.
                        handInfo1.Add(GetFirmWareVersion(handIntPtr[0]));
                    }
                    SetStatusFunc.setHandstate(handIntPtr[0], 2, 1, 0);
                }
                // Handles are only cleared, not closed; later calls open them again.
                handIntPtr[0] = IntPtr.Zero;
                handIntPtr[1] = IntPtr.Zero;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Up to 10 attempts of about 510 ms each, so one controller can take about 5 seconds. NUL
        /// characters are removed before the check, and the result may be empty.
        /// </summary>
        public static string GetHandSN(IntPtr hand)
        {
            int j = 0;
            string serialNumber = string.Empty;
            while (j++ < 10)
            {
                Thread.Sleep(10);
                SetStatusFunc.setHandstate(hand, 0x91, 1, 14);
                Thread.Sleep(500);
                serialNumber = SetStatusFunc.ReadBoardData(hand, 0x91, 14);
                serialNumber = serialNumber.Replace("\0", "");
                if (!string.IsNullOrWhiteSpace(serialNumber))
                    break;
            }
            return serialNumber.Trim();
        }

        /// <summary>
        /// 获取固件版本
        /// </summary>
        /// <param name="hand"></param>
        /// <returns></returns>
        public static string GetFirmWareVersion(IntPtr hand)
        {
            // Up to 10 attempts of about 20 ms each. The check runs before Trim, so a
            // whitespace-only reply ends the loop and is returned as an empty string.
            int j = 0;
            string FirmWareVersion = string.Empty;
            while (j++ < 10)
            {
                SetStatusFunc.setHandstate(hand, 0x89, 1, 6);
                Thread.Sleep(20);
                FirmWareVersion = SetStatusFunc.ReadBoardData(hand, 0x89, 6);
                if (FirmWareVersion != string.Empty)
                    break;
            }
            return FirmWareVersion.Trim();
        }

        /// <summary>
        /// true opens the first hand controller into slot 0 and starts or resumes handThread;
        /// false suspends handThread and zeroes both slots. The state checks are exact matches, as
        /// in WaitThread.
        /// </summary>
        public static void SetHandImu(bool isHandRun)
        {
            if (isHandRun)
            {
                if (APIImport.hidInit() == 0)
                {
                    // If hidInit does not return 0, slot 0 keeps its previous value, which may be
                    // zero; HandIMU then returns at once.
                    handIntPtr[0] = APIImport.hidOpen(0x2D28, 0x9920, null);
                }
                // A Thread object starts only once. After HandIMU returns (no handle or a failed
                // read), handThread is stopped, so a new unstarted handThread takes its place.
                if ((handThread.ThreadState & ThreadState.Stopped) != 0)
                {
                    handThread = new System.Threading.Thread(new System.Threading.ThreadStart(HandIMU));
                    handThread.IsBackground = true;
                }
                if (handThread.ThreadState == (ThreadState.Background | ThreadState.Unstarted))
                {
                    // The state is read again after Start, so a thread started here no longer
                    // matches the Suspended check below.
                    handThread.Start();
                }
                if (handThread.ThreadState == (ThreadState.Background | ThreadState.Suspended))
                {
                    handThread.Resume();
                    return;
                }
            }
            else
            {
                if (handThread.ThreadState == ThreadState.Background)
                {
                    // Suspends only when the state is exactly Background (running); a thread
                    // blocked in a read has extra flags and is left running.
                    handThread.Suspend();
                }
                handIntPtr[0] = IntPtr.Zero;
                handIntPtr[1] = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads slot-0 reports until the handle is zero or a read returns 0 or less. Each report
        /// turns buttons into key and mouse events and turns tilt into mouse moves. Returning stops
        /// the thread for good, which SetHandImu handles by creating a new one.
        /// </summary>
        private static void HandIMU()
        {
            BitArray buttons;
            BitArray lastButtons = new BitArray(8);
            int nLength = 1;

            if (handIntPtr[0] == IntPtr.Zero)
                return;

            while (true)
            {
                if (handIntPtr[0] == IntPtr.Zero)
                    return;

                // Uses the shared mMultiSrcData buffer and writes the shared imuData, the same
                // ones the headset thread uses.
                nLength = APIImport.hidRead(handIntPtr[0], mMultiSrcData, mMultiSrcData.Length);
                if (nLength <= 0) break;

                // Only reports whose second byte is 2 are parsed; others are read and skipped.
                if (mMultiSrcData[1] == 2)
                {
                    // Four floats at offsets 6, 10, 14 and 18, decoded in machine byte order by
                    // BitConverter and rounded to 5 decimals.
                    imuData.Quaternion_w = Math.Round(BitConverter.ToSingle(mMultiSrcData, 6), 5);
                    imuData.Quaternion_x = Math.Round(BitConverter.ToSingle(mMultiSrcData, 10), 5);
                    imuData.Quaternion_y = Math.Round(System.BitConverter.ToSingle(mMultiSrcData, 14), 5);
                    imuData.Quaternion_z = Math.Round(BitConverter.ToSingle(mMultiSrcData, 18), 5);

                    tmpEularHand = new List<double>();
                    // Math.Atan and not Atan2, so results stay in (-π/2, π/2); the identity
                    // quaternion (w = 1) gives 0/1, which is 0.
                    tmpEularHand.Add(Math.Atan(2 * (imuData.Quaternion_w * imuData.Quaternion_z + imuData.Quaternion_x * imuData.Quaternion_y) / (1 - 2 * (Math.Pow(imuData.Quaternion_y, 2) + Math.Pow(imuData.Quaternion_z, 2)))));
                    tmpEularHand.Add(Math.Atan(2 * (imuData.Quaternion_w * imuData.Quaternion_x + imuData.Quaternion_y * imuData.Quaternion_z) / (1 - 2 * (Math.Pow(imuData.Quaternion_x, 2) + Math.Pow(imuData.Quaternion_y, 2)))));

                    // BitArray index 0 is the least significant bit of byte 24.
                    buttons = new BitArray(new byte[] { mMultiSrcData[24] });
                    //bit0
                    if (lastButtons[0] != buttons[0])
                    {
                        // PostMessage with 0x100 (WM_KEYDOWN) or 0x101 (WM_KEYUP) to the
                        // foreground window, sent only when the bit changes, so a held button
                        // gives one down and one up.
                        if (buttons[0])
                            APIImport.PostMessage(APIImport.GetForegroundWindow(), 0x100, 68, 0);
                        else
                            APIImport.PostMessage(APIImport.GetForegroundWindow(), 0x101, 68, 0);

                    }
                    //bit1
                    if (lastButtons[1] != buttons[1])
                    {
                        if (buttons[1])
                            APIImport.PostMessage(APIImport.GetForegroundWindow(), 0x100, 65, 0);
                        else
                            APIImport.PostMessage(APIImport.GetForegroundWindow(), 0x101, 65, 0);
                    }
                    //bit2
                    if (lastButtons[2] != buttons[2])
                    {
                        if (buttons[2])
                            APIImport.PostMessage(APIImport.GetForegroundWindow(), 0x100, 83, 0);
                        else
                            APIImport.PostMessage(APIImport.GetForegroundWindow(), 0x101, 83, 0);
                    }

                    //bit3
                    if (lastButtons[3] != buttons[3])
                    {
                        if (buttons[3])
                            APIImport.PostMessage(APIImport.GetForegroundWindow(), 0x100, 87, 0);
                        else
                            APIImport.PostMessage(APIImport.GetForegroundWindow(), 0x101, 87, 0);
                    }

                    //bit4
                    if (lastButtons[4] != buttons[4])
                    {
                        if (buttons[4])
                        {
                            Console.WriteLine("ML DOWN");
                            // mouse_event 0x0002 is a left-button down and 0x0004 a left-button
                            // up, at the current pointer position.
                            APIImport.mouse_event(0x0002, 0, 0, 0, 0);
                        }
                        else
                        {
                            Console.WriteLine("ML UP");
                            APIImport.mouse_event(0x0004, 0, 0, 0, 0);
                        }
                    }
                    // lastButtons starts all false, so buttons already down in the first report
                    // produce down events.
                    lastButtons = buttons;

                    // A move is sent only while |angle 0| is below 1.4 rad. The baseline below is
                    // updated anyway, so the next in-range report moves only by its change from an
                    // out-of-range one.
                    if (Math.Abs(tmpEularHand[0]) < 1.4)
                    {
                        //设置一个阈值
                        tempX = tmpEularHand[0] - eular.roll;
                        tempY = tmpEularHand[1] - eular.yaw;

                        if (!double.IsNaN(tempX) && !double.IsNaN(tempY))
                        {
                            // For example, a roll change of 0.02 rad with mouseSensitive 500 gives
                            // dx 10.
                            cbMouse(tempX * mouseSensitive, tempY * mouseSensitive);
                        }
                    }
                    eular.roll = tmpEularHand[0];
                    eular.yaw = tmpEularHand[1];
                }
            }
        }

        /// <summary>
        /// Loop of the headset reader thread; it never exits, and it idles while no handle is open.
        /// </summary>
        private static void threadInvoke()
        {
            int bytesRead = 1;

            while (true)
            {
                if (casqueIntPtr == IntPtr.Zero)
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                mMultiSrcData[0] = 1;
                mMultiSrcData[1] = 2;
                // A zero or negative result drops the handle and sends the loop back to the
                // one-second polling.
                bytesRead = APIImport.hidRead(casqueIntPtr, mMultiSrcData, mMultiSrcData.Length);
                if (bytesRead > 0)
                {
                    // Only reports whose first byte is 2 are parsed; the floats sit at offsets 4,
                    // 8, 12 and 16, two bytes earlier than in the hand report.
                    if (mMultiSrcData[0] == 2)
                    {
                        imuData.Quaternion_w = Math.Round(BitConverter.ToSingle(mMultiSrcData, 4), 5);
                        imuData.Quaternion_x = Math.Round(BitConverter.ToSingle(mMultiSrcData, 8), 5);
                        imuData.Quaternion_y = Math.Round(System.BitConverter.ToSingle(mMultiSrcData, 12), 5);
                        imuData.Quaternion_z = Math.Round(BitConverter.ToSingle(mMultiSrcData, 16), 5);

                        if (devIsCalibration)
                        {
                            // Bytes 20–23 are copied only during calibration; outside it they are
                            // ignored.
                            calibration.Accuracy_State = mMultiSrcData[20];
                            calibration.Calibration_State = mMultiSrcData[21];
                            calibration.Calibration_Sensor = mMultiSrcData[22];
                            calibration.Calibration_RemainSecond = mMultiSrcData[23];
                            cbCalibration();
                        }
                        CalcIMU(imuData);
                        if (isCSleep)
                        {
                            // Runs after CalcIMU, so it sees the timeFlag from this report.
                            SetScreenStatus();
                        }
                    }
                }
                else
                {
                    casqueIntPtr = IntPtr.Zero;
                }
            }
        }

        private static double tempX, tempY;

        static Calculagraph.monitorValue n = null;
        /// <summary>
        /// Converts the quaternion into three angles, sends yaw and pitch changes to cbMouse when
        /// isCMouse is set, and drives the idle timer. It always returns true.
        /// </summary>
        private static bool CalcIMU(IMUData imu)
        {
            tmpEular = new List<double>();
            // Math.Asin returns NaN when rounding pushes its argument outside [-1, 1]; the NaN
            // check below then skips the move.
            tmpEular.Add(Math.Asin(2 * (imu.Quaternion_w * imu.Quaternion_y - imu.Quaternion_z * imu.Quaternion_x)));
            tmpEular.Add(Math.Atan(2 * (imu.Quaternion_w * imu.Quaternion_z + imu.Quaternion_x * imu.Quaternion_y) / (1 - 2 * (Math.Pow(imu.Quaternion_y, 2) + Math.Pow(imu.Quaternion_z, 2)))));
            tmpEular.Add(Math.Atan(2 * (imu.Quaternion_w * imu.Quaternion_x + imu.Quaternion_y * imu.Quaternion_z) / (1 - 2 * (Math.Pow(imu.Quaternion_x, 2) + Math.Pow(imu.Quaternion_y, 2)))));

            // For example, yaw going from 0.10 to 0.13 with mouseSensitive 300 gives tempX 0.03
            // and a 9-pixel move.
            tempX = tmpEular[1] - eular.yaw;
            tempY = tmpEular[0] - eular.pitch;

            if (isCMouse && !double.IsNaN(tempX) && !double.IsNaN(tempY))
            {
                cbMouse(tempX * mouseSensitive, tempY * mouseSensitive);
            }
            // Comparisons with NaN are false, so a NaN angle never counts as motion.
            if (Math.Abs(eular.roll - tmpEular[2]) > 0.01 || Math.Abs(eular.pitch - tmpEular[0]) > 0.01 || Math.Abs(eular.yaw - tmpEular[1]) > 0.01)
            {
                timeFlag = true;

                if (Calculagraph.isRun)
                    Calculagraph.stop();
            }
            else if (screenStatus && !Calculagraph.isRun)
            {
                // The handler clears timeFlag when Calculagraph invokes monitor, and
                // SetScreenStatus then turns the screen off on the next report.
                Calculagraph.monitor += () => { timeFlag = false; };
                Calculagraph.begin();
            }
            // The baseline is updated on every report, so each mouse move reflects only the change
            // since the previous report.
            eular.pitch = tmpEular[0];
            eular.yaw = tmpEular[1];
            eular.roll = tmpEular[2];

            return true;
        }

        /// <summary>
        /// Turns the screen on once motion is seen and off once timeFlag is cleared. The
        /// screenStatus check makes each state send only one command.
        /// </summary>
        private static void SetScreenStatus()
        {
            if (timeFlag)
            {
                if (!screenStatus)
                {
                    SetStatusFunc.setHMDState(casqueIntPtr, 0x95, 1);   //0x95      打开屏幕
                    screenStatus = true;
                }
            }
            else //timeflag false
            {
                if (screenStatus)  //true
                {
                    SetStatusFunc.setHMDState(casqueIntPtr, 0x95, 0);    //0x95     关闭屏幕
                    screenStatus = false;
                }
            }
        }

        /// <summary>
        /// 获取硬件信息  readHarewareID
        /// </summary>
        public static void GetHardwareSN()
        {
            byte[] tmpBuffer = new byte[32];

            int ret = 0;
            byte CMDID = 5;///读取硬件信息CMD
            byte CMDIDFactor = 1;
            byte i = 0;
            byte j = 0;
            // Up to 10 command rounds; each waits through up to 10 reads with a 3 ms timeout for a
            // reply whose byte 2 equals CMDID.
            while (i < 10)
            {
                i++;
                SetStatusFunc.setHMDState(casqueIntPtr, CMDID, CMDIDFactor);
                Thread.Sleep(5);
                j = 0;
                while (j < 10)
                {
                    ret = APIImport.hidReadTimeout(casqueIntPtr, tmpBuffer, tmpBuffer.Length, 3);
                    //读到CMD且不是空指令
                    if (ret > 0 && tmpBuffer[2] == CMDID)
                    {
                        break;
                    }
                    j++;
                }
                // Called even when no matching reply arrived; GetDeviceInfo checks the bytes
                // itself.
                GetDeviceInfo(tmpBuffer);

                // devInfo persists across calls, so a version stored earlier also ends the loop
                // after the first round.
                if (!string.IsNullOrEmpty(devInfo.APP_Version))
                    return;
            }
        }

        /// <summary>
        /// 从返回的数据中获取固件版本
        /// </summary>
        /// <param name="byteDev">数据包</param>
        private static void GetDeviceInfo(byte[] byteDev)
        {
            //有效字节
            if (byteDev[2] == 5 && byteDev[4] == 0x21)
            {
                // Copies up to 24 bytes from offset 8 and stops at the first zero; the untouched
                // rest stays zero, and the Replace removes it.
                byte[] versionBytes = new byte[24];
                //APP_VERSION
                for (int i = 0; i < 24; i++)
                {
                    if (byteDev[8 + i] == 0) break;
                    versionBytes[i] = byteDev[8 + i];
                }
                devInfo.APP_Version = System.Text.Encoding.Default.GetString(versionBytes).Replace("\0", "");
            }
        }

        /// <summary>
        /// 读取硬盘序列号
        /// </summary>
        /// <returns></returns>
        private static string GetPSN()
        {
            string tmpPSN = string.Empty;
            int ret = 0;
            int s = 0, j = 0;
            byte address = 0;
            byte[] tmpBuffer;
            byte[] tmpData = new byte[64];

            StringBuilder sb = new StringBuilder();
            // Starting at 5 just enters the loop, which drains reads until one returns 0 or less.
            j = 5;
            //清空所有读缓冲区
            while (j > 0)
            {
                j = APIImport.hidReadTimeout(casqueIntPtr, tmpData, tmpData.Length, 1);
            }
            s = 0;
            // Two chunks of 24 bytes, at addresses 0 and 24; the loop ends when the address
            // reaches 48.
            while (address < 48)
            {
                tmpBuffer = new byte[24];

                // Up to 6 requests per chunk, each followed by up to 6 reads; setting s to 50 ends
                // the for loop once a reply with byte 2 equal to 0x92 arrives.
                for (s = 0; s < 6; s++)
                {
                    j = 0;
                    SetStatusFunc.setHMDSN(casqueIntPtr, 0x92, 1, address);
                    Thread.Sleep(10);

                    while (j < 6)
                    {
                        ret = APIImport.hidReadTimeout(casqueIntPtr, tmpData, tmpData.Length, 1);
                        //读到CMD且不是空指令
                        if (ret > 0 && tmpData[2] == 0x92)
                        {
                            s = 50;
                            break;
                        }
                        j++;
                    }
                }

                // Takes 24 bytes from offset 8; bytes equal to 0xff are skipped and stay zero.
                // Without a matching reply, tmpData still holds the last bytes read.
                for (int k = 0; k < 24; k++)
                {
                    if (tmpData[8 + k] != 0xff)
                    {
                        tmpBuffer[k] = tmpData[8 + k];
                    }
                }

                // A chunk identical to the one before is not appended again.
                if (tmpPSN != System.Text.Encoding.Default.GetString(tmpBuffer))
                {
                    tmpPSN = System.Text.Encoding.Default.GetString(tmpBuffer);
                    sb.Append(tmpPSN);
                }

                address += 24;
            }

            string psnstr = sb.Replace("\0", "").ToString();
            // Returns the text between the first and second dash, so "AB-123-X" gives "123".
            if (psnstr.Contains('-'))
            {
                return psnstr.Split('-')[1];
            }
            return psnstr;
        }
        /// <summary>
        /// Returns -1 with no headset. Otherwise it returns the read result: on success it copies
        /// header bytes 0–3 and data bytes 4–31 into rcmd, and on 0 or less it zero-fills rcmd so
        /// callers see getDataCmdID 0. rcmd.data must hold at least 28 bytes.
        /// </summary>
        public static int readProcess(ref ReadCmdData rcmd) {
            if (casqueIntPtr == IntPtr.Zero) {
                return (-1);
            }
            int bytesRead = APIImport.hidReadTimeout(casqueIntPtr, mMultiSrcData, mMultiSrcData.Length, 1);
            if (bytesRead > 0) {
                rcmd.ReadCmdID = mMultiSrcData[0];
                rcmd.ReadStepCount = mMultiSrcData[1];
                rcmd.getDataCmdID = mMultiSrcData[2];
                rcmd.reserveByte1 = mMultiSrcData[3];
                for (int i = 0; i < 28; i++) {
                    rcmd.data[i] = mMultiSrcData[4 + i];
                }
            } else {
                rcmd.ReadCmdID = 0;
                rcmd.ReadStepCount = 0;
                rcmd.getDataCmdID = 0;
                rcmd.reserveByte1 = 0;
                for (int i = 0; i < 28; i++) {
                    rcmd.data[i] = 0;
                }
            }
            return (bytesRead);
        }

        /// <summary>
        /// Packs 4 header bytes and 28 data bytes into one 32-byte report. Any hidWrite result of 0
        /// or more counts as success.
        /// </summary>
        public static bool writeProcess(WriteCmdData wcmd) {
            if (casqueIntPtr == IntPtr.Zero) {
                return (false);
            }
            byte[] cmdData = new byte[32];

            cmdData[0] = wcmd.writeCmdID;
            cmdData[1] = wcmd.getDataCmdID;
            cmdData[2] = wcmd.reserveByte1;
            cmdData[3] = wcmd.reserveByte2;
            for (int i = 0; i < 28; i++) {
                cmdData[4 + i] = wcmd.data[i];
            }
            int data_size = APIImport.hidWrite(casqueIntPtr, cmdData, cmdData.Length);
            if (data_size > -1) {
                return (true);
            } else {
                return (false);
            }
        }


        /// <summary>
        /// 挂起
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static bool setHW(byte status)
        {
            casqueIntPtr = APIImport.hidOpen(0x2D28, 0x8820, null);
            if (casqueIntPtr == IntPtr.Zero)
                return false;

            if (status == 1)
            {
                SetStatusFunc.setHMDState(casqueIntPtr, 0x8a, 1);
                if (getHWStatus() == 1)
                    return true;
                else
                    return false;
            }
            else
            {
                SetStatusFunc.setHMDState(casqueIntPtr, 0x8a, 0);
                if (getHWStatus() == 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Needs casqueIntPtr open. It drains reads, queries with 0x4a and returns byte 4 of the
        /// next read; if that read gets nothing, byte 4 is whatever the buffer held before.
        /// </summary>
        public static byte getHWStatus()
        {
            SetStatusFunc.setHMDState(casqueIntPtr, 0x89, 0);

            byte[] tmpBuffer = new byte[32];
            int ret = 0;
            int n = 0;
            do
            {
                // The loop stops only when a read returns exactly 0 or after 201 reads; negative
                // results keep it going.
                if (n++ > 200)
                    break;
                ret = APIImport.hidReadTimeout(casqueIntPtr, tmpBuffer, tmpBuffer.Length, 1);
            } while (ret != 0);

            SetStatusFunc.setHMDState(casqueIntPtr, 0x4a, 0);
            APIImport.hidReadTimeout(casqueIntPtr, tmpBuffer, tmpBuffer.Length, 1);
            SetStatusFunc.setHMDState(casqueIntPtr, 0x89, 1);
            casqueIntPtr = IntPtr.Zero;
            return tmpBuffer[4];
        }

        /// <summary>
        /// Reads readLength bytes of sector 1 in 24-byte pieces; 50 bytes become 24, 24 and 2. It
        /// returns 1 above 16384, the first non-zero status from readFlashSector, or 0. data must
        /// hold readLength bytes, and a length of 0 returns 0 at once.
        /// </summary>
        public static byte readSNCodeData(ref byte[] data, UInt16 readLength) {
            byte returnValue = 0;

            if (readLength > 16384) {
                returnValue = 1;//data buffer overflow
                return returnValue;
            }

            UInt16 readAddress = 0;
            byte[] readData = new byte[24];

            while (readAddress < readLength) {
                if (readLength - readAddress >= 24) {
                    returnValue = readFlashSector(1, readAddress, ref readData, 24);
                    if (returnValue > 0) {
                        return returnValue;
                    }
                    for (int i = 0; i < 24; i++) {
                        data[readAddress + i] = readData[i];
                    }
                    readAddress += 24;
                } else {
                    UInt16 lastReadLength = (UInt16)(readLength - readAddress);
                    // The final short piece is always under 24 bytes, so the byte cast keeps its
                    // value.
                    returnValue = readFlashSector(1, readAddress, ref readData, (byte)lastReadLength);
                    if (returnValue > 0) {
                        return returnValue;
                    }
                    for (int i = 0; i < lastReadLength; i++) {
                        data[readAddress + i] = readData[i];
                    }
                    readAddress += lastReadLength;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// 读取扇区数据
        /// </summary>
        /// <param name="sector">0/1</param>
        /// <param name="address">0-（2^16-1）</param>
        /// <param name="data">数据返回</param>
        /// <param name="readLength">可读取数据长度</param>
        /// <returns></returns>
        public static byte readFlashSector(byte sector, UInt16 address, ref byte[] data, byte readLength)
        {
            int ret = 0;
            mReadCmdData.data = new byte[28];
            WriteCmdData wcmd;
            wcmd.data = new byte[28];
            wcmd.writeCmdID = 0x81;//129
            wcmd.getDataCmdID = 0x92;//146
            wcmd.reserveByte1 = 0;
            wcmd.reserveByte2 = 0;
            wcmd.data[0] = sector;
            wcmd.data[1] = readLength;
            // Address split low byte first: 300 gives data[2] = 44 and data[3] = 1.
            wcmd.data[2] = (byte)(address % 256);
            wcmd.data[3] = (byte)(address / 256);
            // Drains pending reports so a stale reply is not taken as the answer.
            ret = readProcess(ref mReadCmdData);
            while (ret > 0) {
                ret = readProcess(ref mReadCmdData);
            }
            writeProcess(wcmd);
            mReadCmdData.getDataCmdID = 0;
            System.Threading.Thread.Sleep(10);
            ret = readProcess(ref mReadCmdData);
            int trycount = 0;
            // Resends up to 7 times at 10 ms intervals. If none answers with 0x92, the copy below
            // takes whatever the last reply (or zero-fill) held.
            while (mReadCmdData.getDataCmdID != 0x92) {
                writeProcess(wcmd);
                System.Threading.Thread.Sleep(10);
                ret = readProcess(ref mReadCmdData);
                trycount++;
                if (trycount >= 7) {
                    break;  //Timeout communication
                }
            }
            for (int i = 0; i < readLength; i++) {
                data[i] = mReadCmdData.data[4 + i];
            }
            return mReadCmdData.data[1];
        }

        /// <summary>
        /// Sends the firmware file in three stages: start (0x8c with data[0] 1), format (data[0]
        /// 0), then one text line per report as 0xa1. Returns false if formatting reports 3 or the
        /// device is lost (a read fails).
        /// imuUp gets 0.6 after formatting and 0.8 once the lines are sent.
        /// </summary>
        public static bool writeDFUData(string filePath) {
            // The same 0x89/0 command is sent again at the end.
            SetStatusFunc.setHMDState(casqueIntPtr, 0x89, 0);

            int ret = 0, trycount;
            mReadCmdData.data = new byte[28];
            WriteCmdData wcmd;
            wcmd.data = new byte[28];
            wcmd.writeCmdID = 0x81;
            wcmd.getDataCmdID = 0x8c;
            wcmd.reserveByte1 = 0;
            wcmd.reserveByte2 = 0;
            wcmd.data[0] = 1;//start data
            writeProcess(wcmd);
            Thread.Sleep(1);
            mReadCmdData.getDataCmdID = 0;
            ret = readProcess(ref mReadCmdData);
            // Repeats start until a reply has a non-zero data[0]; 2 also ends it. This wait has no
            // retry count; only a lost device ends it with false.
            while (ret < 1 || mReadCmdData.data[0] == 0) {
                writeProcess(wcmd);
                Thread.Sleep(1);
                ret = readProcess(ref mReadCmdData);
                if (ret < 0) {
                    return false;
                }
                if (mReadCmdData.data[0] == 2) {
                    break;
                }
            }//start data ack
            wcmd.data[0] = 0; //format data
            writeProcess(wcmd);
            Thread.Sleep(1);
            ret = readProcess(ref mReadCmdData);

            // 4 means formatting finished and 3 means it failed; any other value resends and keeps
            // waiting, unless the device is lost.
            while (true) {//wait format over
                writeProcess(wcmd);
                Thread.Sleep(1);
                ret = readProcess(ref mReadCmdData);
                if (ret < 0) {
                    return false;
                }
                if (mReadCmdData.data[0] != 4) {
                    if (mReadCmdData.data[0] != 3) {
                        continue;
                    }
                    return false;
                }
                break;
            }

            imuUp(0.6f);

            //start format resource data
            FileStream fsRead = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fsRead);

            string tmpStr = "";

            wcmd.writeCmdID = 0x81;
            wcmd.getDataCmdID = 0xa1;
            wcmd.reserveByte1 = 0;
            wcmd.reserveByte2 = 0;
            trycount = 0;
            while (!sr.EndOfStream) {
                // If the ack wait gives up, trycount is 21, so the same line is sent again instead
                // of reading a new one.
                if (trycount < 20) {
                    tmpStr = sr.ReadLine();
                }

                byte temp, ch;
                // The first character is skipped, and the rest is read as pairs of uppercase hex
                // digits; lowercase letters give wrong values.
                byte[] data = System.Text.Encoding.ASCII.GetBytes(tmpStr);
                int i = 1;
                while (i < data.Length) {
                    temp = data[i++];

                    if (temp >= '0' && temp <= '9') {
                        temp -= (byte)'0';
                    } else {
                        temp = (byte)(temp - 'A' + 10);
                    }

                    ch = data[i++];

                    if (ch >= '0' && ch <= '9') {
                        ch -= (byte)'0';
                    } else {
                        ch = (byte)(ch - 'A' + 10);
                    }

                    // After the pair at chars 1–2, i is 3, so 3/2-1 = 0 and the byte goes to
                    // data[4]; byte n of the line lands in data[4+n]. Bytes past a shorter line
                    // keep values from the previous line.
                    wcmd.data[(i / 2 - 1) + 4] = (byte)(temp * 16 + ch);
                }
                writeProcess(wcmd);
                // When decoded byte 3 of the line is 5, the line is sent and sending stops without
                // waiting for an ack.
                if (wcmd.data[7] == 5) {
                    break;
                }
                mReadCmdData.getDataCmdID = 0;
                Thread.Sleep(1);
                ret = readProcess(ref mReadCmdData);
                trycount = 0;
                // Waits for a reply with id 0x04, resending up to 20 times.
                while (mReadCmdData.getDataCmdID != 0x04) {
                    if (trycount++ >= 20) {
                        break;
                    }
                    writeProcess(wcmd);
                    Thread.Sleep(1);
                    ret = readProcess(ref mReadCmdData);
                }
                // Only a negative read result fails the write; an ack timeout moves on.
                if (ret < 0) {
                    sr.Close();
                    return false;
                }
            }
            imuUp(0.8f);

            fsRead.Close();
            sr.Close();
            SetStatusFunc.setHMDState(casqueIntPtr, 0x89, 0);
            return true;
        }
    }
}
