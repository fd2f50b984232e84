/*
 * Drives SetBoardInfo and SetStatusFunc against devices plugged in through Rig.Device, which
 * unplugs them and zeroes casqueIntPtr on Dispose. Some tests open the headset handle themselves
 * through OpenHeadset; others rely on SetBoardInfo to open it.
 */
using SolteTra.LogicUnit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SolteTra.Tests
{
    /// <summary>
    /// Headset and hand controller commands through SetBoardInfo, against the stand-in devices.
    /// </summary>
    public class DeviceTests
    {
        static IntPtr OpenHeadset()
        {
            // Stores the handle in the shared field that SetBoardInfo's methods use, and returns
            // it.
            return SetBoardInfo.casqueIntPtr = APIImport.hidOpen(0x2D28, Rig.Headset, null);
        }

        [Fact]
        public void GetHMDInfoReadsSerialAndVersionOrNullWithoutHeadset()
        {
            // Forces Rig's static constructor, which runs connectToDevice1, before the first call.
            Rig.Start();
            Assert.Null(SetBoardInfo.GetHMDInfo());
            using (new Rig.Device(Rig.Headset, "AB-1234-C", "HMD-1.0.7"))
            {
                // Serial "AB-1234-C" is expected to yield "1234". A second call gives the same
                // pair, so the read can be repeated.
                Assert.Equal(new[] { "1234", "HMD-1.0.7" }, SetBoardInfo.GetHMDInfo());
                Assert.Equal(new[] { "1234", "HMD-1.0.7" }, SetBoardInfo.GetHMDInfo());
                // GetHMDInfo leaves the shared handle zeroed afterwards.
                Assert.Equal(IntPtr.Zero, SetBoardInfo.casqueIntPtr);
            }
        }

        [Fact]
        public void GetHandInfoFillsOneListPerController()
        {
            using (new Rig.Device(Rig.Hand, "HC-0001", "H1.0.2"))
            {
                using (new Rig.Device(Rig.Hand, "HC-0002", "H1.0.3"))
                {
                    SetBoardInfo.GetHandInfo();
                    // The controller plugged in last fills handInfo1 and the earlier one
                    // handInfo2.
                    Assert.Equal(new[] { "HC-0002", "H1.0.3" }, SetBoardInfo.handInfo1);
                    Assert.Equal(new[] { "HC-0001", "H1.0.2" }, SetBoardInfo.handInfo2);
                }
                SetBoardInfo.GetHandInfo();
                Assert.Equal(new[] { "HC-0001", "H1.0.2" }, SetBoardInfo.handInfo1);
                // With one controller left, handInfo2 is emptied rather than keeping the stale
                // entry.
                Assert.Empty(SetBoardInfo.handInfo2);
            }
        }

        [Fact]
        public void SetHWLeavesSuspendStatusInHeadset()
        {
            using (Rig.Device headset = new Rig.Device(Rig.Headset))
            {
                Assert.True(SetBoardInfo.setHW(1));
                Assert.Equal(1, headset.State("suspend"));
                Assert.True(SetBoardInfo.setHW(0));
                Assert.Equal(0, headset.State("suspend"));
            }
            // Once the headset is unplugged, setHW reports failure.
            Assert.False(SetBoardInfo.setHW(1));
        }

        [Fact]
        public void ReadSNCodeDataCopiesSectorOne()
        {
            using (new Rig.Device(Rig.Headset, "AB-1234-C"))
            {
                OpenHeadset();
                byte[] data = new byte[50];
                Assert.Equal(0, SetBoardInfo.readSNCodeData(ref data, 50));
                // The 9 serial bytes come first and the rest of the 50-byte buffer is 0xff; a
                // length of 16385 returns 1 instead of 0.
                Assert.Equal("AB-1234-C", Encoding.ASCII.GetString(data, 0, 9));
                Assert.All(data.Skip(9), b => Assert.Equal(0xff, b));
                Assert.Equal(1, SetBoardInfo.readSNCodeData(ref data, 16385));
            }
        }

        [Fact]
        public void WriteDFUDataSendsLinesUpToTypeFiveRecord()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[]
            {
                ":020000040800F2",
                ":10000000000102030405060708090A0B0C0D0E0F78",
                ":04000005080001D519",
                ":00000001FF",
            });
            List<float> progress = new List<float>();
            // The callback runs synchronously on the calling thread here, so progress can be
            // checked right after the call.
            SetBoardInfo.imuUp = num => progress.Add(num);
            using (Rig.Device headset = new Rig.Device(Rig.Headset))
            {
                OpenHeadset();
                Assert.True(SetBoardInfo.writeDFUData(file));
                Assert.Equal(new[] { 0.6f, 0.8f }, progress);
                Assert.Equal(5, headset.State("lasttype"));
                // Either 3 or 4 lines are accepted, so the end-of-file record after the type-5 one
                // may or may not be sent.
                Assert.InRange(headset.State("lines"), 3, 4);

                progress.Clear();
                // With formatfail set, writeDFUData returns false before reporting any progress.
                headset.State("formatfail", 1);
                Assert.False(SetBoardInfo.writeDFUData(file));
                Assert.Empty(progress);
            }

            // A headset lost during the upgrade ends it with false instead of a wait without end.
            Task<bool> lost = Task.Run(() => SetBoardInfo.writeDFUData(file));
            // Five seconds bound the run; a hang fails the assertion instead of blocking the
            // suite.
            Assert.True(lost.Wait(5000));
            Assert.False(lost.Result);
        }

        [Fact]
        public void SliderValuesReachHeadset()
        {
            using (Rig.Device headset = new Rig.Device(Rig.Headset))
            {
                OpenHeadset();
                Assert.True(SetStatusFunc.setHMDState(SetBoardInfo.casqueIntPtr, 133, 70));
                Assert.True(SetStatusFunc.setHMDState(SetBoardInfo.casqueIntPtr, 132, 30));
                Assert.Equal(70, headset.State("brightness"));
                Assert.Equal(30, headset.State("volume"));
            }
            // Dispose has zeroed casqueIntPtr, so the write fails and setHMDState returns false.
            Assert.False(SetStatusFunc.setHMDState(SetBoardInfo.casqueIntPtr, 133, 70));
        }
    }
}
