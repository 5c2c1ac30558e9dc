/*
 * Manages numbered flowchart pages and turns their action chains into pose records, either to save
 * to an .shr file or to download to the robot. Each page is keyed by number in NameDict, Works,
 * Works_Strokes and Start_AR, and Last_Button_Num is the open page. Saving and downloading both
 * begin by copying the open workspace into Works. They then walk each page's connector chain from
 * its start item and flatten it into PosData records, marking where loops start and end.
 * Connecting opens the HID stream that downloads use and reads three default pose tables and a
 * version date from the device; a device-list change or a disconnect button later closes the
 * stream.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.IO.Ports;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;

using HidSharp;
using Microsoft.Win32;

namespace WPFPriviRel
{
    /// <summary>
    /// FlowChart.xaml 的交互逻辑
    /// </summary>
    public partial class FlowChartContent : Window
    {
        #region NumberControl的指令
        /// <summary>
        /// Handles a finished rename. An empty name, or a name already among NameDict's values, is
        /// rejected by calling ChangeName on the control again. Only an accepted new name is
        /// written to NameDict and to the control's Tag. A name equal to the old one changes
        /// nothing.
        /// </summary>
        private void currentNumber_NameChangedEvent(object sender, NumberControl.NameChangedEventArgs e)
        {
            var numbercontrol = sender as NumberControl;
            if (e.Name == string.Empty)
            {
                MessageBox.Show("Illegal Name");
                numbercontrol.ChangeName();
                return;
            }

            // The duplicate check runs only when the name really changed. If the unchanged name is
            // stored in NameDict for this page, it would otherwise match itself and be reported as
            // a duplicate.
            if (!(e.OldName.Equals(e.Name)))
            {

                if (NameDict.Values.Contains(numbercontrol.GetName()))
                {
                    MessageBox.Show("Duplicate Name，Rename Please");
                    numbercontrol.ChangeName();
                }
                else
                {
                    // The entry is keyed by page number, so this replaces the page's previous name
                    // instead of adding a second entry.
                    NameDict[numbercontrol.GetNumber()] = numbercontrol.GetName();
                    numbercontrol.Tag = numbercontrol.GetName();
                }
            }
        }

        /// <summary>
        /// Context-menu handler. The MenuItem's Tag holds the page number as text and is parsed
        /// with int.Parse, so a Tag that is not numeric throws before anything is removed.
        /// </summary>
        private void NumberControlDelete(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            int index = int.Parse(item.Tag.ToString());
            // Stops at the first control carrying that number and breaks right after removing it,
            // because going on with a foreach over Children after Remove would fail once the
            // collection has changed.
            foreach (NumberControl n in NumberContainer.Children)
            {

                if (n.GetNumber() == index)
                {
                    int k = n.GetNumber();
                    // The four per-page dictionaries drop the key together so that none keeps data
                    // for a deleted page. Removing a key that is absent, as for a page never
                    // saved, returns false and does nothing.
                    NameDict.Remove(k);

                    Works.Remove(k);
                    Start_AR.Remove(k);
                    Works_Strokes.Remove(k);
                    NumberContainer.Children.Remove(n);
                    break;
                }
            }
            // When the open page is deleted, the workspace moves to the lowest remaining number
            // and restores its saved elements and strokes, if it has any: a page that was empty
            // when saved or downloaded keeps its name but has no entry in Works.
            if (Last_Button_Num == index)
            {
                WorkSpace.Children.Clear();
                WorkSpace.Strokes.Clear();
                if (NameDict.Count > 0)
                {
                    // Lowest remaining key: with pages 3 and 5 left after a delete, page 3 becomes
                    // current and both text boxes show its name.
                    Last_Button_Num = NameDict.Keys.Min();
                    NumberNow.Text = NameDict[NameDict.Keys.Min()];
                    JumpToNumber.Text = NameDict[NameDict.Keys.Min()];
                    if (Works.ContainsKey(NameDict.Keys.Min()))
                    {
                        foreach (UIElement ui in Works[NameDict.Keys.Min()])
                        {
                            if (ui != null)
                                WorkSpace.Children.Add(ui);
                        }
                        // Works_Strokes is indexed without its own check. This relies on save and
                        // download always adding or removing a page in Works and Works_Strokes
                        // together.
                        foreach (Stroke stroke in Works_Strokes[NameDict.Keys.Min()])
                        {
                            if (stroke != null)
                                WorkSpace.Strokes.Add(stroke);
                        }
                    }
                }
                else
                {
                    // With no pages left the view falls back to page 1 and shows "1", but no
                    // NameDict entry is created for it here.
                    Last_Button_Num = 1;
                    NumberNow.Text = "1";
                    JumpToNumber.Text = "1";
                }
            }
        }

        /// <summary>
        /// Finds the page control whose number matches the menu item's Tag and calls ChangeName on
        /// it. Validation of the new name happens in currentNumber_NameChangedEvent.
        /// </summary>
        private void NumberControlRename(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            int index = int.Parse(item.Tag.ToString());
            foreach (NumberControl n in NumberContainer.Children)
            {
                if (n.GetNumber() == index)
                {
                    n.ChangeName();
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Takes a snapshot of the open page, asks for a target file, then flattens every page that
        /// has a connected start item into one list of PosData. If the dialog is cancelled,
        /// FileName stays empty and nothing is written, but the snapshot has already been stored.
        /// </summary>
        private void SaveFileImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A non-empty workspace is copied into new arrays sized to the current element and
            // stroke counts. The 100-slot arrays added just before are replaced at once, so only
            // the counted items are kept.
            if (WorkSpace.Children.Count != 0)
            {
                if (!Works.ContainsKey(Last_Button_Num))
                {
                    Works.Add(Last_Button_Num, new UIElement[100]);
                }
                Works[Last_Button_Num] = new UIElement[WorkSpace.Children.Count];
                WorkSpace.Children.CopyTo(Works[Last_Button_Num], 0);
                if (!Works_Strokes.ContainsKey(Last_Button_Num))
                {
                    Works_Strokes.Add(Last_Button_Num, new Stroke[100]);
                }
                Works_Strokes[Last_Button_Num] = new Stroke[WorkSpace.Strokes.Count];
                WorkSpace.Strokes.CopyTo(Works_Strokes[Last_Button_Num], 0);
            }
            else
            {
                // An empty workspace removes the page's saved elements, strokes and start item.
                // The page then drops out of the export but keeps its name in NameDict.
                if (Works.ContainsKey(Last_Button_Num))
                {
                    Works.Remove(Last_Button_Num);
                    Start_AR.Remove(Last_Button_Num);
                    Works_Strokes.Remove(Last_Button_Num);
                }
            }
            SaveFileDialog sf = new SaveFileDialog();
            sf.Filter = "shr Files(*.shr)|*.shr";
            sf.Title = "Save File";
            sf.ShowDialog();
            if (sf.FileName != "")
            {
                int Number_now = -1;
                PosData[] PosDatas = new PosData[1];
                Collection<PosData> Poses = new Collection<PosData>();
                // The scan bound is one past the highest key in Works, but at least 25. With keys
                // {3, 40} it visits pages 0 to 40; with keys {2, 5} it visits 0 to 24.
                int Maxnumber = 0;
                foreach (var key in Works.Keys)
                {
                    if (Maxnumber < key)
                    {
                        Maxnumber = key;
                    }
                }
                Maxnumber++;
                if (Maxnumber < 25)
                {
                    Maxnumber = 25;
                }
                for (int i = 0; i < Maxnumber; i++)
                {
                    // A page with no start item, or whose start item has no outgoing link, adds no
                    // records.
                    if (!Start_AR.ContainsKey(i))
                    { continue; }
                    else
                    {
                        if (!Start_AR[i].Item_Connected)
                        {
                            continue;
                        }
                    }
                    if (Start_AR[i].Item_Connected)
                    {
                        // Every record from this chain is tagged with the start item's
                        // Item_Belonged value, not with the loop index i.
                        Number_now = Start_AR[i].Item_Belonged;
                        var Next_AR = Start_AR[i];//需要一个ActionRectangle来遍历，没有麻烦，而且必须是对象类型
                        #region 第一次添加
                        PosData PD = new PosData();
                        PD.number = Number_now;
                        PD.Speed = Start_AR[i].Item_Speed;
                        PD.Delay = Start_AR[i].Item_Delay;
                        PD.Music_State = Start_AR[i].Item_Music_State;
                        PD.Music_Number = Start_AR[i].Item_Music_Number;
                        PD.Pos = new int[24];
                        for (int j = 0; j < 24; j++)
                        {
                            // Each of the 24 saved joints is the item's Position plus the matching
                            // Proof_Positions entry, truncated toward zero by the cast. For
                            // example, 12.7 plus 100 gives 112.
                            PD.Pos[j] = (int)(Start_AR[i].Position[j] + Proof_Positions[j]);
                        }
                        Poses.Add(PD);
                        // conn tracks the walk. Each pass of the loop below consumes the item at
                        // conn.Child and then moves conn to that item's outgoing connector.
                        Connector conn = Next_AR._connect_to;//只有Action有Connetor，JumpTo、反复、结束没有
                        bool circle = true;
                        #endregion
                        #region 循环添加
                        // Each pass picks a branch by connector type. It then either moves on or
                        // sets circle to false when the next outgoing connector has no Child.
                        while (circle)//针对带循环的情况进行修改
                        {
                            // Both of these connector types end at an action item, so the child is
                            // read as an ActionRectangle.
                            if (conn.ConnectionType == (int)ConnectionType.PosItemSourceToPosItemSink || conn.ConnectionType == (int)ConnectionType.LoopItemSourceToPosItemSink)
                            {
                                ActionRectangle TheChild = conn.Child as ActionRectangle;
                                PosData PD1 = new PosData();
                                PD1.number = Number_now;
                                PD1.Speed = TheChild.Item_Speed;
                                PD1.Delay = TheChild.Item_Delay;
                                PD1.Music_State = TheChild.Item_Music_State;
                                PD1.Music_Number = TheChild.Item_Music_Number;
                                PD1.Pos = new int[24];
                                for (int j = 0; j < 24; j++)
                                {
                                    PD1.Pos[j] = (int)(TheChild.Position[j] + Proof_Positions[j]);

                                }
                                // An action that was never set is still saved, as a placeholder
                                // pose equal to Proof_Positions with speed 30, delay 0 and default
                                // music fields. This way every action in the chain yields one
                                // record.
                                if (TheChild._Is_Seted)
                                {
                                    Poses.Add(PD1);
                                }
                                else
                                {
                                    PosData PD2 = new PosData();
                                    PD2.number = Number_now;
                                    PD2.Speed = 30;//速度
                                    PD2.Delay = 0;//延时
                                    PD2.Pos = new int[24];//姿态
                                    for (int j = 0; j < 24; j++)
                                    {
                                        PD2.Pos[j] = (int)(Proof_Positions[j]);

                                    }
                                    Poses.Add(PD2);
                                }
                                if (TheChild._connect_to.Child == null)
                                {
                                    circle = false;
                                }
                                else
                                {
                                    conn = TheChild._connect_to;
                                }
                            }
                            else if (conn.ConnectionType == (int)ConnectionType.PosItemSourceToLoopItemSink || conn.ConnectionType == (int)ConnectionType.LoopItemSourceToLoopItemSink)  //the types 2，3 are loop_start and loop_circle,so there maybe some difficulties to save 
                            {

                                // These connector types end at a loop item. Its PosesinLoop array
                                // holds the actions inside the loop.
                                LoopItemVerLabView ChildLooper = conn.Child as LoopItemVerLabView;
                                if (ChildLooper.Loop_Seted)
                                {
                                    //计算入循环的姿态数
                                    int loops = 0;
                                    // The item count comes from Item_Content, not from the array
                                    // length, and items are read by position from PosesinLoop. An
                                    // unset entry becomes a placeholder that carries the same loop
                                    // flags.
                                    loops = ChildLooper.Item_Content;
                                    // With fewer than two items, the loop body is not saved at all
                                    // and the walk continues after the loop.
                                    if (loops < 2)
                                    {
                                        if (ChildLooper._connect_to.Child == null)
                                        {
                                            circle = false;
                                        }
                                        else
                                        {
                                            conn = ChildLooper._connect_to;
                                        }
                                    }
                                    else  //若子项数大于或等于2
                                    {
                                        // Every record from the loop body carries Loop_Number as
                                        // Loop_Time; the first is flagged Is_Loop_Start and the
                                        // last Is_Loop_End. With Item_Content 3, PosesinLoop[0] is
                                        // the start, [1] the middle and [2] the end. With
                                        // Item_Content 2 there is no middle record.
                                        int LoopNumber = ChildLooper.Loop_Number;
                                        //处理入循环的第一个
                                        if (ChildLooper.PosesinLoop.Length > 1)
                                        {
                                            // The start record is written only when PosesinLoop
                                            // has more than one slot; the end record below is
                                            // written either way.
                                            ActionRectangle TheChild = ChildLooper.PosesinLoop[0];

                                            PosData PD1 = new PosData();//PosData类型用于存取 pos,  number,  speed, delay
                                            PD1.number = Number_now;
                                            PD1.Speed = TheChild.Item_Speed;
                                            PD1.Delay = TheChild.Item_Delay;
                                            PD1.Music_State = TheChild.Item_Music_State;
                                            PD1.Music_Number = TheChild.Item_Music_Number;
                                            PD1.Pos = new int[24];
                                            PD1.Loop_Time = LoopNumber;
                                            PD1.Is_Loop_Start = true;
                                            for (int j = 0; j < 24; j++)
                                            {
                                                PD1.Pos[j] = (int)(TheChild.Position[j] + Proof_Positions[j]);
                                            }
                                            if (TheChild._Is_Seted)
                                            {
                                                Poses.Add(PD1);
                                            }
                                            else
                                            {
                                                PosData PD2 = new PosData();
                                                PD2.number = Number_now;
                                                PD2.Speed = 30;//速度
                                                PD2.Delay = 0;//延时
                                                PD2.Pos = new int[24];//姿态
                                                PD2.Loop_Time = LoopNumber;
                                                PD2.Is_Loop_Start = true;
                                                for (int j = 0; j < 24; j++)
                                                {
                                                    PD2.Pos[j] = (int)(Proof_Positions[j]);

                                                }
                                                Poses.Add(PD2);
                                            }
                                        }
                                        //处理入循环的第二个到结尾的第二个
                                        for (int j = 1; j < loops - 1; j++)
                                        {
                                            // Middle items run from index 1 to loops - 2. The
                                            // joint loop uses k here because j already holds the
                                            // item index.
                                            ActionRectangle TheChild = ChildLooper.PosesinLoop[j];

                                            PosData PD1 = new PosData();//PosData类型用于存取 pos,  number,  speed, delay
                                            PD1.number = Number_now;
                                            PD1.Speed = TheChild.Item_Speed;
                                            PD1.Delay = TheChild.Item_Delay;
                                            PD1.Music_State = TheChild.Item_Music_State;
                                            PD1.Music_Number = TheChild.Item_Music_Number;
                                            PD1.Pos = new int[24];
                                            PD1.Loop_Time = LoopNumber;
                                            for (int k = 0; k < 24; k++)
                                            {
                                                PD1.Pos[k] = (int)(TheChild.Position[k] + Proof_Positions[k]);
                                            }
                                            if (TheChild._Is_Seted)
                                            {
                                                Poses.Add(PD1);
                                            }
                                            else
                                            {
                                                PosData PD2 = new PosData();
                                                PD2.number = Number_now;
                                                PD2.Speed = 30;//速度
                                                PD2.Delay = 0;//延时
                                                PD2.Pos = new int[24];//姿态
                                                PD2.Loop_Time = LoopNumber;
                                                for (int k = 0; k < 24; k++)
                                                {
                                                    PD2.Pos[k] = (int)(Proof_Positions[k]);

                                                }
                                                Poses.Add(PD2);
                                            }
                                        }
                                        //最后一个与起始不相等：则加上相应的属性
                                        ActionRectangle TheChild2 = ChildLooper.PosesinLoop[loops - 1];

                                        // The last record reads PosesinLoop[loops - 1] and is the
                                        // only one flagged Is_Loop_End.
                                        PosData PD3 = new PosData();//PosData类型用于存取 pos,  number,  speed, delay
                                        PD3.Is_Loop_End = true;
                                        PD3.number = Number_now;
                                        PD3.Speed = TheChild2.Item_Speed;
                                        PD3.Delay = TheChild2.Item_Delay;
                                        PD3.Music_State = TheChild2.Item_Music_State;
                                        PD3.Music_Number = TheChild2.Item_Music_Number;
                                        PD3.Pos = new int[24];
                                        PD3.Loop_Time = LoopNumber;
                                        for (int j = 0; j < 24; j++)
                                        {
                                            PD3.Pos[j] = (int)(TheChild2.Position[j] + Proof_Positions[j]);
                                        }
                                        if (TheChild2._Is_Seted)
                                        {
                                            Poses.Add(PD3);
                                        }
                                        else
                                        {
                                            PosData PD2 = new PosData();
                                            PD2.number = Number_now;
                                            PD2.Speed = 30;//速度
                                            PD2.Delay = 0;//延时
                                            PD2.Pos = new int[24];//姿态
                                            PD2.Loop_Time = LoopNumber;
                                            PD2.Is_Loop_End = true;
                                            for (int j = 0; j < 24; j++)
                                            {
                                                PD2.Pos[j] = (int)(Proof_Positions[j]);

                                            }
                                            Poses.Add(PD2);
                                        }


                                        if (ChildLooper._connect_to.Child == null)
                                        {
                                            circle = false;
                                        }
                                        else
                                        {
                                            conn = ChildLooper._connect_to;
                                        }
                                    }
                                }
                                else
                                {
                                    // An unset loop is skipped when it links onward.
                                    if (ChildLooper.Item_Connected)//如果有下个链接就往下跳
                                    {
                                        conn = ChildLooper._connect_to;
                                    }
                                    else
                                    {
                                        // Without an onward link the walk stops. First, this pass
                                        // counts the records whose number equals the page index i.
                                        // If exactly one is found, the most recently added record
                                        // is removed.
                                        int TempIndex = 0;
                                        for (int j = 0; j < Poses.Count; j++)
                                        {
                                            if (Poses[j].number == i)
                                            {
                                                TempIndex++;
                                            }
                                        }


                                        if (TempIndex == 1)
                                        {
                                            Poses.RemoveAt(Poses.Count-1);
                                        }


                                        //若没有下个链接就结束
                                        circle = false;
                                    }
                                }
                            }
                        }
                        #endregion
                        // PosDatas is rebuilt from the whole list after each page, so after the
                        // scan it holds every page's records in page order. If no page qualifies,
                        // it stays the one-element array created at the start, whose only entry is
                        // null.
                        PosDatas = new PosData[Poses.Count];
                        for (int j = 0; j < Poses.Count; j++)
                        {
                            PosDatas[j] = Poses[j];
                        }

                    }
                }
                // The records, the file name, Proof_Positions and NameDict are all handed to
                // SHRFileSaver together.
                shrFileIO.SHRFileSaver(PosDatas, sf.FileName, Proof_Positions, NameDict);
            }
        }

        /// <summary>
        /// Opens the robot link. iStream is assigned even when the result is null. On success,
        /// CopyTo writes the defaults into the existing Proof arrays, which keep their identity and
        /// must hold at least 24 entries each.
        /// </summary>
        private void ConnectImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            iStream = ConnectRobotWithUSB(out Default_Positions, out Default_JeepPositions, out Default_WalkPositions);
            if (iStream != null)  //只检测是否连上，判定方法是否成功接收过去的信息并获取正确的指令数
            {
                Default_Positions.CopyTo(Proof_Positions, 0);
                Default_JeepPositions.CopyTo(Proof_JeepPositions, 0);
                Default_WalkPositions.CopyTo(Proof_WalkPositions, 0);

                // After a successful connect, the device commands become available and Connect is
                // disabled while the stream stays open.
                Is_Connected = true;
                DownloadImg.IsEnabled = true;
                ConnectImg.IsEnabled = false;
                DisconnectImg.IsEnabled = true;
                UpLoadImg.IsEnabled = true;
                ClearPosImg.IsEnabled = true;
                SetDefaultImg.IsEnabled = true;
                NumberSetImg.IsEnabled = true;
                FreeModeBtn.IsEnabled = true;
                USBModeImg.IsEnabled = true;
                ShowMessage(0);
            }
            else
            {
                ShowMessage(1);
            }
        }

        #region OtherFunction
        /// <summary>
        /// 0表示连接成功，1表示数据读取错误
        /// </summary>
        /// <param name="type"></param>
        private void ShowMessage(int type)
        {
            // Only type 0 and type 1 set text. Any other value shows the grid with whatever title
            // and content it held before.
            switch (type)
            {
                case 0:
                    MessageTitle.Text = "Tips";
                    MessageContent.Text = "Successful connection";
                    break;
                case 1:
                    MessageTitle.Text = "Error";
                    MessageContent.Text = "Link error";
                    break;
                default:
                    break;
            }
            WarningGrid.Visibility = System.Windows.Visibility.Visible;

        }

        /// <summary>
        /// Runs when the local device list changes. While connected, it looks for a device with the
        /// same vendor and product ids that ConnectRobotWithUSB matches. If none is found, it
        /// requests a disconnect.
        /// </summary>
        private void Local_Changed(object sender, DeviceListChangedEventArgs e)
        {
            if (Is_Connected)
            {
                bool found = false;
                var list = DeviceList.Local;
                var devs = list.GetHidDevices().ToArray();
                foreach (var dev in devs)
                {
                    if (DeviceFilterHelper.MatchHidDevices(dev, 1155, 22352, null, null))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found && Is_Connected)
                {
                    // The disconnect goes through usbWorker.ReportProgress, so it runs in
                    // usbWorker_ProgressChanged, which BackgroundWorker raises through its own
                    // context, not inside this device-event handler.
                    usbWorker.ReportProgress(0);
                }
            }
        }

        private void usbWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // Any exception from disconnect is only written to the console, so a failed
                // disconnect shows nothing on screen.
                disconnect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Connect the robot with the software via the USB controler
        /// 根据传回来的出厂默认数据初始化Proof_Postions，Proof_JeepPositions，Proof_WalkPositions
        /// </summary>
        /// <param name="Default_Positions">out</param>
        /// <param name="Default_JeepPositions">out</param>
        /// <param name="default_WalkPositions">out</param>
        /// <returns></returns>
        private HidStream ConnectRobotWithUSB(out double[] Default_Positions, out double[] Default_JeepPositions, out double[] default_WalkPositions)
        {
            // Returns an open stream only when the device answered both requests and all four
            // checks passed. A failed write or read, or fewer than three table reports, closes the
            // stream and returns null at once.
            HidStream hidStream = null;
            // The out arrays are always allocated. After a failure the caller gets 24 zeros rather
            // than null, and a table whose header is never found also stays all zeros.
            Default_Positions = new double[24];
            Default_JeepPositions = new double[24];
            default_WalkPositions = new double[24];
            var list = DeviceList.Local;
            var devs = list.GetHidDevices().ToArray();
            // Every matching device is tried in turn, and hidStream holds the outcome for the last
            // one processed. A failed write or read on any of them returns null at once.
            foreach (var dev in devs)
            {
                //匹配设备vid = 0x0483, pid = 0x5750;
                bool matched = DeviceFilterHelper.MatchHidDevices(dev, 1155, 22352, null, null);

                // 1155 and 22352 are the decimal forms of the vendor and product ids named in the
                // comment above.
                if (matched)
                {
                    Console.WriteLine("find device");
                    //尝试打开设备的输入输出流 stream
                    if (dev.TryOpen(out HidStream deviceStream))
                    {
                        //匹配成功
                        hidStream = deviceStream;

                        /* ================读All Dynamixel Data have a try===============*/
                        byte[] readAllDynamixelData = new byte[6] { 0x00, 0xff, 0xff, 0x02, 0xf5, 0xf7 };
                        try
                        {
                            // A write failure closes the stream and returns null without trying
                            // any further devices.
                            hidStream.Write(readAllDynamixelData);
                        }
                        catch (Exception e)
                        {
                            hidStream.Close();
                            return null;
                        }
                        /*==============================================================*/
                        bool circle = true;
                        Collection<byte[]> returnDataPackage = new Collection<byte[]>();
                        // Blocks the calling thread, which for the connect button is the UI
                        // thread, for one second before the first read.
                        Thread.Sleep(1000);
                        // Reports are read every 10 ms until one holds 0x4f followed by 0x4b before
                        // any frame header. That report only ends the exchange and is not stored.
                        // The parsing below reads the first three stored reports as the positions,
                        // Jeep and walk tables, in that order.
                        while (circle)
                        {
                            Thread.Sleep(10);
                            byte[] tempData = new byte[64];

                            try
                            {
                                hidStream.Read(tempData, 0, 64);
                            }
                            catch(Exception e)
                            {
                                hidStream.Close();
                                return null;
                            }
                            for (int j = 1; j < 64; j++)
                            {
                                // Bytes after a frame header are pose data, however they read.
                                if (tempData[j] == 0xff && tempData[j - 1] == 0xff)
                                {
                                    break;
                                }
                                if (tempData[j] == 0x4b && tempData[j - 1] == 0x4f)
                                {
                                    circle = false;
                                }
                            }
                            if (circle)
                            {
                                returnDataPackage.Add(tempData);
                            }
                        }
                        // Fewer than three stored reports means at least one table is missing, so
                        // the stream is closed and null is returned.
                        if (returnDataPackage.Count < 3)
                        {
                            hidStream.Close();
                            return null;
                        }

                        int checkWhetherHasFullItems = 0;

                        // A header pair must end before index 38 so that 24 bytes fit from j+3: at
                        // j = 37 the copy reads bytes 40 to 63. Array.Copy widens each byte to a
                        // double, so every entry is between 0 and 255.
                        for (int j = 1; j < 64; j++)
                        {
                            if ((returnDataPackage[0][j] == 0xff) && (returnDataPackage[0][j - 1] == 0xff) && (j < 38))
                            {//判定返回值包的有效性
                                Array.Copy(returnDataPackage[0], j + 3, Default_Positions, 0, 24);


                                // Each qualifying header pair adds one to the count. A report with
                                // two such pairs counts twice, and its later pair overwrites the
                                // copy; the total must be exactly 4 further down.
                                checkWhetherHasFullItems++;
                            }
                        }
                        // The same parse runs on the second report for the Jeep table and then on
                        // the third report for the walk table.
                        for (int j = 1; j < 64; j++)
                        {
                            if ((returnDataPackage[1][j] == 0xff) && (returnDataPackage[1][j - 1] == 0xff) && (j < 38))
                            {//判定返回值包的有效性
                                Array.Copy(returnDataPackage[1], j + 3, Default_JeepPositions, 0, 24);
                                checkWhetherHasFullItems++;
                            }
                        }
                        for (int j = 1; j < 64; j++)
                        {
                            if ((returnDataPackage[2][j] == 0xff) && (returnDataPackage[2][j - 1] == 0xff) && (j < 38))
                            {//判定返回值包的有效性
                                Array.Copy(returnDataPackage[2], j + 3, default_WalkPositions, 0, 24);
                                checkWhetherHasFullItems++;
                            }
                        }
                        /*===========================读2.0版本时间================*/
                        Thread.Sleep(100);  //转换模式情况延时
                        // After a 100 ms pause, a second request asks for the version date. Its
                        // reply is read 100 ms after the write.
                        byte[] readSofVersionDate = new byte[6] { 0x00, 0xff, 0xff, 0x02, 0xf8, 0xfa };
                        byte[] tempReadBackVersion = new byte[64];
                        try
                        {
                            hidStream.Write(readSofVersionDate);
                            Thread.Sleep(100);  //等待写入情况延时
                            hidStream.Read(tempReadBackVersion);
                        }
                        catch (Exception e)
                        {
                            hidStream.Close();
                            return null;
                        }
                        // In the reply, the byte after the header gives a length n, and n bytes
                        // starting at that length byte go to checkSum with the byte right after
                        // them. With the header at 1 and 2 and n = 12, temp holds bytes 3 to 14
                        // and the checksum is byte 15.
                        for (int k = 1; k < 64; k++)
                        {
                            if (tempReadBackVersion[k] == 0xff && tempReadBackVersion[k - 1] == 0xff)
                            {//判定返回值包的有效性
                                int dataLength = tempReadBackVersion[k + 1];
                                byte[] temp = new byte[dataLength];
                                Array.Copy(tempReadBackVersion, k + 1, temp, 0, dataLength);
                                bool ifEqual = UsbDataTransfer.checkSum(temp, tempReadBackVersion[k + 1 + dataLength]);
                                if (ifEqual)   //sum_right
                                {
                                    // The first two bytes of temp, the length byte and the byte
                                    // after it, are dropped, and the rest is decoded as GB2312
                                    // text.
                                    byte[] removeByteone = new byte[dataLength - 2];
                                    Array.Copy(temp, 2, removeByteone, 0, dataLength - 2);
                                    string versionDate2 = Encoding.GetEncoding("gb2312").GetString(removeByteone);
                                    string[] dataString = versionDate2.Split('-');
                                    try
                                    {
                                        // The text is split on '-'. The first part without its
                                        // first two characters is the year, followed by month and
                                        // day. A parse or range error shows a message and leaves
                                        // the count short of 4.
                                        currentVersionDate = new DateTime(int.Parse(dataString[0].Substring(2)), int.Parse(dataString[1]), int.Parse(dataString[2]));
                                        checkWhetherHasFullItems++;
                                    }
                                    catch (Exception e)
                                    {
                                        MessageBox.Show("Error: Version Info Wrong, Please Reconnect.");
                                    }
                                }
                            }
                        }


                        // The count reaches exactly 4 only with three tables and one version date.
                        // Any other total closes this device's stream and makes hidStream null.
                        if (checkWhetherHasFullItems != 4)
                        {
                            //不能找到4个索引，则表明系统判定失败，将其断开连接，重置为false
                            hidStream.Close();
                            Thread.Sleep(100);
                            hidStream = null;
                        }
                    }
                }
            }
            return hidStream;
        }

        /// <summary>
        /// Sends a command, which the inline comment calls a servo lock, and waits 100 ms before
        /// disconnect closes the link. It writes to iStream directly, relying on ConnectImg having
        /// enabled this button only after a successful connect.
        /// </summary>
        private void DisconnectImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            byte[] tempRobotSendData = new byte[6] { 0x00, 0xff, 0xff, 0x02, 0xf6, 0xf8 };  //上锁舵机指令
            iStream.Write(tempRobotSendData);
            Thread.Sleep(100);
            disconnect();
        }

        private void USBModeImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {


            // Follows the same pattern with a different command, which the inline comment
            // describes as a mode switch, then disconnects.
            byte[] tempRobotSendData = new byte[6] { 0x00, 0xff, 0xff, 0x02, 0xf9, 0xfb };  //转移到usb模式
            iStream.Write(tempRobotSendData);
            Thread.Sleep(100);
            disconnect();

        }

        #endregion
        /// <summary>
        /// Works like the save handler, with four differences. It also adds the open page's name to
        /// NameDict when missing. It sends poses without adding Proof_Positions. It skips unset
        /// actions instead of writing placeholders. The result goes to a modal DownloadWindow.
        /// </summary>
        private void DownloadImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            #region track Proof_Position//追踪位置改变的数组
            if (WorkSpace.Children.Count != 0)
            {
                if (!Works.ContainsKey(Last_Button_Num))
                {
                    Works.Add(Last_Button_Num, new UIElement[100]);
                }
                Works[Last_Button_Num] = new UIElement[WorkSpace.Children.Count];
                WorkSpace.Children.CopyTo(Works[Last_Button_Num], 0);
                if (!Works_Strokes.ContainsKey(Last_Button_Num))
                {
                    Works_Strokes.Add(Last_Button_Num, new Stroke[100]);
                }
                Works_Strokes[Last_Button_Num] = new Stroke[WorkSpace.Strokes.Count];
                WorkSpace.Strokes.CopyTo(Works_Strokes[Last_Button_Num], 0);
                // The name is registered only when the workspace is not empty; an empty page is
                // not added to NameDict here.
                if (!NameDict.ContainsKey(Last_Button_Num))
                {
                    NameDict.Add(Last_Button_Num, NumberNow.Text);
                }
            }
            else
            {
                if (Works.ContainsKey(Last_Button_Num))
                {
                    Works.Remove(Last_Button_Num);
                    Start_AR.Remove(Last_Button_Num);
                    Works_Strokes.Remove(Last_Button_Num);
                }
            }
            int Number_now = -1;
            // Starts empty, so if no page qualifies the window receives an empty array.
            PosData[] PosDatas = new PosData[0];
            Collection<PosData> Poses = new Collection<PosData>();
            int Maxnumber = 0;
            foreach (var key in Works.Keys)
            {
                if (Maxnumber < key)
                {
                    Maxnumber = key;
                }
            }
            Maxnumber++;
            if (Maxnumber < 25)
            {
                Maxnumber = 25;
            }
            for (int i = 0; i < Maxnumber; i++)
            {
                if (!Start_AR.ContainsKey(i))
                { continue; }
                else
                {
                    if (!Start_AR[i].Item_Connected)
                    {
                        continue;
                    }
                }
                if (Start_AR[i].Item_Connected)
                {
                    Number_now = Start_AR[i].Item_Belonged;
                    var Next_AR = Start_AR[i];//需要一个ActionRectangle来遍历，没有麻烦，而且必须是对象类型
                    #region 第一次添加
                    PosData PD = new PosData();
                    PD.number = Number_now;
                    PD.Speed = Start_AR[i].Item_Speed;
                    PD.Delay = Start_AR[i].Item_Delay;
                    PD.Music_State = Start_AR[i].Item_Music_State;
                    PD.Music_Number = Start_AR[i].Item_Music_Number;
                    PD.Pos = new int[24];
                    for (int j = 0; j < 24; j++)
                    {
                        // Positions are sent as stored, truncated to int, without adding
                        // Proof_Positions; the window receives Proof_Positions separately.
                        PD.Pos[j] = (int)(Start_AR[i].Position[j]);
                    }
                    Poses.Add(PD);
                    Connector conn = Next_AR._connect_to;//只有Action有Connetor，JumpTo、反复、结束没有
                    bool circle = true;

                    #endregion
                    #region 循环添加
                    while (circle)//针对带循环的情况进行修改
                    {
                        if (conn.ConnectionType == (int)ConnectionType.PosItemSourceToPosItemSink || conn.ConnectionType == (int)ConnectionType.LoopItemSourceToPosItemSink)
                        {
                            ActionRectangle TheChild = conn.Child as ActionRectangle;

                            PosData PD1 = new PosData();
                            PD1.number = Number_now;
                            PD1.Speed = TheChild.Item_Speed;
                            PD1.Delay = TheChild.Item_Delay;
                            PD1.Music_State = TheChild.Item_Music_State;
                            PD1.Music_Number = TheChild.Item_Music_Number;
                            PD1.Pos = new int[24];
                            for (int j = 0; j < 24; j++)
                            {
                                PD1.Pos[j] = (int)(TheChild.Position[j]);

                            }
                            // An unset action adds no record, but the walk still moves past it to
                            // its outgoing connector.
                            if (TheChild._Is_Seted)
                            {
                                Poses.Add(PD1);
                            }
                            if (TheChild._connect_to.Child == null)
                            {
                                circle = false;
                            }
                            else
                            {
                                conn = TheChild._connect_to;
                            }
                        }
                        else if (conn.ConnectionType == (int)ConnectionType.PosItemSourceToLoopItemSink || conn.ConnectionType == (int)ConnectionType.LoopItemSourceToLoopItemSink)  //the types 2，3 are loop_start and loop_circle,so there maybe some difficulties to save 
                        {

                            LoopItemVerLabView ChildLooper = conn.Child as LoopItemVerLabView;
                            if (ChildLooper.Loop_Seted)
                            {//入循环确定
                                //计算入循环的姿态数
                                int loops = 0;
                                // Only non-null, set items are counted, and the reads below take
                                // them in order from Set_Items, so an unset item anywhere is
                                // skipped and the first and last set items carry the flags.
                                List<ActionRectangle> Set_Items = new List<ActionRectangle>();
                                foreach (ActionRectangle a in ChildLooper.PosesinLoop)
                                {
                                    if (a != null)
                                    {
                                        if (a._Is_Seted)
                                        {
                                            loops++;
                                            Set_Items.Add(a);
                                        }
                                    }
                                }
                                // Fewer than two set items skips the loop body, as in the save
                                // path.
                                if (loops < 2)
                                //如果内部小于2的话
                                {
                                    if (ChildLooper._connect_to.Child == null)
                                    {
                                        circle = false;
                                    }
                                    else
                                    {
                                        conn = ChildLooper._connect_to;
                                    }
                                }
                                else  //若子项数大于或等于2
                                {
                                    // For example, PosesinLoop = [A set, B unset, C set, null]
                                    // gives Set_Items [A, C] and loops 2. A becomes the loop
                                    // start, there is no middle record, and C becomes the loop
                                    // end.
                                    int LoopNumber = ChildLooper.Loop_Number;
                                    //处理入循环的第一个
                                    if (ChildLooper.PosesinLoop.Length > 1)
                                    {
                                        ActionRectangle TheChild = Set_Items[0];

                                        PosData PD1 = new PosData();//PosData类型用于存取 pos,  number,  speed, delay
                                        PD1.number = Number_now;
                                        PD1.Speed = TheChild.Item_Speed;
                                        PD1.Delay = TheChild.Item_Delay;
                                        PD1.Music_State = TheChild.Item_Music_State;
                                        PD1.Music_Number = TheChild.Item_Music_Number;
                                        PD1.Pos = new int[24];
                                        PD1.Loop_Time = LoopNumber;
                                        PD1.Is_Loop_Start = true;
                                        for (int j = 0; j < 24; j++)
                                        {
                                            PD1.Pos[j] = (int)(TheChild.Position[j]);
                                        }
                                        // Every item in Set_Items is set, so this test always
                                        // passes here, as do the similar tests below.
                                        if (TheChild._Is_Seted)
                                        {
                                            Poses.Add(PD1);
                                        }
                                    }
                                    //处理入循环的第二个到结尾的第二个
                                    for (int j = 1; j < loops - 1; j++)
                                    {
                                        ActionRectangle TheChild = Set_Items[j];

                                        PosData PD1 = new PosData();//PosData类型用于存取 pos,  number,  speed, delay
                                        PD1.number = Number_now;
                                        PD1.Speed = TheChild.Item_Speed;
                                        PD1.Delay = TheChild.Item_Delay;
                                        PD1.Music_State = TheChild.Item_Music_State;
                                        PD1.Music_Number = TheChild.Item_Music_Number;
                                        PD1.Pos = new int[24];
                                        PD1.Loop_Time = LoopNumber;
                                        for (int k = 0; k < 24; k++)
                                        {
                                            PD1.Pos[k] = (int)(TheChild.Position[k]);
                                        }
                                        if (TheChild._Is_Seted)
                                        {
                                            Poses.Add(PD1);
                                        }
                                    }
                                    //最后一个与起始不相等：则加上相应的属性
                                    ActionRectangle TheChild2 = Set_Items[loops - 1];

                                    PosData PD3 = new PosData();//PosData类型用于存取 pos,  number,  speed, delay
                                    PD3.Is_Loop_End = true;
                                    PD3.number = Number_now;
                                    PD3.Speed = TheChild2.Item_Speed;
                                    PD3.Delay = TheChild2.Item_Delay;
                                    PD3.Music_State = TheChild2.Item_Music_State;
                                    PD3.Music_Number = TheChild2.Item_Music_Number;
                                    PD3.Pos = new int[24];
                                    PD3.Loop_Time = LoopNumber;
                                    for (int j = 0; j < 24; j++)
                                    {
                                        PD3.Pos[j] = (int)(TheChild2.Position[j]);
                                    }
                                    if (TheChild2._Is_Seted)
                                    {
                                        Poses.Add(PD3);
                                    }
                                    if (ChildLooper._connect_to.Child == null)
                                    {
                                        circle = false;
                                    }
                                    else
                                    {
                                        conn = ChildLooper._connect_to;
                                    }
                                }
                            }
                            else
                            {
                                // An unset loop with no onward link simply ends the walk; unlike
                                // the save path, no record is removed.
                                if (ChildLooper.Item_Connected)
                                {
                                    conn = ChildLooper._connect_to;
                                }
                                else
                                {
                                    circle = false;
                                }
                            }
                        }
                    }
                    #endregion
                    // As in the save path, PosDatas is rebuilt from the cumulative list after each
                    // page, so the final array holds every page's records in page order.
                    PosDatas = new PosData[Poses.Count];
                    for (int j = 0; j < Poses.Count; j++)
                    {
                        PosDatas[j] = Poses[j];
                    }

                }
            }
            #endregion
            // The window receives the open stream, Proof_Positions, all records, the page names
            // and the version date read at connect time. It is shown modally, so this handler
            // returns only after the window closes.
            DownloadWindow downloadwindow = new DownloadWindow(iStream, Proof_Positions, PosDatas,NameDict,currentVersionDate);
            downloadwindow.ShowDialog();
        }

    }
}
