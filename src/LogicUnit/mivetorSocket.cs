using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Web.Script.Serialization;

namespace SolteTra.LogicUnit
{
    /// <summary>
    /// 游戏信息
    /// </summary>
    public class GameInfo
    {
        public string thumbUrl;
        public string gameLocalPath;
        public string downloadUrl;
    }

    /// <summary>
    /// Messages to the virtual-screen renderer over loopback UDP, and the market's game list and
    /// user info over HTTP.
    /// </summary>
    public class mivetorSocket
    {
        public delegate void showPic(bool flag);
        public delegate void showGif(bool flag);
        public static showPic sp;
        public static showGif sg;

        /// <summary>
        /// 屏幕形状, the reply to the renderer's "4:2": "1:1" plane, "1:2" curved.
        /// </summary>
        public static string screenShape = "1:1";

        public static List<GameInfo> GameInfoList = new List<GameInfo>();

        /// <summary>
        /// Sends msg as one datagram to the renderer on 127.0.0.1:4161.
        /// </summary>
        public static void Send(string msg)
        {
            if (msg.StartsWith("1:"))
                screenShape = msg;
            byte[] data = Encoding.Default.GetBytes(msg);
            using (UdpClient client = new UdpClient())
            {
                client.Send(data, data.Length, "127.0.0.1", 4161);
            }
        }

        private static string Download(string url)
        {
            WebClientto wc = new WebClientto(3000);
            wc.Headers.Add("client_id", "YOUR_CLIENT_ID");
            return Encoding.UTF8.GetString(wc.DownloadData(url));
        }

        /// <summary>
        /// Loads the game list from url into GameInfoList; sg shows the wait animation meanwhile
        /// and sp shows the thumbnails once there are games.
        /// </summary>
        public static void GetGameList(string url)
        {
            if (sg != null)
                sg(true);
            try
            {
                GameInfoList = new JavaScriptSerializer().Deserialize<List<GameInfo>>(Download(url));
            }
            catch { }
            if (sg != null)
                sg(false);
            if (sp != null && GameInfoList != null && GameInfoList.Count > 0)
                sp(true);
        }

        /// <summary>
        /// 用户昵称, string.Empty when the reply has none.
        /// </summary>
        public static string GetUserInfo(string url)
        {
            Dictionary<string, object> info = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Download(url));
            object nickname;
            if (info != null && info.TryGetValue("nickname", out nickname) && nickname != null)
                return nickname.ToString();
            return string.Empty;
        }
    }
}
