using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.Windows.Threading;

using System.IO;


using System.Xml;

using MakeMe3D.VideoFileListData;
using MakeMe3D.VideoDVDListData;

namespace MakeMe3D
{
    /// <summary>
    /// Interaction logic for ctrlConvertVideo.xaml
    /// </summary>
    public partial class ctrlConvertVideo : System.Windows.Controls.UserControl
    {
        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog openFolderDialog = new FolderBrowserDialog();
            DirectoryInfo lastFolderDirectory;

            if (sLastFolderDir != null)
            {
                lastFolderDirectory = new DirectoryInfo(sLastFolderDir);
                if (lastFolderDirectory.Exists)
                {
                    openFolderDialog.SelectedPath = sLastFolderDir;
                }
            }

            if (openFolderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            sLastFolderDir = openFolderDialog.SelectedPath;

            string sFolder = openFolderDialog.SelectedPath;
            // This keeps only the last character. "C:\Videos" gives "s", so a backslash is
            // appended. A drive root such as "D:\" already ends with one and is left alone.
            string sLastChar = sFolder.Remove(0, sFolder.Length - 1);
            if (sLastChar != "\\")
            {
                sFolder += "\\";
            }

            bool bSubfolder = false;
            bSubfolder = checkSubFolder.IsChecked.Value;

            DirectoryInfo directory = new DirectoryInfo(sFolder);
            if (!directory.Exists)
            {
                return;
            }

            FileInfo[] files = null;

            // With AllDirectories, GetFiles throws if any subfolder cannot be read. The folders
            // are then walked one by one, and those that cannot be read are left out.
            if (bSubfolder)
            {
                try
                {
                    files = directory.GetFiles("*.*", SearchOption.AllDirectories);
                }
                catch
                {
                    List<FileInfo> aFiles = new List<FileInfo>();
                    Queue<DirectoryInfo> aFolders = new Queue<DirectoryInfo>();
                    aFolders.Enqueue(directory);
                    while (aFolders.Count > 0)
                    {
                        DirectoryInfo folder = aFolders.Dequeue();
                        try
                        {
                            aFiles.AddRange(folder.GetFiles("*.*", SearchOption.TopDirectoryOnly));
                            foreach (DirectoryInfo subFolder in folder.GetDirectories())
                            {
                                aFolders.Enqueue(subFolder);
                            }
                        }
                        catch
                        {
                        }
                    }
                    files = aFiles.ToArray();
                }
            }
            else
            {
                try
                {
                    files = directory.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                }
                catch
                {
                }
            }

            if (files == null)
            {
                return;
            }

            eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;

            // The player is closed only when switching away from the DVD list. Adding more files
            // keeps the preview of an already loaded file running.
            if (listViewVideoDVD.Visibility == Visibility.Visible)
            {
                CleanUpPlayer();
            }

            listViewVideoFiles.Visibility = System.Windows.Visibility.Visible;
            listViewVideoDVD.Visibility = System.Windows.Visibility.Hidden;

            string sPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sPath += "MakeMe3D.xml";
            XmlDocument appSettings = new XmlDocument();
            // The message text comes from MakeMe3D.xml next to the executable. Load throws if that
            // file is missing or malformed.
            appSettings.Load(sPath);
            XmlElement ndRoot = appSettings.DocumentElement;
            XmlNode ndTEXT_LOADING_FILES = ndRoot.SelectSingleNode("/MakeMe3D/Messages/@TXT_LOADING_FILES");

            /* show dialog message */
            wndMessage wndMsg = new wndMessage(ndTEXT_LOADING_FILES.Value);
            // The message window has no buttons and is shown modeless. The loading loop runs while
            // it is open, and it is closed after the loop.
            wndMsg.HideButtons();
            wndMsg.Show();

            VideoFileListItem vList;
            foreach (FileInfo file in files)
            {
                if (stdFileFilter.Contains(file.Extension.ToLower()))
                {
                    vList = addVideoFile(file.FullName);
                    if (vList != null)
                    {
                        (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>).Add(vList);
                    }
                }
            }
            CountItems();

            wndMsg.Close();

            // A selection is forced only when none exists, so appending files keeps the item
            // already being previewed.
            if (listViewVideoFiles.SelectedIndex < 0)
            {
                listViewVideoFiles.SelectedIndex = 0;
            }
        }

        private void listViewVideoFiles_Drop(object sender, System.Windows.DragEventArgs de)
        {
            if (de.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] aFiles = (string[])de.Data.GetData(System.Windows.DataFormats.FileDrop);

                string sPath = System.AppDomain.CurrentDomain.BaseDirectory;
                sPath += "MakeMe3D.xml";
                XmlDocument appSettings = new XmlDocument();
                appSettings.Load(sPath);
                XmlElement ndRoot = appSettings.DocumentElement;
                XmlNode ndTEXT_LOADING_FILES = ndRoot.SelectSingleNode("/MakeMe3D/Messages/@TXT_LOADING_FILES");

                /* show dialog message */
                wndMessage wndMsg = new wndMessage(ndTEXT_LOADING_FILES.Value);
                wndMsg.HideButtons();
                wndMsg.Show();

                VideoFileListItem vList;

                string file;
                for (int i = 0; i < aFiles.Length; i++)
                {
                    file = aFiles[i];

                    string sExtension = file;
                    int index;
                    // The extension is taken after the last dot and without it: "clip.MP4" gives
                    // "mp4" after ToLower. A name with no dot yields -1, so Remove(0, 0) tests the
                    // whole path. The folder branch passes file.Extension instead, which keeps the
                    // dot.
                    index = sExtension.LastIndexOf(".");
                    sExtension = sExtension.Remove(0, index + 1);
                    if (stdFileFilter.Contains(sExtension.ToLower()))
                    {
                        vList = addVideoFile(file);
                        if (vList != null)
                        {
                            (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>).Add(vList);
                        }
                    }
                }
                CountItems();

                wndMsg.Close();

                if (listViewVideoFiles.SelectedIndex < 0)
                {
                    listViewVideoFiles.SelectedIndex = 0;
                }
            }
        }

        private void listViewVideoFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listViewVideoFiles.Items.Count <= 0)
                return;
            if ((listViewVideoFiles.SelectedIndex < 0) || (listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count))
                return;

            int iItemCount;
            iItemCount = listViewVideoFiles.Items.Count;
            if (iItemCount == 0)
                return;

            // Selection changes caused by a running deletion are ignored here.
            if (bDeleteEntries == true)
                return;

            int iCount;
            iCount = listViewVideoFiles.SelectedItems.Count;

            // With several items selected, the preview is left on whatever it was showing.
            if (iCount > 1)
            {
                return;
            }
            bFILESelectionChanged = true;
            EnhancePlayer();
        }
        private void listViewVideoFiles_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            int iItemCount;
            if (e.Key == Key.Delete)
            {
                iItemCount = listViewVideoFiles.Items.Count;
                if (iItemCount <= 0)
                    return;
                if ((listViewVideoFiles.SelectedIndex < 0) || (listViewVideoFiles.SelectedIndex >= iItemCount))
                    return;

                // While this flag is set, the SelectionChanged fired by each removal is ignored.
                // The player is reloaded once, after the deletion ends.
                bDeleteEntries = true;

                /* save selected items */
                int i;
                int iIndex;
                // The selected items are copied out first because removing an item from the source
                // collection also removes it from SelectedItems. Removing while walking
                // SelectedItems would skip items or run past its end.
                ArrayList aList = new ArrayList();
                VideoFileListItem vObj;
                int iCount;
                iCount = listViewVideoFiles.SelectedItems.Count;
                for (i = 0; i < iCount; i++)
                {
                    iIndex = listViewVideoFiles.Items.IndexOf(listViewVideoFiles.SelectedItems[i]);
                    vObj = listViewVideoFiles.Items[iIndex] as VideoFileListItem;
                    aList.Add(vObj);
                }

                /* delete selected items */
                VideoFileListItem objDelete;
                for (i = 0; i < iCount; i++)
                {
                    objDelete = (VideoFileListItem)aList[i];
                    (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>).Remove(objDelete);
                }
                ICollectionView viewVideoFiles = System.Windows.Data.CollectionViewSource.GetDefaultView(listViewVideoFiles.ItemsSource);
                viewVideoFiles.Refresh();

                bDeleteEntries = false;

                iItemCount = listViewVideoFiles.Items.Count;
                if (iItemCount > 0)
                {
                    // After the removal SelectedIndex may already be 0, and then no
                    // SelectionChanged is raised. The direct call below makes sure the player
                    // still loads the item now at the top.
                    listViewVideoFiles.SelectedIndex = 0;

                    listViewVideoFiles_SelectionChanged(null, null);
                }
                else
                {
                    CleanUpPlayer();
                }

                CountItems();
            }
        }

        public void menuInformation_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoFiles.Items.Count;
            if (iItemCount <= 0)
                return;
            if ((listViewVideoFiles.SelectedIndex < 0) || (listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count))
                return;
            if (listViewVideoFiles.Items.Count == 0)
                return;
            int iSel;
            iSel = listViewVideoFiles.SelectedIndex;
            VideoFileListItem obj = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSel];
            // wndInformation takes the file item first and the DVD item second. Exactly one of
            // them is passed.
            wndInformation wndInfo = new wndInformation(obj, null);
            wndInfo.ShowDialog();
        }

        private void menuOpenPath_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoFiles.Items.Count;
            if (iItemCount <= 0)
                return;
            if ((listViewVideoFiles.SelectedIndex < 0) || (listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count))
                return;
            if (listViewVideoFiles.Items.Count == 0)
                return;
            int iSel;
            iSel = listViewVideoFiles.SelectedIndex;
            VideoFileListItem obj = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSel];

            // Everything from the last backslash on is cut off. "C:\Videos\clip.mp4" gives
            // "C:\Videos", which Process.Start opens through the shell.
            string sFolderPath = obj.FileLink.Remove(obj.FileLink.LastIndexOf("\\"));

            Process.Start(sFolderPath);
        }

        private void menuCheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoFiles.SelectedItems.Count <= 0)
                return;

            int i;
            int iIndex;
            VideoFileListItem vObj;
            int iCount;
            iCount = listViewVideoFiles.SelectedItems.Count;
            for (i = 0; i < iCount; i++)
            {
                // "Check" sets the item's IsSelected flag (its check box). This is separate from
                // the list selection that the loop walks.
                iIndex = listViewVideoFiles.Items.IndexOf(listViewVideoFiles.SelectedItems[i]);
                vObj = listViewVideoFiles.Items[iIndex] as VideoFileListItem;

                vObj.IsSelected = true;
            }
        }
        private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoFiles.SelectedItems.Count <= 0)
                return;

            int i;
            int iIndex;
            VideoFileListItem vObj;
            int iCount;
            iCount = listViewVideoFiles.SelectedItems.Count;
            for (i = 0; i < iCount; i++)
            {
                iIndex = listViewVideoFiles.Items.IndexOf(listViewVideoFiles.SelectedItems[i]);
                vObj = listViewVideoFiles.Items[iIndex] as VideoFileListItem;

                vObj.IsSelected = false;
            }
        }
        private void menuCheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoFiles.Items.Count;
            if (iItemCount == 0)
                return;

            int i;
            // The loop indexes ItemsSource with Items.Count, which holds only while the view shows
            // every source item unfiltered and unsorted.
            for (i = 0; i < iItemCount; i++)
            {
                VideoFileListItem obj = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[i];

                obj.IsSelected = true;
            }
        }
        private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoFiles.Items.Count;
            if (iItemCount == 0)
                return;

            int i;
            for (i = 0; i < iItemCount; i++)
            {
                VideoFileListItem obj = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[i];

                obj.IsSelected = false;
            }
        }

        public void menuCut_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoFiles.Items.Count;
            if (iItemCount <= 0)
                return;
            if ((listViewVideoFiles.SelectedIndex < 0) || (listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count))
                return;

            iItemCount = listViewVideoFiles.Items.Count;
            if (iItemCount == 0)
                return;

            // The preview is stopped and its window hidden before the cut panel appears, so only
            // the cut player is shown.
            btnPlayerStop_Click(null, null);
            HideVideoWindow();

            gridCut.Visibility = System.Windows.Visibility.Visible;

            int iSel;
            iSel = listViewVideoFiles.SelectedIndex;

            VideoFileListItem obj = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSel];

            contrCutPlayer.miniPlayer_OpenFile(obj.FileName, obj.FileLink, false, 0, false, 0, mainWindow.ucSettings.sPreviewProfileLink);
        }

        public void menuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoFiles.Items.Count;
            if (iItemCount <= 0)
                return;
            if ((listViewVideoFiles.SelectedIndex < 0) || (listViewVideoFiles.SelectedIndex >= iItemCount))
                return;

            // While this flag is set, the SelectionChanged fired by each removal is ignored. The
            // player is reloaded once, after the deletion ends.
            bDeleteEntries = true;

            /* save selected items */
            int i;
            int iIndex;
            // The selected items are copied out first because removing an item from the source
            // collection also removes it from SelectedItems.
            ArrayList aList = new ArrayList();
            VideoFileListItem vObj;
            int iCount;
            iCount = listViewVideoFiles.SelectedItems.Count;
            for (i = 0; i < iCount; i++)
            {
                iIndex = listViewVideoFiles.Items.IndexOf(listViewVideoFiles.SelectedItems[i]);
                vObj = listViewVideoFiles.Items[iIndex] as VideoFileListItem;
                aList.Add(vObj);
            }

            /* delete selected items */
            VideoFileListItem objDelete;
            for (i = 0; i < iCount; i++)
            {
                objDelete = (VideoFileListItem)aList[i];
                (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>).Remove(objDelete);
            }
            ICollectionView viewVideoFiles = System.Windows.Data.CollectionViewSource.GetDefaultView(listViewVideoFiles.ItemsSource);
            viewVideoFiles.Refresh();

            bDeleteEntries = false;

            iItemCount = listViewVideoFiles.Items.Count;
            if (iItemCount > 0)
            {
                // After the removal SelectedIndex may already be 0, and then no SelectionChanged
                // is raised. The direct call below makes sure the player still loads the item now
                // at the top.
                listViewVideoFiles.SelectedIndex = 0;

                listViewVideoFiles_SelectionChanged(null, null);
            }
            else
            {
                CleanUpPlayer();
            }

            CountItems();
        }

        private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoFiles.Items.Count;
            if (iItemCount == 0)
                return;

            (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>).Clear();

            CountItems();

            CleanUpPlayer();
        }

        private void btnOpenVideoDVD_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog openFolderDialog = new FolderBrowserDialog();
            DirectoryInfo lastDVDDirectory;

            if (sLastDVDDir != null)
            {
                lastDVDDirectory = new DirectoryInfo(sLastDVDDir);
                if (lastDVDDirectory.Exists)
                {
                    openFolderDialog.SelectedPath = sLastDVDDir;
                }
            }

            if (openFolderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            sLastDVDDir = openFolderDialog.SelectedPath;

            // The source type is switched, and both lists and the player are cleared, before the
            // disc is checked. A folder without a disc or with CSS still leaves an empty DVD view.
            eSourceType = eSOURCE_TYPE.SOURCE_TYPE_DVD;
            /* remove old */
            try
            {
                (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>).Clear();
            }
            catch
            {
            }
            CleanUpPlayer();
            listViewVideoFiles.Visibility = System.Windows.Visibility.Hidden;
            listViewVideoDVD.Visibility = System.Windows.Visibility.Visible;
            txtTabImageCount.Text = "DVD";
            try
            {
                (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>).Clear();
            }
            catch
            {
            }


            string sPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sPath += "MakeMe3D.xml";
            XmlDocument appSettings = new XmlDocument();
            appSettings.Load(sPath);
            XmlElement ndRoot = appSettings.DocumentElement;

            string sFolder = openFolderDialog.SelectedPath;
            // This keeps only the last character, so a backslash is appended unless the path
            // already ends with one, as "E:\" does.
            string sLastChar = sFolder.Remove(0, sFolder.Length - 1);
            if (sLastChar != "\\")
            {
                sFolder += "\\";
            }

            // Three layouts resolve to VIDEO_TS.IFO. A folder path containing VIDEO_TS gets the
            // file name appended. A folder holding VIDEO_TS.IFO directly also gets it appended.
            // Any other folder is taken as the disc root, so "E:\" becomes
            // "E:\VIDEO_TS\VIDEO_TS.IFO". Contains is case-sensitive, so a lower-case "video_ts"
            // folder takes the last branch.
            if (sFolder.Contains("VIDEO_TS"))
            {
                if (sFolder.Contains("VIDEO_TS.IFO"))
                {
                    sFolder = sFolder;
                }
                else
                {
                    sFolder += "VIDEO_TS.IFO";
                }
            }
            else
            {
                DirectoryInfo dir = new DirectoryInfo(sFolder);
                FileInfo[] fInfo = dir.GetFiles("VIDEO_TS.IFO");
                if (fInfo.Length > 0)
                {
                    sFolder += "VIDEO_TS.IFO";
                }
                else
                {
                    sFolder += "VIDEO_TS\\VIDEO_TS.IFO";
                }
            }

            FileInfo file = new FileInfo(sFolder);
            if (file.Exists == false)
            {
                XmlNode ndTEXT_NO_DISC = ndRoot.SelectSingleNode("/MakeMe3D/Messages/@TXT_NO_DISC");

                /* show dialog message */
                wndMessage theDialog = new wndMessage(ndTEXT_NO_DISC.Value);
                theDialog.ShowDialog();
                return;
            }

            bool bCSS;
            // Discs reported as CSS-protected are refused with a message and nothing is loaded.
            bCSS = cMedia.IsCSS(sFolder);

            if (bCSS == true)
            {
                XmlNode ndTEXT_CSS = ndRoot.SelectSingleNode("/MakeMe3D/Messages/@TXT_CSS");

                /* show dialog message */
                wndMessage theDialog = new wndMessage(ndTEXT_CSS.Value);
                theDialog.ShowDialog();
                return;
            }

            XmlNode ndTEXT_LOADING_DISC = ndRoot.SelectSingleNode("/MakeMe3D/Messages/@TXT_LOADING_DISC");

            /* show dialog message */
            wndMessage wndMsg = new wndMessage(ndTEXT_LOADING_DISC.Value);
            wndMsg.HideButtons();
            wndMsg.Show();

            cMedia.AnalyzeVideoDVD(this, sFolder);

            int iItemCount;
            iItemCount = listViewVideoDVD.Items.Count;
            // If the analysis produced no rows, the loading message closes and nothing is
            // selected.
            if (iItemCount <= 0)
            {
                wndMsg.Close();
                return;
            }

            Int64 lTicksMax = 0;
            int iIndexMax;
            iIndexMax = 0;
            int i;
            VideoDVDListItem vDVD;
            for (i = 0; i < iItemCount; i++)
            {
                vDVD = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[i];
                // Each title is reset to no rotation and no cut every time the disc is loaded.
                vDVD.Angle = 0;
                vDVD.AngleString = "0°";
                vDVD.CutString = "-";
                try
                {
                    // A placeholder cover is set first, so every row has an image when thumbnails
                    // are off or creating one fails.
                    vDVD.CoverLink = "Images\\Main\\" + "no_preview.png";
                }
                catch
                {
                }
                if (mainWindow.ucSettings.checkBoxThumbs.IsChecked == true)
                {
                    // Any exception while making the thumbnail, including a missing thumbnail
                    // object, falls back to the placeholder. Each thumbnail gets a random file
                    // name in sThumbPath, so titles never overwrite each other's images.
                    try {
                        string sRandomString;
                        sRandomString = System.IO.Path.GetRandomFileName();
                        sRandomString += ".jpg";
                        string sLink;
                        sLink = sThumbPath + sRandomString;

                        VideoThumbnail cThumb = new VideoThumbnail();
                        double dOffset;
                        dOffset = 0;
                        // The integer division runs before the cast, so the fraction is dropped.
                        // For example, 25,000,000 becomes 2, not 2.5. The slider offset is used
                        // only when the title is longer than it; otherwise the thumbnail is taken
                        // at offset 0 from the title start.
                        if ((double)(vDVD.lDuration / TimeSpan.TicksPerSecond) > mainWindow.ucSettings.thumbSlider.Value)
                        {
                            dOffset = mainWindow.ucSettings.thumbSlider.Value;
                        }
                        dOffset += (double)(vDVD.lStartTime / TimeSpan.TicksPerSecond);
                        HDX4VideoExplorer.IHDX4Thumbnail cThumbnail;
                        cThumb.GetThumbnailDVD(vDVD.FileLink, vDVD.iTitle, dOffset, out cThumbnail);
                        int iWeight = -100;
                        cThumbnail.GetImageWeight(out iWeight);
                        cThumbnail.Save(sLink, HDX4VideoExplorer.EHDX4DSBCImageFileFormat.H4DS_BCImageFile_jpg, 90);
                        vDVD.CoverLink = sLink;
                    }
                    catch
                    {
                        try
                        {
                            vDVD.CoverLink = "Images\\Main\\" + "no_preview.png";
                        }
                        catch
                        {
                        }
                    }
                }

                // This picks the longest title that has chapters. Because of >=, a tie goes to the
                // later title. If no title has chapters, index 0 stays selected.
                if ((vDVD.iNumberOfChapters > 0) && (vDVD.lDuration >= lTicksMax))
                {
                    lTicksMax = vDVD.lDuration;
                    iIndexMax = i;
                }
            }
            /* select index with max. duration */
            VideoDVDListItem obj = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iIndexMax];
            // The longest title is checked for conversion by default.
            obj.IsSelected = true;
            /* create childs selection */
            bool bCollapse;
            bCollapse = false;
            for (int j = 0; j < obj.iNumberOfChapters; j++)
            {
                // Each title row is followed directly by its chapter rows, so chapter j of the
                // title at index i sits at i + j + 1. Inserting any other row between them would
                // toggle the wrong items.
                VideoDVDListItem objChild = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iIndexMax + j + 1];
                if (objChild.Visibility == Visibility.Visible)
                {
                    objChild.Visibility = Visibility.Collapsed;
                    bCollapse = true;
                }
                else
                {
                    objChild.Visibility = Visibility.Visible;
                    bCollapse = false;
                }
            }
            if (bCollapse == true)
            {
                VideoDVDListItem objTitle = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iIndexMax];
                objTitle.TitleNode = "+";
            }
            else
            {
                VideoDVDListItem objTitle = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iIndexMax];
                objTitle.TitleNode = "-";
            }
            wndMsg.Close();

            // Resetting to -1 makes the next selection load the player even if it lands on the
            // index used before the reload.
            iDVDLastSelectedIndex = -1;
            if (listViewVideoDVD.SelectedIndex < 0)
            {
                // The longest title becomes the current row only when nothing is selected yet.
                listViewVideoDVD.SelectedIndex = iIndexMax;
            }
        }

        private void listViewVideoDVD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int iCount;
            iCount = listViewVideoDVD.Items.Count;
            if (iCount <= 0)
                return;

            if ((listViewVideoDVD.SelectedIndex < 0) || (listViewVideoDVD.SelectedIndex >= iCount))
                return;

            // Re-selecting the same index does not reload the player. iDVDLastSelectedIndex is
            // reset to -1 whenever the list is rebuilt or cleared, so the first selection after
            // that always loads.
            if (listViewVideoDVD.SelectedIndex == iDVDLastSelectedIndex)
            {
                return;
            }
            iDVDLastSelectedIndex = listViewVideoDVD.SelectedIndex;

            bDVDSelectionChanged = true;
            EnhancePlayer();
        }

        private void btnChapter_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int iSel;
            int iCount;
            iCount = listViewVideoDVD.Items.Count;
            if (iCount <= 0)
                return;

            if ((listViewVideoDVD.SelectedIndex < 0) || (listViewVideoDVD.SelectedIndex >= iCount))
                return;

            iSel = listViewVideoDVD.SelectedIndex;
            VideoDVDListItem obj = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSel];

            bool bCollapse = false;

            // A row with no chapters has nothing to expand, so clicking it changes nothing.
            if (obj.iNumberOfChapters <= 0)
                return;

            // Same toggle as on load. The title's "+"/"-" follows the state of its last chapter
            // row.
            for (int j = 0; j < obj.iNumberOfChapters; j++)
            {
                VideoDVDListItem objChild = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSel + j + 1];
                if (objChild.Visibility == Visibility.Visible)
                {
                    objChild.Visibility = Visibility.Collapsed;
                    bCollapse = true;
                }
                else
                {
                    objChild.Visibility = Visibility.Visible;
                    bCollapse = false;
                }
            }
            if (bCollapse == true)
            {
                VideoDVDListItem objTitle = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSel];
                objTitle.TitleNode = "+";
            }
            else
            {
                VideoDVDListItem objTitle = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSel];
                objTitle.TitleNode = "-";
            }
        }
        private void listViewVideoDVD_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Delete clears the whole DVD list, not only the selected rows.
                DVDItemDelete_Click(null, null);
            }
        }

        public void menuDVDInformation_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoDVD.Items.Count;
            if (iItemCount <= 0)
                return;
            if ((listViewVideoDVD.SelectedIndex < 0) || (listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count))
                return;
            if (listViewVideoDVD.Items.Count == 0)
                return;
            int iSel;
            iSel = listViewVideoDVD.SelectedIndex;
            VideoDVDListItem obj = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSel];
            // The DVD item goes in the second argument, and the file item slot is null.
            wndInformation wndInfo = new wndInformation(null, obj);
            wndInfo.ShowDialog();
        }

        private void menuDVDOpenPath_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoDVD.Items.Count;
            if (iItemCount <= 0)
                return;
            if ((listViewVideoDVD.SelectedIndex < 0) || (listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count))
                return;
            if (listViewVideoDVD.Items.Count == 0)
                return;
            int iSel;
            iSel = listViewVideoDVD.SelectedIndex;
            VideoDVDListItem obj = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSel];

            // Everything from the last backslash on is cut off, leaving the folder that holds the
            // FileLink file.
            string sFolderPath = obj.FileLink.Remove(obj.FileLink.LastIndexOf("\\"));

            Process.Start(sFolderPath);
        }

        private void menuDVDCheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoDVD.Items.Count <= 0)
                return;
            if ((listViewVideoDVD.SelectedIndex < 0) || (listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count))
                return;
            if (listViewVideoDVD.Items.Count == 0)
                return;

            int i;
            int iIndex;
            VideoDVDListItem vObj;
            int iCount;
            iCount = listViewVideoDVD.SelectedItems.Count;
            for (i = 0; i < iCount; i++)
            {
                iIndex = listViewVideoDVD.Items.IndexOf(listViewVideoDVD.SelectedItems[i]);
                vObj = listViewVideoDVD.Items[iIndex] as VideoDVDListItem;

                vObj.IsSelected = true;
            }
        }
        private void menuDVDUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoDVD.Items.Count <= 0)
                return;
            if ((listViewVideoDVD.SelectedIndex < 0) || (listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count))
                return;
            if (listViewVideoDVD.Items.Count == 0)
                return;

            int i;
            int iIndex;
            VideoDVDListItem vObj;
            int iCount;
            iCount = listViewVideoDVD.SelectedItems.Count;
            for (i = 0; i < iCount; i++)
            {
                iIndex = listViewVideoDVD.Items.IndexOf(listViewVideoDVD.SelectedItems[i]);
                vObj = listViewVideoDVD.Items[iIndex] as VideoDVDListItem;

                vObj.IsSelected = false;
            }
        }
        private void menuDVDCheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoDVD.Items.Count;
            if (iItemCount == 0)
                return;

            int i;
            for (i = 0; i < iItemCount; i++)
            {
                VideoDVDListItem obj = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[i];

                obj.IsSelected = true;
            }
        }
        private void menuDVDUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoDVD.Items.Count;
            if (iItemCount == 0)
                return;

            int i;
            for (i = 0; i < iItemCount; i++)
            {
                VideoDVDListItem obj = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[i];

                obj.IsSelected = false;
            }
        }

        public void DVDItemDelete_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoDVD.Items.Count;
            if (iItemCount == 0)
                return;

            (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>).Clear();
            iDVDLastSelectedIndex = -1;

            CleanUpPlayer();
        }

        private void menuCutDVDItem_Click(object sender, RoutedEventArgs e)
        {
            int iItemCount;
            iItemCount = listViewVideoDVD.Items.Count;
            if (iItemCount <= 0)
                return;
            if ((listViewVideoDVD.SelectedIndex < 0) || (listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count))
                return;

            iItemCount = listViewVideoDVD.Items.Count;
            if (iItemCount == 0)
                return;

            // The preview is stopped and its window hidden before the cut panel appears, so only
            // the cut player is shown.
            btnPlayerStop_Click(null, null);
            HideVideoWindow();

            gridCut.Visibility = System.Windows.Visibility.Visible;

            int iSel;
            iSel = listViewVideoDVD.SelectedIndex;

            VideoDVDListItem obj = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSel];

            // The selected language and subpicture are looked up by index in the item's ID
            // collections. The start time is divided with integer division, like the thumbnail
            // offset.
            contrCutPlayer.miniPlayer_OpenDVD(obj.FileLink, obj.iTitle, obj.ColLanguageIDs[obj.iSelectedLanguage], obj.ColSubpictureIDs[obj.iSelectedSubpicture], obj.lStartTime / TimeSpan.TicksPerSecond, false, 0, false, 0, mainWindow.ucSettings.sPreviewProfileLink);
        }

        public void HideVideoWindow()
        {
            ctrlPreviewPlayer.HidePlayerWindow(true);
        }

        public void ShowVideoWindow()
        {
            // The preview window is unhidden only when no overlaying panel (settings, register,
            // advanced, cut, convert) is visible.
            if ((mainWindow.ucSettings.IsVisible == false) && (mainWindow.Register_Border.IsVisible == false) && (gridAdvanced.IsVisible == false) && (gridCut.IsVisible == false) && (gridConvert.IsVisible == false))
            {
                ctrlPreviewPlayer.HidePlayerWindow(false);
            }
        }

        public void HideCutVideoWindow()
        {
            contrCutPlayer.HidePlayerWindow(true);
        }

        public void ShowCutVideoWindow()
        {
            // The cut panel is left out of this test because the cut player lives inside it.
            if ((mainWindow.ucSettings.IsVisible == false) && (mainWindow.Register_Border.IsVisible == false) && (gridAdvanced.IsVisible == false) && (gridConvert.IsVisible == false))
            {
                contrCutPlayer.HidePlayerWindow(false);
            }
        }

        public void mainWindow_LocationChanged(object sender, EventArgs e)
        {
        }

        public void mainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both player windows are resized together on every size change of the main window.
            ctrlPreviewPlayer.ResizePlayerWindow();
            contrCutPlayer.ResizePlayerWindow();
        }

        public void CleanUpPlayer()
        {
            ctrlPreviewPlayer.ClosePlayerWindow();
        }

        private void btnPlayerPlay_Click(object sender, RoutedEventArgs e)
        {
            perfTimer.Start();
            ctrlPreviewPlayer.btnPlayerPlay_Click(null, null);
        }

        private void btnPlayerStop_Click(object sender, RoutedEventArgs e)
        {
            ctrlPreviewPlayer.btnPlayerStop_Click(null, null);
        }

        private void btnPlayerPause_Click(object sender, RoutedEventArgs e)
        {
            ctrlPreviewPlayer.btnPlayerPause_Click(null, null);
        }

        private void slider_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The flag stays true from press to release of the slider thumb.
            bPositionChanged = true;
        }

        private void slider_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Seeking happens once, on release, to the slider's final value. A failed seek is
                // ignored, and the flag is cleared either way.
                ctrlPreviewPlayer.SetCurrentPosition(playerSlider.Value);
            }
            catch (Exception)
            {
            }
            bPositionChanged = false;
        }
    }
}
