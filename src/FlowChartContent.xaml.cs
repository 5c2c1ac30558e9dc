/*
 * Builds the editing window for a chart of action blocks and loop blocks and manages the link to
 * an HID device. The constructor does the setup in a fixed order: it builds the workspace and its
 * context menu, places the start block for Last_Button_Num, seeds the 24-entry position arrays,
 * and starts a BackgroundWorker, the collect thread and the position editor overlay. Create_Rect
 * and Create_Loop return blocks that already have their context menus and mouse handlers attached,
 * so callers only need to place them. GetCurrentNumber finds the lowest free key in NameDict.
 * disconnect closes the HID stream, rewrites the default and proof position arrays, and puts the
 * toolbar back into its disconnected state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Threading;
using System.IO;
using HidSharp;
using System.ComponentModel;
using Microsoft.Win32;

namespace WPFPriviRel
{
    public partial class FlowChartContent : Window
    {
        /// <summary>
        /// Stream to the HID device. disconnect closes it and then sets it to null, so it holds
        /// null after a disconnect until something assigns it again.
        /// </summary>
        private HidStream iStream;
        private PositionEditControl PEC;
        /// <summary>
        /// Runs collect on its own thread. This is separate from usbWorker, which only waits on
        /// isWorking.
        /// </summary>
        private Thread iThread;
        #region private member
        private SortedDictionary<int, UIElement[]> Works = new SortedDictionary<int, UIElement[]>();
        private SortedDictionary<int, Stroke[]> Works_Strokes = new SortedDictionary<int, Stroke[]>();
        private SortedDictionary<int, ActionRectangle> Start_AR = new SortedDictionary<int, ActionRectangle>();
        private int Last_Button_Num = 1;
        private double DistanceY = 81;
        private bool Is_Dragging_Map = false;
        private bool Is_LeftMenu_Open = false;
        private bool Is_TopMenu_Open = true;
        private bool Is_Connecting = false;
        private bool _toConnetct = false;
        private bool Is_Multi_Chosen_Start = false;
        private bool Is_Multi_Chosen = false;
        private bool Is_Multi_Chosed = false;
        private Point _startPoint;
        private Point Multi_Choose_Start_Point;
        private Point Multi_Choose_Point1;
        private Point Multi_Choose_Point2;
        private DateTime currentVersionDate = new DateTime(2019, 9, 3);
        private bool _isDown = false;
        private bool _isDoubleClick = false;
        private bool _isOverItem = false;
        private bool _isDragging = false;
        private bool _isLoopConnecting = false;
        private bool _toLoopConnect = false;
        private bool _isdropping = false;
        private bool _isdragout = false;
        private Connector _Item_Connected_From;
        private Connector _Item_Connected_To;
        private Connector _LoopItem_Connector;
        private LoopItemVerLabView Current_LoopItem;
        private ActionRectangle Current_PosItem;
        /// <summary>
        /// Holds 24 entries (indices 0..23). The constructor writes zero into every one of them.
        /// </summary>
        private double[] Current_Positions = new double[24];
        /// <summary>
        /// The constructor and disconnect write two different sets of values into this array and
        /// Proof_JeepPositions, so the values they hold depend on whether disconnect has run.
        /// </summary>
        private double[] Proof_Positions = new double[24];
        private double[] Proof_JeepPositions = new double[24];
        /// <summary>
        /// The constructor does not fill this array. disconnect replaces it with a new all-zero
        /// 24-entry array.
        /// </summary>
        private double[] Proof_WalkPositions = new double[24];
        private Stroke LastStroke;
        private Stroke Last_Up_Stroke;
        private Stroke Last_Down_Stroke;
        private Stroke Last_Loop_Stroke;
        private object ConnectTarget;
        private object Copy_Target;
        private bool _Rect_Loop_Move_Initialized = false;
        /// <summary>
        /// Id for the next ActionRectangle. Create_Rect passes the current value and then adds one,
        /// so consecutive calls get consecutive ids (for example 0, 1, 2).
        /// </summary>
        private int ItemNumber = 0;
        private int ItemMoveType = (int)MoveItemType.NoItem;
        private int LoopNumber = 0;
        private object MoveTarget = new object();
        private int ItemConnectionNumber = 0;
        /// <summary>
        /// GetCurrentNumber scans the keys of this dictionary in ascending order to find the lowest
        /// number not yet used.
        /// </summary>
        private SortedDictionary<int, string> NameDict = new SortedDictionary<int, string>();
        private BackgroundWorker usbWorker;
        private Collection<UIElement> Multi_Chose_Collection = new Collection<UIElement>();
        private Collection<Connector> ConnectorCollection = new Collection<Connector>();
        private Collection<Connector> Rectangle_LoopConnector_Collection = new Collection<Connector>();
        private StrokeCollection Last_Rectangle_LoopStroks = new StrokeCollection();
        private Point StartPoint = new Point(0, 0);
        private Point Menu_Point = new Point(0, 0);
        private Point EndPoint = new Point(0, 0);
        private int ConnectType = 0;
        private StylusPoint Line_Start = new StylusPoint(0, 0);
        private StylusPoint Line_End = new StylusPoint(0, 0);
        private StylusPoint Cursor1_Start = new StylusPoint(0, 0);
        private StylusPoint Cursor1_End = new StylusPoint(0, 0);
        private StylusPoint Cursor2_Start = new StylusPoint(0, 0);
        private StylusPoint Cursor2_End = new StylusPoint(0, 0);
        private StylusPointCollection Lines = new StylusPointCollection();
        private StrokeCollection _Strokes = new StrokeCollection();
        private int CopyType = 0;
        private Rectangle Choose_Rec = new Rectangle();
        private LoopItemVerLabView CurrentLoopItem = new LoopItemVerLabView();
        private int Mode_Code = (int)RunModes.X4;//机器人模式指令
        #endregion

        #region 初始化
        /// <summary>
        /// The order of setup matters: InitializeComponent must run first so that DefaultGrid,
        /// Dragger, WorkSpace and CoverContent exist before they are touched.
        /// </summary>
        public FlowChartContent()
        {
            InitializeComponent();
            // The path is built from the current working directory, so the result depends on where
            // the process was started. If the file is absent, DefaultGrid is collapsed, which
            // means it takes no layout space at all.
            string Config_Path = Directory.GetCurrentDirectory() + "\\config\\default_config";
            if (File.Exists(Config_Path) == false)
            {
                DefaultGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
            // ProgressChanged is raised on the thread that called RunWorkerAsync, here the UI
            // thread. WorkerReportsProgress must be true, or any ReportProgress call throws
            // InvalidOperationException.
            usbWorker = new BackgroundWorker();
            usbWorker.DoWork += new DoWorkEventHandler(usbWorker_DoWork);
            usbWorker.WorkerReportsProgress = true;
            usbWorker.ProgressChanged += new ProgressChangedEventHandler(usbWorker_ProgressChanged);
            usbWorker.RunWorkerAsync();
            DeviceList.Local.Changed += Local_Changed;
            Closing += new CancelEventHandler(FlowChartContent_Closing);

            // The dragger is one-twentieth of the viewer in each direction; an 800×600 viewer
            // gives a 40×30 dragger. This uses Width and Height, not ActualWidth and ActualHeight,
            // so an auto (NaN) size on the viewer produces NaN here as well.
            Dragger.Width = WorkspaceViewer.Width / 20.0;
            Dragger.Height = WorkspaceViewer.Height / 20.0;

            // One shared DropShadowEffect and an opacity of 0.8 give the workspace menu the same
            // look as the block menus built in Create_Rect.
            DropShadowEffect _DropShadowEffect = new DropShadowEffect();
            ContextMenu _WSContextMenu = new ContextMenu();
            _WSContextMenu.Opacity = 0.8;
            _WSContextMenu.Effect = _DropShadowEffect;
            MenuItem Menu_Action = new MenuItem();
            Menu_Action.Header = "Add action";
            Menu_Action.Click += Menu_AddMotion_Click;
            MenuItem Menu_Loop = new MenuItem();
            Menu_Loop.Header = "Add loop";
            Menu_Loop.Click += Menu_AddLoop_Click;
            MenuItem Menu_GoBack = new MenuItem();
            Menu_GoBack.Header = "Add Instruct Module";
            Menu_GoBack.Click += Menu_AddSpecialPos_Click;
            MenuItem Menu_Connect = new MenuItem();
            Menu_Connect.Header = "Connection module";
            Menu_Connect.Click += Menu_ConnetPos_Click;
            MenuItem Menu_Clear = new MenuItem();
            Menu_Clear.Header = "Clear connection";
            Menu_Clear.Click += Menu_LoopConnectorClear_Click;
            // Enabled only while a multi-selection exists.
            Menu_Clear.IsEnabled = false;
            Separator PasteSpace2 = new Separator();
            Separator PasteSpace1 = new Separator();
            MenuItem Menu_Parse = new MenuItem();
            Menu_Parse.Header = "Paste";
            Menu_Parse.Click += Menu_Prase_Click;
            // Paste starts disabled, because Copy_Target is still unset when the window opens.
            Menu_Parse.IsEnabled = false;

            // The order of these Add calls is the order shown on screen: the three add commands, a
            // separator, connect and clear, another separator, then paste.
            _WSContextMenu.Items.Add(Menu_Action);
            _WSContextMenu.Items.Add(Menu_Loop);
            _WSContextMenu.Items.Add(Menu_GoBack);
            _WSContextMenu.Items.Add(PasteSpace2);
            _WSContextMenu.Items.Add(Menu_Connect);
            _WSContextMenu.Items.Add(Menu_Clear);
            _WSContextMenu.Items.Add(PasteSpace1);
            _WSContextMenu.Items.Add(Menu_Parse);

            WorkSpace.ContextMenu = _WSContextMenu;
            // The window opens on page 1 with its start block.
            Creat_StartRect(Last_Button_Num);
            //设置proofPos
            Proof_Positions[0] = 125;
            Proof_Positions[1] = 125;
            Proof_Positions[2] = 215;
            Proof_Positions[3] = 145;
            Proof_Positions[4] = 125;
            Proof_Positions[5] = 125;
            Proof_Positions[6] = 125;
            Proof_Positions[7] = 35;
            Proof_Positions[8] = 105;
            Proof_Positions[9] = 125;
            Proof_Positions[10] = 195;
            Proof_Positions[11] = 150;
            Proof_Positions[12] = 125;
            Proof_Positions[13] = 165;
            Proof_Positions[14] = 55;
            Proof_Positions[15] = 100;
            Proof_Positions[16] = 125;
            Proof_Positions[17] = 85;
            Proof_Positions[18] = 210;
            Proof_Positions[19] = 180;
            Proof_Positions[20] = 0;
            // Indices 21..23 are zeroed here, so all 24 entries are written. disconnect zeroes
            // from index 19 instead.
            for (int i = 0; i < 3; i++)
            {
                Proof_Positions[21 + i] = 0;
            }

            Proof_JeepPositions[0] = 125;
            Proof_JeepPositions[1] = 125;
            Proof_JeepPositions[2] = 35;
            Proof_JeepPositions[3] = 60;
            Proof_JeepPositions[4] = 125;
            Proof_JeepPositions[5] = 125;
            Proof_JeepPositions[6] = 125;
            Proof_JeepPositions[7] = 215;
            Proof_JeepPositions[8] = 190;
            Proof_JeepPositions[9] = 125;
            Proof_JeepPositions[10] = 195;
            Proof_JeepPositions[11] = 165;
            Proof_JeepPositions[12] = 215;
            Proof_JeepPositions[13] = 10;
            Proof_JeepPositions[14] = 55;
            Proof_JeepPositions[15] = 85;
            Proof_JeepPositions[16] = 35;
            Proof_JeepPositions[17] = 240;
            Proof_JeepPositions[18] = 40;
            Proof_JeepPositions[19] = 80;
            Proof_JeepPositions[20] = 0;
            for (int i = 0; i < 3; i++)
            {
                Proof_JeepPositions[21 + i] = 0;
            }

            Current_Positions[0] = 0;
            Current_Positions[1] = 0;
            Current_Positions[2] = 0;
            Current_Positions[3] = 0;
            Current_Positions[4] = 0;
            Current_Positions[5] = 0;
            Current_Positions[6] = 0;
            Current_Positions[7] = 0;
            Current_Positions[8] = 0;
            Current_Positions[9] = 0;
            Current_Positions[10] = 0;
            Current_Positions[11] = 0;
            Current_Positions[12] = 0;
            Current_Positions[13] = 0;
            Current_Positions[14] = 0;
            Current_Positions[15] = 0;
            Current_Positions[16] = 0;
            Current_Positions[17] = 0;
            Current_Positions[18] = 0;
            Current_Positions[19] = 0;
            Current_Positions[20] = 0;
            for (int i = 0; i < 3; i++)
            {
                Current_Positions[21 + i] = 0;
            }

            
            // A new Thread is a foreground thread by default, so the process keeps running until
            // collect returns, even after the window has closed.
            iThread = new Thread(collect);
            iThread.Start();
            // One PositionEditControl is created per window and kept in CoverContent. Its
            // ExitEvent is routed to PEC_ExitEvent.
            PEC = new PositionEditControl();
            PEC.ExitEvent += PEC_ExitEvent;
            CoverContent.Children.Add(PEC);
            
        }

        /// <summary>
        /// Runs on a thread-pool thread and checks isWorking once a second. The worker ends at most
        /// about one second after isWorking becomes false.
        /// </summary>
        private void usbWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (isWorking) { Thread.Sleep(1000); }
        }
        /// <summary>
        /// Assumes iStream is set when called, because Close is called on it before anything else.
        /// After the stream is dropped, the default arrays are replaced, the proof arrays are
        /// reseeded, and the toolbar is switched back to its disconnected layout.
        /// </summary>
        private void disconnect()
        {
            iStream.Close();
            // Waits 100 ms after Close before the reference is dropped and the state is reset.
            Thread.Sleep(100);
            iStream = null;
            // Each assignment creates a new 24-entry array that already holds zeros, and the loop
            // below writes zero into Default_Positions again.
            Default_Positions = new double[24];
            Default_JeepPositions = new double[24];
            Default_WalkPositions = new double[24];
            for (int i = 0; i < 24; i++)
            {
                Default_Positions[i] = 0;
            }
            // Writes indices 0..18 and zeroes 19..23. These differ from the values the constructor
            // sets in both proof arrays.
            Proof_Positions[0] = 115;
            Proof_Positions[1] = 125;
            Proof_Positions[2] = 70;
            Proof_Positions[3] = 140;
            Proof_Positions[4] = 125;
            Proof_Positions[5] = 135;
            Proof_Positions[6] = 125;
            Proof_Positions[7] = 180;
            Proof_Positions[8] = 110;
            Proof_Positions[9] = 125;
            Proof_Positions[10] = 165;
            Proof_Positions[11] = 125;
            Proof_Positions[12] = 200;
            Proof_Positions[13] = 125;
            Proof_Positions[14] = 85;
            Proof_Positions[15] = 125;
            Proof_Positions[16] = 50;
            Proof_Positions[17] = 125;
            Proof_Positions[18] = 40;
            for (int i = 0; i < 5; i++)
            {
                Proof_Positions[19 + i] = 0;
            }

            Proof_JeepPositions[0] = 100;
            Proof_JeepPositions[1] = 125;
            Proof_JeepPositions[2] = 185;
            Proof_JeepPositions[3] = 75;
            Proof_JeepPositions[4] = 110;
            Proof_JeepPositions[5] = 150;
            Proof_JeepPositions[6] = 125;
            Proof_JeepPositions[7] = 65;
            Proof_JeepPositions[8] = 175;
            Proof_JeepPositions[9] = 110;
            Proof_JeepPositions[10] = 75;
            Proof_JeepPositions[11] = 125;
            Proof_JeepPositions[12] = 240;
            Proof_JeepPositions[13] = 125;
            Proof_JeepPositions[14] = 185;
            Proof_JeepPositions[15] = 125;
            Proof_JeepPositions[16] = 80;
            Proof_JeepPositions[17] = 125;
            Proof_JeepPositions[18] = 220;
            for (int i = 0; i < 5; i++)
            {
                Proof_JeepPositions[19 + i] = 0;
            }
            Proof_WalkPositions = new double[24];
            // Of the toolbar images, only ConnectImg is left enabled. DefaultSelectGrid is Hidden
            // rather than Collapsed, so it keeps its layout space.
            Is_Connected = false;
            DownloadImg.IsEnabled = false;
            ConnectImg.IsEnabled = true;
            DisconnectImg.IsEnabled = false;
            UpLoadImg.IsEnabled = false;
            ClearPosImg.IsEnabled = false;
            SetDefaultImg.IsEnabled = false;
            FreeModeBtn.IsEnabled = false;
            NumberSetImg.IsEnabled = false;
            USBModeImg.IsEnabled = false;
            DefaultSelectGrid.Visibility = System.Windows.Visibility.Hidden;
            // Resets currentVersionDate to the same value its field initializer gives it.
            currentVersionDate = new DateTime(2019, 9, 3);
        }

        #endregion

        #region 私有方法
        /// <summary>
        /// Returns the smallest non-negative integer that is not a key in NameDict, and 0 when the
        /// dictionary is empty. Keys of a SortedDictionary come out in ascending order, so a single
        /// pass is enough. Keys {0,1,3} move Current_NO from 0 to 1 to 2, and then 2 &lt; 3 returns
        /// 2; keys {0,1,2} run to the end and return 3.
        /// </summary>
        private int GetCurrentNumber()
        {
            int Current_NO = 0;
            if (NameDict.Count > 0)
            {
                int[] Keys = NameDict.Keys.ToArray();
                for (int i = 0; i < Keys.Length; i++)
                {
                    // A negative key is below Current_NO, so it matches neither branch and is
                    // skipped.
                    if (Current_NO == Keys[i])
                    {
                        Current_NO += 1;
                    }
                    else if (Current_NO < Keys[i])
                    {
                        return Current_NO;
                    }
                }
            }
            return Current_NO;
        }
        /// <summary>
        /// Returns a new ActionRectangle that is not yet placed anywhere, with its own context
        /// menu, its mouse handlers and a starting Item_Speed. Adding it to the workspace and
        /// registering it is left to the caller.
        /// </summary>
        private ActionRectangle Create_Rect()
        {
            ActionRectangle ItemObject = new ActionRectangle(ItemNumber);
            ItemNumber++;

            // Each rectangle gets its own ContextMenu instance, but all rectangles share the same
            // Click handlers.
            ContextMenu ContextMenu = new ContextMenu();
            DropShadowEffect DropShadowEffect = new DropShadowEffect();
            ContextMenu.Effect = DropShadowEffect;
            ContextMenu.Opacity = 0.8;
            MenuItem Menu_Start = new MenuItem();
            Menu_Start.Header = "Set to start action";
            Menu_Start.Click += Menu_SetAsStart_Click;
            Separator StartSpace = new Separator();
            MenuItem Menu_Pos_Edit = new MenuItem();
            Menu_Pos_Edit.Header = "Editing action";
            Menu_Pos_Edit.Click += EditMenu_Pos_Click;
            Separator EditSpace = new Separator();
            MenuItem Menu_Connect = new MenuItem();
            Menu_Connect.Header = "Connection module";
            Menu_Connect.Click += Menu_ConnetPos_Click;
            Separator ConnectSpace = new Separator();
            MenuItem Menu_Pos_Delete = new MenuItem();
            Menu_Pos_Delete.Header = "Remove module";
            Menu_Pos_Delete.Click += Menu_DeletePos_Click;
            MenuItem Menu_Clear_Connector = new MenuItem();
            Menu_Clear_Connector.Header = "Clear connection";
            Menu_Clear_Connector.Click += Clear_Connector_Click;
            MenuItem Menu_Copy = new MenuItem();
            Menu_Copy.Header = "Replication module";
            Menu_Copy.Click += Menu_Copy_Click;
            Separator ConnectSpace1 = new Separator();

            ContextMenu.Items.Add(Menu_Start);
            ContextMenu.Items.Add(StartSpace);
            ContextMenu.Items.Add(Menu_Pos_Edit);
            ContextMenu.Items.Add(EditSpace);
            ContextMenu.Items.Add(Menu_Connect);
            ContextMenu.Items.Add(ConnectSpace);
            ContextMenu.Items.Add(Menu_Pos_Delete);
            ContextMenu.Items.Add(Menu_Clear_Connector);
            ContextMenu.Items.Add(ConnectSpace1);
            ContextMenu.Items.Add(Menu_Copy);

            ItemObject.ContextMenu = ContextMenu;
            // Preview handlers run in the tunnelling phase, before the bubbling
            // MouseLeftButtonDown, and they run even if a child element later marks the bubbling
            // event as handled.
            ItemObject.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(NewRect_PreviewMouseLeftButtonDown);
            ItemObject.PreviewMouseDown += new MouseButtonEventHandler(NewRect_PreviewMouseDown);
            // On a double click, the second press raises MouseLeftButtonDown as well as
            // MouseDoubleClick, so both handlers run for it.
            ItemObject.MouseDoubleClick += new MouseButtonEventHandler(NewRect_MouseDoubleClick);
            ItemObject.MouseLeftButtonDown += new MouseButtonEventHandler(NewRect_MouseLeftButtonDown);
            ItemObject.MouseLeftButtonUp += new MouseButtonEventHandler(NewRect_MouseLeftButtonUp);
            ItemObject.MouseEnter += new MouseEventHandler(NewRect_MouseEnter);
            ItemObject.MouseLeave += new MouseEventHandler(NewRect_MouseLeave);
            // Every new rectangle starts at speed 30.
            ItemObject.Item_Speed = 30;

            return ItemObject;
        }
        /// <summary>
        /// Unlike Create_Rect, this takes no id and advances no counter. The new loop block gets
        /// mouse handlers and its own context menu; the caller places it.
        /// </summary>
        private LoopItemVerLabView Create_Loop()
        {
            LoopItemVerLabView NewLoopItem = new LoopItemVerLabView();
            NewLoopItem.MouseLeftButtonDown += LIVLV_MouseLeftButtonDown;
            NewLoopItem.MouseEnter += ActionRectangleContainer_MouseEnter;
            NewLoopItem.MouseLeave += ActionRectangleContainer_MouseLeave;
            NewLoopItem.PreviewMouseDown += LIVLV_PreviewMouseDown;
            NewLoopItem.MouseLeftButtonUp += LIVLV_MouseLeftButtonUp;
            ContextMenu LoopContexMenu = new ContextMenu();
            LoopContexMenu.Opacity = 0.8;
            MenuItem EditLoops = new MenuItem();
            EditLoops.Header = "Set Loop";
            EditLoops.Click += Edit_Menu_Loop_Click;
            Separator LoopSpace2 = new Separator();
            MenuItem LoopConnectBtn = new MenuItem();
            LoopConnectBtn.Header = "Connection module";
            LoopConnectBtn.Click += Menu_ConnetPos_Click;
            Separator LoopSpace1 = new Separator();
            MenuItem Menu_Loop_Delete = new MenuItem();
            Menu_Loop_Delete.Header = "Remove module";
            Menu_Loop_Delete.Click += Menu_LoopDelete_Click;
            MenuItem Menu_Loop_Connector_Clear = new MenuItem();
            Menu_Loop_Connector_Clear.Header = "Clear connection";
            // "Clear connection" here uses the same handler as the workspace menu item,
            // Menu_LoopConnectorClear_Click.
            Menu_Loop_Connector_Clear.Click += Menu_LoopConnectorClear_Click;
            MenuItem Menu_Loop_Copy = new MenuItem();
            Menu_Loop_Copy.Header = "Replication module";
            // Copying a loop goes through Loop_Copy_Click rather than the Menu_Copy_Click used for
            // rectangles.
            Menu_Loop_Copy.Click += Loop_Copy_Click;
            Separator LoopSpace = new Separator();
            LoopContexMenu.Items.Add(EditLoops);
            LoopContexMenu.Items.Add(LoopSpace2);
            LoopContexMenu.Items.Add(LoopConnectBtn);
            LoopContexMenu.Items.Add(LoopSpace1);
            LoopContexMenu.Items.Add(Menu_Loop_Delete);
            LoopContexMenu.Items.Add(Menu_Loop_Connector_Clear);
            LoopContexMenu.Items.Add(LoopSpace);
            LoopContexMenu.Items.Add(Menu_Loop_Copy);
            NewLoopItem.ContextMenu = LoopContexMenu;

            return NewLoopItem;
        }
        #endregion
    }
}
