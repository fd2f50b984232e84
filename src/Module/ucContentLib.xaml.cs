/*
 * Shows up to eleven game thumbnails from the shared mivetorSocket.GameInfoList and starts the
 * matching game when a picture is clicked. On load the control subscribes PicLoad to the
 * mivetorSocket.sp delegate. When that fires, PicLoad moves onto the UI thread and assigns
 * thumbnails by list index to fixed Image elements. image1, image2 and image3 form a rotating
 * carousel whose order is tracked in the byte fields img1–img3, so a click on the center image can
 * be mapped back to the list entry it shows. The numbered click handlers from image12 on check the
 * static isGamePicShow flag and the list length, then start the entry's local path if set,
 * otherwise open its download URL, swallowing any exception.
 */
using SolteTra.LogicUnit;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows;
using SolteTra.Utility.helper;

namespace SolteTra.Module
{
    /// <summary>
    /// Interaction logic for ucContentLib.xaml
    /// </summary>
    public partial class ucContentLib : UserControl
    {
        /// <summary>
        /// Static, so it is shared by every instance of the control. It becomes true once PicLoad
        /// has found a non-empty list, and nothing shown here resets it. The game click handlers do
        /// nothing until it is set.
        /// </summary>
        static bool isGamePicShow = false;
        /// <summary>
        /// Tags for the carousel: each field holds which picture its image currently shows. Tag 2
        /// means GameInfoList[0], first placed on image2; 1 means GameInfoList[1], placed on
        /// image1; 3 means GameInfoList[2], placed on image3. img4 is scratch space for rotating
        /// the tags.
        /// </summary>
        byte img1=1, img2=2, img3=3, img4;
        /// <summary>
        /// Temporary holder used while rotating the three carousel sources.
        /// </summary>
        ImageSource imageS;

        public ucContentLib()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns early on a null or empty list, leaving whatever images are already shown. The
        /// flag is set before the dispatch. Dispatcher.Invoke runs the body synchronously on the
        /// control's thread, which WPF requires for touching Image elements when the caller is on
        /// another thread.
        /// </summary>
        public void PicLoad(bool f)
        {
            if (mivetorSocket.GameInfoList == null || mivetorSocket.GameInfoList.Count <= 0)
            {
                return;
            }

            isGamePicShow = true;
            Dispatcher.Invoke((Action)(() =>
            {
                // Fresh sources go back onto image1–3 in their starting order, so the tags are
                // reset to match; otherwise an earlier rotation would make a center click open the
                // wrong entry. A slot whose entry is missing or has an empty thumbUrl keeps its
                // previous Source.
                img1 = 1; img2 = 2; img3 = 3;
                if (mivetorSocket.GameInfoList.Count >= 1 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[0].thumbUrl))
                {
                    // Each of the first three entries feeds a carousel image plus a fixed image:
                    // index 0 feeds image2 and image12, 1 feeds image1 and image13, and 2 feeds
                    // image3 and image14. A thumbUrl that is not an absolute URI makes the Uri
                    // constructor throw, and nothing here catches it.
                    image2.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[0].thumbUrl));
                    image12.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[0].thumbUrl));
                }

                if (mivetorSocket.GameInfoList.Count >= 2 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[1].thumbUrl))
                {
                    image1.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[1].thumbUrl));
                    image13.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[1].thumbUrl));
                }

                if (mivetorSocket.GameInfoList.Count >= 3 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[2].thumbUrl))
                {
                    image3.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[2].thumbUrl));
                    image14.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[2].thumbUrl));
                }

                if (mivetorSocket.GameInfoList.Count >= 4 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[3].thumbUrl))
                {
                    // Indices 3–10 each fill a single image, image21–image24 and then
                    // image31–image34. Entries past index 10 are not shown.
                    image21.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[3].thumbUrl));
                }

                if (mivetorSocket.GameInfoList.Count >= 5 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[4].thumbUrl))
                {
                    image22.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[4].thumbUrl));
                }

                if (mivetorSocket.GameInfoList.Count >= 6 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[5].thumbUrl))
                {
                    image23.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[5].thumbUrl));
                }

                if (mivetorSocket.GameInfoList.Count >= 7 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[6].thumbUrl))
                {
                    image24.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[6].thumbUrl));
                }

                if (mivetorSocket.GameInfoList.Count >= 8 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[7].thumbUrl))
                {
                    image31.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[7].thumbUrl));
                }

                if (mivetorSocket.GameInfoList.Count >= 9 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[8].thumbUrl))
                {
                    image32.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[8].thumbUrl));
                }

                if (mivetorSocket.GameInfoList.Count >= 10 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[9].thumbUrl))
                {
                    image33.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[9].thumbUrl));
                }

                if (mivetorSocket.GameInfoList.Count >= 11 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[10].thumbUrl))
                {
                    image34.Source = new BitmapImage(new Uri(mivetorSocket.GameInfoList[10].thumbUrl));
                }

            }), null);
        }
                
        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree. Removing before
        /// adding leaves exactly one subscription, because delegate removal matches on target and
        /// method, so PicLoad is not run twice per event.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mivetorSocket.sp -= new mivetorSocket.showPic(PicLoad);
            mivetorSocket.sp += new mivetorSocket.showPic(PicLoad);
        }

        /// <summary>
        /// Rotates the carousel: image1 takes image3's picture, image3 takes the center's, and the
        /// center takes image1's. Tags (img1,img2,img3)=(1,2,3) become (3,1,2), so the center then
        /// shows tag 1, which is GameInfoList[1].
        /// </summary>
        private void image1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imageS = image1.Source;
            image1.Source = image3.Source;
            image3.Source = image2.Source;
            image2.Source = imageS;

            // The tags move exactly as the sources did, so img2 always names what the center image
            // displays.
            img4 = img1; img1 = img3; img3 = img2; img2 = img4;
        }

        /// <summary>
        /// Rotates the other way: image3 takes image1's picture, image1 takes the center's, and the
        /// center takes image3's. From (1,2,3) the tags become (2,3,1), putting tag 3, which is
        /// GameInfoList[2], in the center.
        /// </summary>
        private void image3_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imageS = image3.Source;
            image3.Source = image1.Source;
            image1.Source = image2.Source;
            image2.Source = imageS;
            img4 = img3; img3 = img1; img1 = img2; img2 = img4;
        }

        /// <summary>
        /// A center click launches the entry the center now shows: tag 2 goes to entry 0, tag 1 to
        /// entry 1 and tag 3 to entry 2. Null sender and args are passed because those handlers
        /// read neither.
        /// </summary>
        private void image2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            switch (img2)
            {
                case 1: image13_MouseDown(null,null);break;
                case 2: image12_MouseDown(null, null); break;
                case 3: image14_MouseDown(null, null); break;
            }
        }

        private void image11_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike the other handlers, this one ignores the game list and the isGamePicShow
            // flag.
            CommonFun.DevCourse();
        }

        /// <summary>
        /// Only absolute http or https URLs reach Process.Start, which hands them to the shell's
        /// default handler. Null, empty, relative or other-scheme values do nothing.
        /// </summary>
        private static void OpenDownloadUrl(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }

        /// <summary>
        /// Starts entry 0. The condition repeats PicLoad's test for showing a thumbnail, so a click
        /// on an empty slot does nothing. A local path wins over the download URL. The empty catch
        /// hides every failure, such as a missing file or a null list.
        /// </summary>
        private void image12_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isGamePicShow && mivetorSocket.GameInfoList.Count >= 1 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[0].thumbUrl))
                {
                    if (!string.IsNullOrEmpty(mivetorSocket.GameInfoList[0].gameLocalPath))
                    {
                        Process.Start(mivetorSocket.GameInfoList[0].gameLocalPath);
                    }
                    else
                    {
                        OpenDownloadUrl(mivetorSocket.GameInfoList[0].downloadUrl);
                    }
                    
                }
            }
            catch { }
        }

        /// <summary>
        /// Same pattern for entry 1, which is shown on image13 and, before any rotation, on image1.
        /// </summary>
        private void image13_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isGamePicShow && mivetorSocket.GameInfoList.Count >= 2 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[1].thumbUrl))
                {
                    if (!string.IsNullOrEmpty(mivetorSocket.GameInfoList[1].gameLocalPath))
                    {
                        Process.Start(mivetorSocket.GameInfoList[1].gameLocalPath);
                    }
                    else
                    {
                        OpenDownloadUrl(mivetorSocket.GameInfoList[1].downloadUrl);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Same pattern for entry 2, shown on image14 and initially on image3.
        /// </summary>
        private void image14_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isGamePicShow && mivetorSocket.GameInfoList.Count >= 3 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[2].thumbUrl))
                {
                    if (!string.IsNullOrEmpty(mivetorSocket.GameInfoList[2].gameLocalPath))
                    {
                        Process.Start(mivetorSocket.GameInfoList[2].gameLocalPath);
                    }
                    else
                    {
                        OpenDownloadUrl(mivetorSocket.GameInfoList[2].downloadUrl);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Entry 3. Before starting the local path, this handler shows the path in a modal message
        /// box and waits until it is dismissed.
        /// </summary>
        private void image21_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isGamePicShow && mivetorSocket.GameInfoList.Count >= 4 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[3].thumbUrl))
                {
                    if (!string.IsNullOrEmpty(mivetorSocket.GameInfoList[3].gameLocalPath))
                    {
                        // The process starts only after the message box is closed.
                        MessageBox.Show(mivetorSocket.GameInfoList[3].gameLocalPath);
                        Process.Start(mivetorSocket.GameInfoList[3].gameLocalPath);
                    }
                    else
                    {
                        OpenDownloadUrl(mivetorSocket.GameInfoList[3].downloadUrl);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Entry 4, shown on image22. It needs at least five entries in the list.
        /// </summary>
        private void image22_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isGamePicShow && mivetorSocket.GameInfoList.Count >= 5 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[4].thumbUrl))
                {
                    if (!string.IsNullOrEmpty(mivetorSocket.GameInfoList[4].gameLocalPath))
                    {
                        Process.Start(mivetorSocket.GameInfoList[4].gameLocalPath);
                    }
                    else
                    {
                        OpenDownloadUrl(mivetorSocket.GameInfoList[4].downloadUrl);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Entry 5, shown on image23. It needs at least six entries in the list.
        /// </summary>
        private void image23_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isGamePicShow && mivetorSocket.GameInfoList.Count >= 6 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[5].thumbUrl))
                {
                    if (!string.IsNullOrEmpty(mivetorSocket.GameInfoList[5].gameLocalPath))
                    {
                        Process.Start(mivetorSocket.GameInfoList[5].gameLocalPath);
                    }
                    else
                    {
                        OpenDownloadUrl(mivetorSocket.GameInfoList[5].downloadUrl);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Entry 6, shown on image24. It needs at least seven entries in the list.
        /// </summary>
        private void image24_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isGamePicShow && mivetorSocket.GameInfoList.Count >= 7 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[6].thumbUrl))
                {
                    if (!string.IsNullOrEmpty(mivetorSocket.GameInfoList[6].gameLocalPath))
                    {
                        Process.Start(mivetorSocket.GameInfoList[6].gameLocalPath);
                    }
                    else
                    {
                        OpenDownloadUrl(mivetorSocket.GameInfoList[6].downloadUrl);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Entry 7, the first image of the third row, image31. It needs at least eight entries in
        /// the list.
        /// </summary>
        private void image31_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isGamePicShow && mivetorSocket.GameInfoList.Count >= 8 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[7].thumbUrl))
                {
                    if (!string.IsNullOrEmpty(mivetorSocket.GameInfoList[7].gameLocalPath))
                    {
                        Process.Start(mivetorSocket.GameInfoList[7].gameLocalPath);
                    }
                    else
                    {
                        OpenDownloadUrl(mivetorSocket.GameInfoList[7].downloadUrl);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Entry 8, shown on image32. It needs at least nine entries in the list.
        /// </summary>
        private void image32_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isGamePicShow && mivetorSocket.GameInfoList.Count >= 9 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[8].thumbUrl))
                {
                    if (!string.IsNullOrEmpty(mivetorSocket.GameInfoList[8].gameLocalPath))
                    {
                        Process.Start(mivetorSocket.GameInfoList[8].gameLocalPath);
                    }
                    else
                    {
                        OpenDownloadUrl(mivetorSocket.GameInfoList[8].downloadUrl);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Entry 9, shown on image33. It needs at least ten entries in the list.
        /// </summary>
        private void image33_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isGamePicShow && mivetorSocket.GameInfoList.Count >= 10 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[9].thumbUrl))
                {
                    if (!string.IsNullOrEmpty(mivetorSocket.GameInfoList[9].gameLocalPath))
                    {
                        Process.Start(mivetorSocket.GameInfoList[9].gameLocalPath);
                    }
                    else
                    {
                        OpenDownloadUrl(mivetorSocket.GameInfoList[9].downloadUrl);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Entry 10, the last one PicLoad displays, shown on image34. It needs at least eleven
        /// entries in the list.
        /// </summary>
        private void image34_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isGamePicShow && mivetorSocket.GameInfoList.Count >= 11 && !string.IsNullOrEmpty(mivetorSocket.GameInfoList[10].thumbUrl))
                {
                    if (!string.IsNullOrEmpty(mivetorSocket.GameInfoList[10].gameLocalPath))
                    {
                        Process.Start(mivetorSocket.GameInfoList[10].gameLocalPath);
                    }
                    else
                    {
                        OpenDownloadUrl(mivetorSocket.GameInfoList[10].downloadUrl);
                    }
                }
            }
            catch { }
        }
    }
}
