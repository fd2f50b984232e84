/*
 * Drives SetBoardInfo's headset and hand-controller read threads through Rig's simulated devices
 * and checks what they produce in Rig's call record. Each headset test opens a device, starts or
 * resumes headsetThread, reopens its handle and sets the flags it needs. Each one ends with
 * WaitThread(40), so the next test finds the thread suspended. Orientation changes become pointer
 * moves scaled by mouseSensitive, stillness toggles the screen state, and hand buttons become
 * posted key messages and clicks.
 */
using SolteTra.LogicUnit;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SolteTra.Tests
{
    /// <summary>
    /// The read threads: headsetThread for the headset, handThread for a hand controller.
    /// </summary>
    public class TrackingTests
    {
        /// <summary>
        /// As chkCmouse_Checked: start or resume headsetThread, then open the headset for it. The
        /// pause lets a resumed headsetThread end a read left from an earlier test.
        /// </summary>
        static void StartHeadTracking()
        {
            // ThreadState is compared as a whole value, so Start runs only on the never-started
            // background thread; a suspended one is left to WaitThread(41).
            if (SetBoardInfo.headsetThread.ThreadState == (ThreadState.Background | ThreadState.Unstarted))
                SetBoardInfo.headsetThread.Start();
            SetBoardInfo.WaitThread(41);
            Thread.Sleep(100);
            // WaitThread(40) sets casqueIntPtr to zero, as the suspend test checks, so every start
            // opens the headset again.
            SetBoardInfo.casqueIntPtr = APIImport.hidOpen(0x2D28, Rig.Headset, null);
        }

        /// <summary>
        /// Sends a headset orientation and waits until headsetThread has taken it.
        /// </summary>
        static void Turn(Rig.Device device, double yaw, double pitch)
        {
            device.Orientation(yaw, pitch);
            Assert.True(Rig.WaitFor(() => Math.Abs(SetBoardInfo.eular.yaw - yaw) < 1e-4 && Math.Abs(SetBoardInfo.eular.pitch - pitch) < 1e-4));
        }

        /// <summary>
        /// Sums the two numbers of every recorded SendInput line with flag 0x1 into total x and y
        /// movement; lines "SendInput 0 0x1 30 -5" and "SendInput 0 0x1 20 5" give {50, 0}.
        /// </summary>
        static int[] Moved(string record)
        {
            int[] sum = new int[2];
            foreach (Match m in Regex.Matches(record, @"SendInput 0 0x1 (-?\d+) (-?\d+)"))
            {
                sum[0] += int.Parse(m.Groups[1].Value);
                sum[1] += int.Parse(m.Groups[2].Value);
            }
            return sum;
        }

        [Fact]
        public void HeadMouseMovesPointerByYawAndPitchChange()
        {
            using (Rig.Device headset = new Rig.Device(Rig.Headset))
            {
                StartHeadTracking();
                SetBoardInfo.mouseSensitive = 500;
                SetBoardInfo.isCMouse = false;
                // With isCMouse false these turns must record no move; the tests rely on each
                // Rig.Record call returning only what came after the previous one.
                Turn(headset, 0.2, 0);
                Turn(headset, 0.25, 0);
                Assert.Equal(new[] { 0, 0 }, Moved(Rig.Record()));

                SetBoardInfo.isCMouse = true;
                // Both angles change by 0.1, so at sensitivity 500 each axis moves 0.1 × 500 = 50
                // pixels, with 49 allowed for rounding down.
                Turn(headset, 0.35, 0.1);
                int[] moved = Moved(Rig.Record());
                // Flags are reset and the thread suspended before any assertion, so a failed check
                // still leaves tracking off for later tests.
                SetBoardInfo.isCMouse = false;
                SetBoardInfo.WaitThread(40);
                Assert.InRange(moved[0], 49, 50);
                Assert.InRange(moved[1], 49, 50);
            }
        }

        [Fact]
        public void AutoSleepTurnsScreenOffWhenStillAndOnWhenMoved()
        {
            using (Rig.Device headset = new Rig.Device(Rig.Headset))
            {
                StartHeadTracking();
                Calculagraph.idleTime = 1000;
                SetBoardInfo.isCSleep = true;
                Turn(headset, 0.5, 0);
                headset.Orientation(0.5, 0);
                Thread.Sleep(100);
                Assert.Equal(1, headset.State("screen"));
                // Each poll resends the unchanged angle so headsetThread keeps reading and sees
                // the stillness last until it turns the screen off.
                bool off = Rig.WaitFor(() =>
                {
                    headset.Orientation(0.5, 0);
                    return headset.State("screen") == 0;
                });
                Turn(headset, 0.7, 0);
                bool on = Rig.WaitFor(() => headset.State("screen") == 1);
                SetBoardInfo.isCSleep = false;
                SetBoardInfo.WaitThread(40);
                Assert.True(off);
                Assert.True(on);
            }
        }

        [Fact]
        public void WaitThreadSuspendsAndResumesHeadsetThread()
        {
            using (Rig.Device headset = new Rig.Device(Rig.Headset))
            {
                StartHeadTracking();
                Turn(headset, 0.1, 0);
                SetBoardInfo.WaitThread(40);
                Assert.Equal(IntPtr.Zero, SetBoardInfo.casqueIntPtr);
                // headsetThread is in a read; it stops at the next report, which a headset sends all
                // the time.
                headset.Orientation(0.2, 0);
                Assert.True(Rig.WaitFor(() => SetBoardInfo.headsetThread.ThreadState == (ThreadState.Background | ThreadState.Suspended)));
                // The report that ended the read was not applied, so yaw keeps its value from
                // before the suspend.
                Assert.Equal(0.1, SetBoardInfo.eular.yaw, 4);

                SetBoardInfo.WaitThread(41);
                // After the resume the 0.2 yaw arrives and the thread is back waiting or sleeping
                // rather than suspended.
                Assert.True(Rig.WaitFor(() => SetBoardInfo.eular.yaw > 0.15 && SetBoardInfo.headsetThread.ThreadState == (ThreadState.Background | ThreadState.WaitSleepJoin)));
                SetBoardInfo.casqueIntPtr = APIImport.hidOpen(0x2D28, Rig.Headset, null);
                Turn(headset, 0.3, 0);
                SetBoardInfo.WaitThread(40);
            }
        }

        [Fact]
        public void HandButtonsPostKeysAndClickAndTurnMovesPointer()
        {
            // With no hand controller the read thread ends at once; a later start still runs.
            Rig.Start();
            SetBoardInfo.SetHandImu(true);
            Assert.True(Rig.WaitFor(() => !SetBoardInfo.handThread.IsAlive));
            using (Rig.Device hand = new Rig.Device(Rig.Hand, "HC-0001", "H1.0.2"))
            {
                SetBoardInfo.mouseSensitive = 500;
                SetBoardInfo.SetHandImu(true);
                hand.Orientation(0.2, 0);
                Assert.True(Rig.WaitFor(() => Math.Abs(SetBoardInfo.eular.roll - 0.2) < 1e-4));
                Rig.Record();
                // Each single-bit value presses one button and the next value releases it: 1, 2, 4
                // and 8 each post a WM_KEYDOWN (0x100) and WM_KEYUP (0x101) pair, and 16 then 0
                // give a left-down (0x2) and left-up (0x4) mouse event.
                foreach (byte buttons in new byte[] { 1, 2, 4, 8, 16, 0 })
                    hand.Orientation(0.3, 0, buttons);
                string record = "";
                // The left-up event is the last expected entry, so records are appended until it
                // appears.
                Assert.True(Rig.WaitFor(() => (record += Rig.Record()).Contains("mouse_event 0x4")));

                int[] moved = Moved(record);
                Assert.InRange(moved[0], 49, 50);
                Assert.Equal(0, moved[1]);
                // Pointer moves and the empty piece after the final newline are dropped, leaving
                // keys and clicks in order.
                Assert.Equal(new[]
                {
                    "PostMessage 1 0x100 68 0", "PostMessage 1 0x101 68 0", "PostMessage 1 0x100 65 0",
                    "PostMessage 1 0x101 65 0", "PostMessage 1 0x100 83 0", "PostMessage 1 0x101 83 0",
                    "PostMessage 1 0x100 87 0", "PostMessage 1 0x101 87 0", "mouse_event 0x2 0 0",
                    "mouse_event 0x4 0 0",
                }, record.Split('\n').Where(line => line.Length > 0 && !line.StartsWith("SendInput")));
            }
        }
    }
}
