using System;

namespace SolteTra.LogicUnit
{
    /// <summary>
    /// 固件信息
    /// </summary>
    public struct IAP_APP
    {
        public string APP_Version;
    }

    /// <summary>
    /// 四元数
    /// </summary>
    public struct IMUData
    {
        public double Quaternion_w;
        public double Quaternion_x;
        public double Quaternion_y;
        public double Quaternion_z;
    }

    /// <summary>
    /// 校准状态, bytes 20 to 23 of an orientation report.
    /// </summary>
    public struct Calibration
    {
        public byte Accuracy_State;
        public byte Calibration_State;
        public byte Calibration_Sensor;
        public byte Calibration_RemainSecond;
    }

    /// <summary>
    /// 欧拉角 (rad)
    /// </summary>
    public struct Eular
    {
        public double pitch;
        public double yaw;
        public double roll;
    }

    /// <summary>
    /// One report read from the headset: four header bytes, then data (28 bytes).
    /// </summary>
    public struct ReadCmdData
    {
        public byte ReadCmdID;
        public byte ReadStepCount;
        public byte getDataCmdID;
        public byte reserveByte1;
        public byte[] data;
    }

    /// <summary>
    /// One report written to the headset: four header bytes, then data (28 bytes).
    /// </summary>
    public struct WriteCmdData
    {
        public byte writeCmdID;
        public byte getDataCmdID;
        public byte reserveByte1;
        public byte reserveByte2;
        public byte[] data;
    }

    /// <summary>
    /// user32 INPUT holding a MOUSEINPUT, the largest member of its union, so the layout and
    /// size match SendInput's on 32 and 64 bit.
    /// </summary>
    public struct Input
    {
        public int type;
        public MouseInput mi;
    }

    public struct MouseInput
    {
        public int dx;
        public int dy;
        public uint mouseData;
        public uint dwFlags;
        public uint time;
        public IntPtr dwExtraInfo;
    }
}
