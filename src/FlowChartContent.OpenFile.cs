/*
 * Loads a .shr flow chart picked in a file dialog and rebuilds the editor from it. The loader
 * returns PosData records plus the NameDict number-to-name map. The handler then clears the
 * InkCanvas and the Works, Works_Strokes and Start_AR dictionaries, and walks the records in
 * order, grouping consecutive records that share a number into one chain. Each chain's first
 * record becomes a start ActionRectangle, and later records become plain rectangles or
 * LoopItemVerLabView containers, each joined to the previous element by a Connector and an arrow
 * Stroke. Layout coordinates are worked out while reading, then the lowest-numbered chain is
 * displayed and the number list is rebuilt.
 */
using System;
using System.Windows.Ink;
using Microsoft.Win32;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Automation;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace WPFPriviRel
{
    /// <summary>
    /// Interaction logic for FlowChartContent.xaml
    /// </summary>
    public partial class FlowChartContent : Window
    {

        #region ActionRectangle.FileReader
        /// <summary>
        /// Runs when the left button is released over the open-file image, and does the whole load
        /// synchronously inside this handler.
        /// </summary>
        private void OpenFileImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The dialog allows one .shr file at a time.
            OpenFileDialog Readfile = new OpenFileDialog();
            Readfile.Filter = "shr Files(*.shr)|*.shr";
            Readfile.Multiselect = false;
            Readfile.Title = "Open File";

            // The return value of ShowDialog is not used. A cancelled dialog leaves FileName
            // empty, so the check below turns a cancel into a no-op that leaves the current chart
            // untouched.
            Readfile.ShowDialog();
            if (Readfile.FileName != "")
            {
                //打开文件
                PosData[] tempPD = shrFileIO.SHRFileLoader(Readfile.FileName, out NameDict);

                //载入数据，创建矩形，添加序号等
                //清空工作区
                WorkSpace.Children.Clear();
                // The canvas children and strokes are cleared, and the three dictionaries are
                // replaced with new instances, before any record is read. A load therefore
                // discards the current chart rather than merging with it.
                WorkSpace.Strokes.Clear();
                //清空Works
                Works = new SortedDictionary<int, UIElement[]>();
                // Works_Strokes holds, for each number, the arrow strokes indexed by the slot of
                // the element the arrow leaves. Start_AR maps each number to its start rectangle.
                Works_Strokes = new SortedDictionary<int, Stroke[]>();
                Start_AR = new SortedDictionary<int, ActionRectangle>();

                // Menu_Button1 is checked on every load that gets past the file-name test.
                Menu_Button1.IsChecked = true;
                //开始向工作区载入数据
                double thisX = 450;
                // Every chain is laid out from x 450, y 100, moving down one column and wrapping
                // to a new column further right.
                double thisY = 100;

                // tempNUM is the number of the chain being built. Starting at -1 makes the first
                // record open a chain, unless its number is itself -1.
                int tempNUM = -1;
                //循环读取，依旧按编号
                int groupCount = 0;
                // itemCount is the next free slot in the current chain's Works array, and
                // itemCount - 1 is the element that the next link starts from.
                int itemCount = 0;

                bool _Is_FileHasStart = false;
                // _Is_Last_A_LoopEnd is true while a loop has been started but its end record has
                // not yet been read. While it is set, records are added as members of the loop
                // parked at slot itemCount.
                bool _Is_Last_A_LoopEnd = false;
                // _Is_Last_Are_Loop_Connect is true when slot itemCount - 1 holds a loop view
                // rather than a rectangle. It selects the connection type and the cast used for
                // the parent.
                bool _Is_Last_Are_Loop_Connect = false;
                // Records sharing a number must be consecutive. If a number reappears after a
                // different one, Works.Add meets an existing key and SortedDictionary throws
                // ArgumentException.
                for (int i = 0; i < tempPD.Length; i++)
                {
                    //如果这次有发现编号为1的，那ok
                    if (tempPD[i].number == 1 && !_Is_FileHasStart)
                    {
                        _Is_FileHasStart = true;
                    }


                    // A change of number starts a new chain. Layout resets to (450, 100) for each
                    // number, because only one number's elements are placed on the canvas at a
                    // time.
                    if (tempNUM != tempPD[i].number)
                    {
                        tempNUM = tempPD[i].number;
                        groupCount = 0;
                        thisX = 450;
                        thisY = 100;
                        // Counts this record and every later record with the same number. The
                        // count sizes the arrays, so it is an upper bound on the slots the chain
                        // will use.
                        for (int j = i; j < tempPD.Length; j++)
                        {
                            if (tempPD[j].number == tempNUM)
                            {
                                groupCount++;
                            }
                        }

                        //编号
                        Works.Add(tempNUM, new UIElement[groupCount]);
                        // A chain of n elements has n - 1 links, so the stroke array is one
                        // shorter: 4 records give 4 element slots and 3 stroke slots, and a
                        // one-record chain gets an empty stroke array. Loop members and skipped
                        // records take no slot, so trailing entries of both arrays can stay null,
                        // which is why the display code skips nulls.
                        Works_Strokes.Add(tempNUM, new Stroke[groupCount - 1]);
                        //创建 开始动作方块
                        ActionRectangle startItem = new ActionRectangle();
                        // The start rectangle's own "maketostart" storyboard is looked up and
                        // started as soon as the rectangle is created.
                        Storyboard sb = startItem.FindResource("maketostart") as Storyboard;
                        sb.Begin();

                        // A fresh 24-element array receives the record's Pos. Unlike ordinary
                        // records, the start record is not checked for a null Pos. CopyTo also
                        // needs Pos to hold no more than 24 values.
                        startItem.Position = new double[24];
                        tempPD[i].Pos.CopyTo(startItem.Position, 0);
                        startItem.Item_Speed = tempPD[i].Speed;
                        startItem.Item_Delay = tempPD[i].Delay;
                        startItem.Item_Music_State = tempPD[i].Music_State;
                        startItem.Item_Music_Number = tempPD[i].Music_Number;
                        //右键菜单
                        ContextMenu sam = new ContextMenu();
                        DropShadowEffect dse = new DropShadowEffect();
                        sam.Effect = dse;
                        sam.Opacity = 0.8;
                        MenuItem _removeFlag = new MenuItem();
                        _removeFlag.Header = "Remove Flag";
                        _removeFlag.Click += new RoutedEventHandler(Remove_Start_Flag_Click);
                        Separator _Toolbox_Delimiter = new Separator();
                        MenuItem _editAction = new MenuItem();
                        _editAction.Header = "Editing action";
                        _editAction.Click += new RoutedEventHandler(EditMenu_Pos_Click);
                        Separator _removeFlag_Delimiter = new Separator();
                        MenuItem _connectModule = new MenuItem();
                        _connectModule.Header = "Connection module";
                        _connectModule.Click += new RoutedEventHandler(Menu_ConnetPos_Click);
                        Separator _editAction_Delimiter = new Separator();
                        MenuItem _DeleteModule = new MenuItem();
                        _DeleteModule.Header = "Remove module";
                        _DeleteModule.Click += new RoutedEventHandler(Menu_DeletePos_Click);
                        MenuItem _ClearConnection = new MenuItem();
                        _ClearConnection.Header = "Clear connection";
                        _ClearConnection.Click += new RoutedEventHandler(Clear_Connector_Click);
                        sam.Items.Add(_removeFlag);
                        sam.Items.Add(_Toolbox_Delimiter);
                        sam.Items.Add(_editAction);
                        sam.Items.Add(_removeFlag_Delimiter);
                        sam.Items.Add(_connectModule);
                        sam.Items.Add(_editAction_Delimiter);
                        sam.Items.Add(_DeleteModule);
                        sam.Items.Add(_ClearConnection);
                        startItem.ContextMenu = sam;
                        //设置事件
                        startItem.MouseDoubleClick += new MouseButtonEventHandler(NewRect_MouseDoubleClick);
                        startItem.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(NewRect_PreviewMouseLeftButtonDown);
                        startItem.PreviewMouseDown += new MouseButtonEventHandler(NewRect_PreviewMouseDown);
                        startItem.MouseLeftButtonDown += new MouseButtonEventHandler(NewRect_MouseLeftButtonDown);
                        startItem.MouseLeftButtonUp += new MouseButtonEventHandler(NewRect_MouseLeftButtonUp);
                        startItem.MouseEnter += new MouseEventHandler(NewRect_MouseEnter);
                        startItem.MouseLeave += new MouseEventHandler(NewRect_MouseLeave);

                        // Is_Start_Item is set here, so the first record of every chain is built
                        // as a start rectangle even if it carries loop flags; those flags are not
                        // read.
                        startItem.Is_Start_Item = true;    //开始按钮没毛病

                        //填满数据
                        startItem._Is_Seted = true;

                        // A speed above 199 marks the item as special and replaces its caption
                        // with "Instruct". The same threshold is applied to every record type
                        // below.
                        if (startItem.Item_Speed > 199)
                        {
                            startItem.Is_Special_Item = true;
                            startItem.Text_Content.Text = "Instruct";
                        }


                        // The start rectangle goes at the column origin. thisY then moves down by
                        // DistanceY for the next element.
                        InkCanvas.SetLeft(startItem, thisX);
                        InkCanvas.SetTop(startItem, thisY);

                        //加入到找得到的地方去
                        startItem._Is_Loop_End = true;
                        // Item_Belonged records the owning number. Start_AR uses the indexer, so
                        // it sets or overwrites the entry for this number.
                        startItem.Item_Belonged = tempNUM;
                        Start_AR[tempNUM] = startItem;
                        // Once thisY reaches 3800 or more, the next element starts at top 100 in a
                        // column 300 to the right. For example, x goes from 450 to 750.
                        thisY += DistanceY;
                        if (thisY >= 3800)
                        {
                            thisY = 100;
                            thisX += 300;
                        }

                        // The start rectangle takes slot 0 and itemCount becomes 1. Both flags are
                        // reset because a new chain opens with no loop open and a rectangle as its
                        // previous element, so its first link uses a PosItemSource connection
                        // type.
                        Works[tempNUM][0] = startItem;
                        itemCount = 1;
                        _Is_Last_Are_Loop_Connect = false;
                        _Is_Last_A_LoopEnd = false;
                    }
                    else if (tempNUM == tempPD[i].number)
                    {

                        // With no loop open, the record either starts a loop or becomes a plain
                        // rectangle linked to slot itemCount - 1.
                        if (!_Is_Last_A_LoopEnd)
                        {
                            // A loop-start record creates a LoopItemVerLabView and becomes its
                            // first member.
                            if (tempPD[i].Is_Loop_Start)
                            {
                                // The container starts 64 high, which is one member row. Each
                                // further member adds another 64.
                                LoopItemVerLabView item_loop = new LoopItemVerLabView(tempPD[i].Loop_Time);

                                item_loop.ActionRectangleContainer.Height = 64;
                                item_loop.Loop_Number = tempPD[i].Loop_Time;
                                item_loop.LoopNumberTextBlock.Text = tempPD[i].Loop_Time.ToString();

                                //Click event
                                item_loop.MouseLeftButtonDown += new MouseButtonEventHandler(LIVLV_MouseLeftButtonDown);
                                // The loop view gets its own mouse-down, preview and button-up
                                // handlers, and shares the container enter/leave handlers.
                                item_loop.MouseEnter += new MouseEventHandler(ActionRectangleContainer_MouseEnter);
                                item_loop.MouseLeave += new MouseEventHandler(ActionRectangleContainer_MouseLeave);
                                item_loop.PreviewMouseDown += new MouseButtonEventHandler(LIVLV_PreviewMouseDown);
                                item_loop.MouseLeftButtonUp += new MouseButtonEventHandler(LIVLV_MouseLeftButtonUp);


                                //右键菜单
                                ContextMenu sam = new ContextMenu();
                                // The loop's menu routes delete and clear-connection to
                                // loop-specific handlers, and adds loop setup and copy entries.
                                sam.Opacity = 0.8;
                                MenuItem _setLoop = new MenuItem();
                                _setLoop.Header = "Set Loop";
                                _setLoop.Click += new RoutedEventHandler(Edit_Menu_Loop_Click);
                                Separator _Toolbox_Delimiter = new Separator();
                                MenuItem _connectModule = new MenuItem();
                                _connectModule.Header = "Connection module";
                                _connectModule.Click += new RoutedEventHandler(Menu_ConnetPos_Click);
                                Separator _setLoop_Delimiter = new Separator();
                                MenuItem _DeleteModule = new MenuItem();
                                _DeleteModule.Header = "Remove module";
                                _DeleteModule.Click += new RoutedEventHandler(Menu_LoopDelete_Click);
                                MenuItem _ClearConnection = new MenuItem();
                                _ClearConnection.Header = "Clear connection";
                                _ClearConnection.Click += new RoutedEventHandler(Menu_LoopConnectorClear_Click);
                                MenuItem _CopyModule = new MenuItem();
                                _CopyModule.Header = "Replication module";
                                _CopyModule.Click += new RoutedEventHandler(Loop_Copy_Click);
                                Separator _ClearCon_Copy_Delimiter = new Separator();
                                sam.Items.Add(_setLoop);
                                sam.Items.Add(_Toolbox_Delimiter);
                                sam.Items.Add(_connectModule);
                                sam.Items.Add(_setLoop_Delimiter);
                                sam.Items.Add(_DeleteModule);
                                sam.Items.Add(_ClearConnection);
                                sam.Items.Add(_ClearCon_Copy_Delimiter);
                                sam.Items.Add(_CopyModule);

                                item_loop.ContextMenu = sam;


                                // A member rectangle gets in-loop handlers for double-click and
                                // left-button events. Only PreviewMouseDown is shared with
                                // top-level rectangles.
                                ActionRectangle in_loop_ar = new ActionRectangle();
                                in_loop_ar.MouseDoubleClick += new MouseButtonEventHandler(InLoopRect_MouseDoubleClick);
                                in_loop_ar.PreviewMouseDown += new MouseButtonEventHandler(NewRect_PreviewMouseDown);
                                in_loop_ar.MouseLeftButtonUp += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonUp);
                                in_loop_ar.MouseLeftButtonDown += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonDown);


                                //右键菜单
                                ContextMenu sam2 = new ContextMenu();
                                // A member's menu offers only editing and the in-loop removal
                                // handler.
                                DropShadowEffect dse2 = new DropShadowEffect();
                                sam2.Effect = dse2;
                                sam2.Opacity = 0.8;
                                MenuItem _editActionInLoop = new MenuItem();
                                _editActionInLoop.Header = "Editing action";
                                _editActionInLoop.Click += new RoutedEventHandler(EditMenu_Pos_Click);
                                Separator _Toolbox_Delimiter2 = new Separator();
                                MenuItem _removeInLoop = new MenuItem();
                                _removeInLoop.Header = "Remove module";
                                _removeInLoop.Click += new RoutedEventHandler(EditMenu_inLoopPos_Delete_Cliced);



                                sam2.Items.Add(_editActionInLoop);
                                sam2.Items.Add(_Toolbox_Delimiter2);
                                sam2.Items.Add(_removeInLoop);
                                in_loop_ar.ContextMenu = sam2;


                                // Item_Content is the count of members so far, so the new member's
                                // Item_Number is its 0-based index and its caption is 1-based. The
                                // first member gets number 0 and caption "1".
                                in_loop_ar.Item_Number = item_loop.Item_Content;

                                in_loop_ar.Text_Content.Text = (item_loop.Item_Content + 1).ToString();

                                in_loop_ar.Item_Delay = tempPD[i].Delay;
                                in_loop_ar.Item_Speed = tempPD[i].Speed;
                                in_loop_ar.Item_Music_State = tempPD[i].Music_State;
                                in_loop_ar.Item_Music_Number = tempPD[i].Music_Number;
                                // Special members keep their numeric caption; only top-level
                                // rectangles get the "Instruct" text.
                                if (in_loop_ar.Item_Speed > 199)
                                {
                                    in_loop_ar.Is_Special_Item = true;
                                }

                                // The member's Position must already hold at least 24 entries,
                                // because all 24 values of the record's Pos are copied in.
                                for (int k = 0; k < 24; k++)
                                {
                                    in_loop_ar.Position[k] = tempPD[i].Pos[k];
                                }


                                // Members are flagged as set and as being inside a loop.
                                in_loop_ar._Is_Seted = true;
                                in_loop_ar.Is_In_Loop = true;

                                // Members sit inside the loop's container, not on the workspace,
                                // at left 20 and top 10 + index * 64. The third member (index 2)
                                // lands at top 138.
                                item_loop.ActionRectangleContainer.Children.Add(in_loop_ar);
                                item_loop.PosesinLoop[item_loop.Item_Content] = in_loop_ar;
                                InkCanvas.SetLeft(in_loop_ar, 20);
                                InkCanvas.SetTop(in_loop_ar, 10 + item_loop.Item_Content * 64);

                                // Item_Content serves as both the member count and the index for
                                // the next member.
                                item_loop.Item_Content += 1;

                                // The loop is stored in the current slot without advancing
                                // itemCount. Later member records fetch it from
                                // Works[tempNUM][itemCount] until the loop closes.
                                Works[tempNUM][itemCount] = item_loop;
                                // A start without an end opens the loop, and the loop is
                                // positioned and linked only when its end record arrives. A record
                                // with both flags is a one-member loop that is placed and linked
                                // immediately.
                                if (!tempPD[i].Is_Loop_End)
                                {
                                    _Is_Last_A_LoopEnd = true;
                                }
                                else
                                {
                                    // The loop view is placed 72 left of the column x used by
                                    // rectangles. Its arrow still points at thisX + 48.
                                    InkCanvas.SetLeft(item_loop, thisX - 72);
                                    InkCanvas.SetTop(item_loop, thisY);
                                    thisY += DistanceY;

                                    // The previous element is itself a loop, so the link is
                                    // LoopItemSourceToLoopItemSink.
                                    if (_Is_Last_Are_Loop_Connect)
                                    {//Loop to loop

                                        item_loop.Item_Be_Connected = true;

                                        // thisY has already moved past this element, so thisY -
                                        // DistanceY is the element's top. sp1 to sp2 is a 27-unit
                                        // vertical line ending at that top at x = thisX + 48, and
                                        // sp4 and sp6 sit 3 left and right and 6 above it to form
                                        // the arrowhead. For a top of 300 in the 450 column, the
                                        // line runs from (498, 273) to (498, 300) with tips at
                                        // (495, 294) and (501, 294).
                                        StylusPoint sp1 = new StylusPoint(thisX + 48, thisY - 27 - DistanceY);
                                        StylusPoint sp2 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp3 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp4 = new StylusPoint(thisX + 48 - 3, thisY - DistanceY - 6);
                                        StylusPoint sp5 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp6 = new StylusPoint(thisX + 48 + 3, thisY - DistanceY - 6);

                                        StylusPointCollection points = new StylusPointCollection();
                                        points.Add(sp1);
                                        points.Add(sp2);
                                        points.Add(sp3);
                                        points.Add(sp4);
                                        points.Add(sp5);
                                        points.Add(sp6);

                                        // Every link arrow is a 4-unit, opaque cyan ink stroke
                                        // that is not drawn as a highlighter.
                                        Stroke stroke = new Stroke(points);
                                        stroke.DrawingAttributes.Width = 4;
                                        stroke.DrawingAttributes.Height = 4;
                                        stroke.DrawingAttributes.Color = Color.FromArgb(255, 0, 255, 255);
                                        stroke.DrawingAttributes.IsHighlighter = false;

                                        // The Connector ties the stroke to both ends: the new
                                        // element is the Child and slot itemCount - 1 is the
                                        // Parent.
                                        Connector connector = new Connector();
                                        connector.ConnectorStroke = stroke;
                                        connector.ConnectionType = (int)ConnectionType.LoopItemSourceToLoopItemSink;
                                        connector.Child = item_loop;
                                        // The as cast gives null if slot itemCount - 1 does not
                                        // hold a LoopItemVerLabView, and the member accesses below
                                        // would then throw. _Is_Last_Are_Loop_Connect therefore
                                        // has to match the type actually stored in that slot.
                                        LoopItemVerLabView tempRef = Works[tempNUM][itemCount - 1] as LoopItemVerLabView;
                                        connector.Parent = tempRef;

                                        // Both ends hold the same Connector object: the child as
                                        // _connect_from and the parent as _connect_to.
                                        item_loop._connect_from = connector;
                                        tempRef._connect_to = connector;

                                        tempRef.Item_Connected = true;
                                        Works[tempNUM][itemCount - 1] = tempRef;

                                        // The stroke is stored at the parent's slot index, so
                                        // stroke k is the arrow from element k to element k + 1.
                                        // The link from the start rectangle (slot 0) to slot 1
                                        // lands in Works_Strokes[n][0].
                                        Works_Strokes[tempNUM][itemCount - 1] = stroke;
                                    }
                                    else
                                    {//Normal to loop

                                        // A plain rectangle precedes the loop, so the link is
                                        // PosItemSourceToLoopItemSink and the parent is cast to
                                        // ActionRectangle. The arrow geometry is the same as in
                                        // the loop-to-loop case.
                                        item_loop.Item_Be_Connected = true;

                                        StylusPoint sp1 = new StylusPoint(thisX + 48, thisY - 27 - DistanceY);
                                        StylusPoint sp2 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp3 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp4 = new StylusPoint(thisX + 48 - 3, thisY - DistanceY - 6);
                                        StylusPoint sp5 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp6 = new StylusPoint(thisX + 48 + 3, thisY - DistanceY - 6);

                                        StylusPointCollection points = new StylusPointCollection();
                                        points.Add(sp1);
                                        points.Add(sp2);
                                        points.Add(sp3);
                                        points.Add(sp4);
                                        points.Add(sp5);
                                        points.Add(sp6);

                                        Stroke stroke = new Stroke(points);
                                        stroke.DrawingAttributes.Width = 4;
                                        stroke.DrawingAttributes.Height = 4;
                                        stroke.DrawingAttributes.Color = Color.FromArgb(255, 0, 255, 255);
                                        stroke.DrawingAttributes.IsHighlighter = false;

                                        Connector connector = new Connector();
                                        connector.ConnectorStroke = stroke;
                                        connector.ConnectionType = (int)ConnectionType.PosItemSourceToLoopItemSink;
                                        connector.Child = item_loop;
                                        // The cast to ActionRectangle relies on the flag being
                                        // false only when slot itemCount - 1 holds a rectangle,
                                        // which covers the start rectangle and plain rectangles.
                                        ActionRectangle tempRef = Works[tempNUM][itemCount - 1] as ActionRectangle;
                                        connector.Parent = tempRef;

                                        item_loop._connect_from = connector;
                                        tempRef._connect_to = connector;

                                        tempRef.Item_Connected = true;
                                        Works[tempNUM][itemCount - 1] = tempRef;
                                        Works_Strokes[tempNUM][itemCount - 1] = stroke;
                                    }
                                    // The wrap check runs before the extra 146 is added. After a
                                    // wrap, the element following a loop starts at 246 rather than
                                    // 100.
                                    if (thisY >= 3800)
                                    {
                                        thisY = 100;
                                        thisX += 300;
                                    }
                                    // Only now does the loop take its slot for good and itemCount
                                    // advance, so the next element links from it.
                                    Works[tempNUM][itemCount] = item_loop;
                                    itemCount++;
                                    // A placed loop moves the next element down by DistanceY plus
                                    // a further 146. The flag records that the next link starts
                                    // from a loop.
                                    thisY += 146;
                                    _Is_Last_Are_Loop_Connect = true;

                                }
                                // Sets the open-loop flag from the record: a start without an end
                                // leaves the loop open, and a record with both flags leaves it
                                // closed.
                                _Is_Last_A_LoopEnd = !tempPD[i].Is_Loop_End;
                            }
                            else
                            {
                                // A plain record with no Pos is dropped. It creates no element,
                                // uses no slot and no layout step, and changes no flag, so the
                                // next element links to the same previous one.
                                if (tempPD[i].Pos == null)
                                {
                                    continue;
                                }
                                // ItemNumber is a counter on the window that this method advances
                                // but never resets, so numbers keep rising across loads.
                                ActionRectangle newRect = new ActionRectangle(ItemNumber);
                                ItemNumber++;

                                //右键菜单
                                ContextMenu sam = new ContextMenu();
                                // A plain rectangle's menu adds "Set to start action" and a copy
                                // entry, on top of the edit, connect, delete and clear entries of
                                // a start rectangle.
                                DropShadowEffect dse = new DropShadowEffect();
                                sam.Effect = dse;
                                sam.Opacity = 0.8;
                                MenuItem _setStart = new MenuItem();
                                _setStart.Header = "Set to start action";
                                _setStart.Click += new RoutedEventHandler(Menu_SetAsStart_Click);
                                Separator _Toolbox_Delimiter = new Separator();
                                MenuItem _editAction = new MenuItem();
                                _editAction.Header = "Editing action";
                                _editAction.Click += new RoutedEventHandler(EditMenu_Pos_Click);
                                Separator _removeFlag_Delimiter = new Separator();
                                MenuItem _connectModule = new MenuItem();
                                _connectModule.Header = "Connection module";
                                _connectModule.Click += new RoutedEventHandler(Menu_ConnetPos_Click);
                                Separator _editAction_Delimiter = new Separator();
                                MenuItem _DeleteModule = new MenuItem();
                                _DeleteModule.Header = "Remove module";
                                _DeleteModule.Click += new RoutedEventHandler(Menu_DeletePos_Click);
                                MenuItem _clearConnection = new MenuItem();
                                _clearConnection.Header = "Clear connection";
                                _clearConnection.Click += new RoutedEventHandler(Clear_Connector_Click);
                                MenuItem _Copy_Option = new MenuItem();
                                _Copy_Option.Header = "Replication module";
                                _Copy_Option.Click += new RoutedEventHandler(Menu_Copy_Click);
                                Separator _ClearCon_Copy_Delimiter = new Separator();
                                sam.Items.Add(_setStart);
                                sam.Items.Add(_Toolbox_Delimiter);
                                sam.Items.Add(_editAction);
                                sam.Items.Add(_removeFlag_Delimiter);
                                sam.Items.Add(_connectModule);
                                sam.Items.Add(_editAction_Delimiter);
                                sam.Items.Add(_DeleteModule);
                                sam.Items.Add(_clearConnection);
                                sam.Items.Add(_ClearCon_Copy_Delimiter);
                                sam.Items.Add(_Copy_Option);

                                newRect.ContextMenu = sam;


                                // These are the same handler set as on the start rectangle.
                                newRect.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(NewRect_PreviewMouseLeftButtonDown);
                                //设置事件
                                newRect.PreviewMouseDown += new MouseButtonEventHandler(NewRect_PreviewMouseDown);
                                newRect.MouseDoubleClick += new MouseButtonEventHandler(NewRect_MouseDoubleClick);
                                newRect.MouseLeftButtonDown += new MouseButtonEventHandler(NewRect_MouseLeftButtonDown);
                                newRect.MouseLeftButtonUp += new MouseButtonEventHandler(NewRect_MouseLeftButtonUp);
                                newRect.MouseEnter += new MouseEventHandler(NewRect_MouseEnter);
                                newRect.MouseLeave += new MouseEventHandler(NewRect_MouseLeave);

                                // The rectangle is placed at the current column position, and
                                // thisY then advances so the arrow maths below can find its top at
                                // thisY - DistanceY.
                                InkCanvas.SetLeft(newRect, thisX);
                                InkCanvas.SetTop(newRect, thisY);

                                thisY += DistanceY;

                                //for循环给ActionRectangle添加Pos
                                for (int j = 0; j < 24; j++)
                                {
                                    // All 24 Pos values are copied into the rectangle's Position,
                                    // which must therefore already hold at least 24 entries.
                                    newRect.Position[j] = tempPD[i].Pos[j];
                                }
                                newRect.Item_Speed = tempPD[i].Speed;
                                newRect.Item_Delay = tempPD[i].Delay;
                                newRect.Item_Music_Number = tempPD[i].Music_Number;
                                newRect.Item_Music_State = tempPD[i].Music_State;
                                // Same rule as for the start rectangle: a speed above 199 gives
                                // the special flag and the "Instruct" caption.
                                if (newRect.Item_Speed > 199)
                                {
                                    newRect.Is_Special_Item = true;
                                    newRect.Text_Content.Text = "Instruct";
                                }


                                //线条连接
                                newRect.Item_be_Connected = true;
                                //填满数据
                                newRect._Is_Seted = true;
                                // This is the same arrow shape as for loops: a 27-unit shaft into
                                // the rectangle's top at thisX + 48, with a 6-deep, 6-wide head.
                                StylusPoint sp1 = new StylusPoint(thisX + 48, thisY - 27 - DistanceY);
                                StylusPoint sp2 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                StylusPoint sp3 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                StylusPoint sp4 = new StylusPoint(thisX + 48 - 3, thisY - DistanceY - 6);
                                StylusPoint sp5 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                StylusPoint sp6 = new StylusPoint(thisX + 48 + 3, thisY - DistanceY - 6);

                                StylusPointCollection points = new StylusPointCollection();
                                points.Add(sp1);
                                points.Add(sp2);
                                points.Add(sp3);
                                points.Add(sp4);
                                points.Add(sp5);
                                points.Add(sp6);

                                Stroke stroke = new Stroke(points);
                                stroke.DrawingAttributes.Width = 4;
                                stroke.DrawingAttributes.Height = 4;
                                stroke.DrawingAttributes.Color = Color.FromArgb(255, 0, 255, 255);
                                stroke.DrawingAttributes.IsHighlighter = false;
                                // Wrapping is checked after the arrow points are built, so the
                                // arrow stays in the column where this rectangle was placed and
                                // only the next element moves to the new column.
                                if (thisY >= 3800)
                                {
                                    thisY = 100;
                                    thisX += 300;
                                }
                                //把线条连接到另两个上

                                if (!_Is_Last_Are_Loop_Connect)
                                {
                                    // A rectangle follows a rectangle, so the link is
                                    // PosItemSourceToPosItemSink. The new rectangle takes slot
                                    // itemCount and its arrow takes the parent's slot.
                                    Connector connector = new Connector();
                                    connector.ConnectorStroke = stroke;
                                    connector.ConnectionType = (int)ConnectionType.PosItemSourceToPosItemSink;
                                    connector.Child = newRect;
                                    // The cast assumes that slot itemCount - 1 holds an
                                    // ActionRectangle, which is what a false
                                    // _Is_Last_Are_Loop_Connect indicates.
                                    ActionRectangle tempRef = Works[tempNUM][itemCount - 1] as ActionRectangle;
                                    connector.Parent = tempRef;

                                    newRect._connect_from = connector;
                                    tempRef._connect_to = connector;

                                    tempRef.Item_Connected = true;
                                    Works[tempNUM][itemCount - 1] = tempRef;
                                    Works[tempNUM][itemCount] = newRect;
                                    Works_Strokes[tempNUM][itemCount - 1] = stroke;
                                }
                                else
                                {
                                    // A rectangle follows a loop, so the link is
                                    // LoopItemSourceToPosItemSink and the parent is cast to
                                    // LoopItemVerLabView.
                                    Connector connector = new Connector();
                                    connector.ConnectorStroke = stroke;
                                    connector.ConnectionType = (int)ConnectionType.LoopItemSourceToPosItemSink;
                                    connector.Child = newRect;
                                    LoopItemVerLabView tempRef = Works[tempNUM][itemCount - 1] as LoopItemVerLabView;
                                    connector.Parent = tempRef;

                                    newRect._connect_from = connector;
                                    tempRef._connect_to = connector;

                                    tempRef.Item_Connected = true;
                                    Works[tempNUM][itemCount - 1] = tempRef;
                                    Works[tempNUM][itemCount] = newRect;
                                    Works_Strokes[tempNUM][itemCount - 1] = stroke;
                                }



                                // The previous element is now a rectangle, and itemCount moves to
                                // the next free slot.
                                _Is_Last_Are_Loop_Connect = false;
                                itemCount++;
                            }
                        }
                        else if (_Is_Last_A_LoopEnd)
                        {
                            // An end record while a loop is open adds the final member. The loop
                            // is then placed and linked the same way a one-record loop is placed
                            // above.
                            if (tempPD[i].Is_Loop_End)
                            {
                                _Is_Last_A_LoopEnd = false;
                                // A record flagged as both end and start while a loop is open only
                                // clears the open-loop flag; no element is built from it.
                                if (!tempPD[i].Is_Loop_Start)
                                {
                                    // The open loop is the one parked at slot itemCount when its
                                    // start record was read.
                                    LoopItemVerLabView item_loop = Works[tempNUM][itemCount] as LoopItemVerLabView;

                                    // Each extra member adds a 64-high row. In this method,
                                    // Loop_Seted is set only when a loop closes through this
                                    // multi-record path.
                                    item_loop.ActionRectangleContainer.Height += 64;
                                    item_loop.Loop_Seted = true;

                                    // This member is constructed with the current ItemNumber,
                                    // which is not advanced here.
                                    ActionRectangle in_loop_ar = new ActionRectangle(ItemNumber);
                                    in_loop_ar.MouseDoubleClick += new MouseButtonEventHandler(InLoopRect_MouseDoubleClick);
                                    in_loop_ar.PreviewMouseDown += new MouseButtonEventHandler(NewRect_PreviewMouseDown);
                                    in_loop_ar.MouseLeftButtonUp += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonUp);
                                    in_loop_ar.MouseLeftButtonDown += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonDown);


                                    //右键菜单
                                    ContextMenu sam2 = new ContextMenu();
                                    DropShadowEffect dse2 = new DropShadowEffect();
                                    sam2.Effect = dse2;
                                    sam2.Opacity = 0.8;
                                    MenuItem _editActionInLoop = new MenuItem();
                                    _editActionInLoop.Header = "Editing action";
                                    _editActionInLoop.Click += new RoutedEventHandler(EditMenu_Pos_Click);
                                    Separator _DelimiterL4 = new Separator();
                                    MenuItem _removeInLoopL2 = new MenuItem();
                                    _removeInLoopL2.Header = "Remove module";
                                    _removeInLoopL2.Click += new RoutedEventHandler(EditMenu_inLoopPos_Delete_Cliced);



                                    sam2.Items.Add(_editActionInLoop);
                                    sam2.Items.Add(_DelimiterL4);
                                    sam2.Items.Add(_removeInLoopL2);
                                    in_loop_ar.ContextMenu = sam2;


                                    // The member index is the count so far. A loop that already
                                    // has two members gives this one number 2 and caption "3".
                                    in_loop_ar.Item_Number = item_loop.Item_Content;

                                    in_loop_ar.Text_Content.Text = (item_loop.Item_Content + 1).ToString();

                                    in_loop_ar.Item_Delay = tempPD[i].Delay;
                                    in_loop_ar.Item_Speed = tempPD[i].Speed;
                                    in_loop_ar.Item_Music_State = tempPD[i].Music_State;
                                    in_loop_ar.Item_Music_Number = tempPD[i].Music_Number;
                                    if (in_loop_ar.Item_Speed > 199)
                                    {
                                        in_loop_ar.Is_Special_Item = true;
                                    }

                                    for (int k = 0; k < 24; k++)
                                    {
                                        in_loop_ar.Position[k] = tempPD[i].Pos[k];
                                    }


                                    in_loop_ar._Is_Seted = true;
                                    in_loop_ar.Is_In_Loop = true;

                                    // The member is added to the container and PosesinLoop, at top
                                    // 10 + index * 64 inside the loop.
                                    item_loop.ActionRectangleContainer.Children.Add(in_loop_ar);
                                    item_loop.PosesinLoop[item_loop.Item_Content] = in_loop_ar;
                                    InkCanvas.SetLeft(in_loop_ar, 20);
                                    InkCanvas.SetTop(in_loop_ar, 10 + item_loop.Item_Content * 64);

                                    item_loop.Item_Content += 1;

                                    // Only after its last member is added is the loop placed on
                                    // the column, 72 left of the rectangle x. thisY then advances
                                    // past it.
                                    InkCanvas.SetLeft(item_loop, thisX - 72);
                                    InkCanvas.SetTop(item_loop, thisY);
                                    thisY += DistanceY;

                                    // The link type and parent cast follow
                                    // _Is_Last_Are_Loop_Connect, exactly as for a one-record loop.
                                    if (_Is_Last_Are_Loop_Connect)
                                    {//Loop to loop

                                        item_loop.Item_Be_Connected = true;

                                        StylusPoint sp1 = new StylusPoint(thisX + 48, thisY - 27 - DistanceY);
                                        StylusPoint sp2 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp3 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp4 = new StylusPoint(thisX + 48 - 3, thisY - DistanceY - 6);
                                        StylusPoint sp5 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp6 = new StylusPoint(thisX + 48 + 3, thisY - DistanceY - 6);

                                        StylusPointCollection points = new StylusPointCollection();
                                        points.Add(sp1);
                                        points.Add(sp2);
                                        points.Add(sp3);
                                        points.Add(sp4);
                                        points.Add(sp5);
                                        points.Add(sp6);

                                        Stroke stroke = new Stroke(points);
                                        stroke.DrawingAttributes.Width = 4;
                                        stroke.DrawingAttributes.Height = 4;
                                        stroke.DrawingAttributes.Color = Color.FromArgb(255, 0, 255, 255);
                                        stroke.DrawingAttributes.IsHighlighter = false;

                                        Connector connector = new Connector();
                                        connector.ConnectorStroke = stroke;
                                        connector.ConnectionType = (int)ConnectionType.LoopItemSourceToLoopItemSink;
                                        connector.Child = item_loop;
                                        // The parent at slot itemCount - 1 must be a
                                        // LoopItemVerLabView when the flag is set, or the cast
                                        // yields null.
                                        LoopItemVerLabView tempRef = Works[tempNUM][itemCount - 1] as LoopItemVerLabView;
                                        connector.Parent = tempRef;

                                        item_loop._connect_from = connector;
                                        tempRef._connect_to = connector;

                                        tempRef.Item_Connected = true;
                                        Works[tempNUM][itemCount - 1] = tempRef;

                                        // The stroke goes into the parent's slot, keeping the rule
                                        // that stroke k leaves element k.
                                        Works_Strokes[tempNUM][itemCount - 1] = stroke;
                                    }
                                    else
                                    {//Normal to loop

                                        // A rectangle precedes this loop, so the link is
                                        // PosItemSourceToLoopItemSink with an ActionRectangle
                                        // parent.
                                        item_loop.Item_Be_Connected = true;

                                        StylusPoint sp1 = new StylusPoint(thisX + 48, thisY - 27 - DistanceY);
                                        StylusPoint sp2 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp3 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp4 = new StylusPoint(thisX + 48 - 3, thisY - DistanceY - 6);
                                        StylusPoint sp5 = new StylusPoint(thisX + 48, thisY - DistanceY);
                                        StylusPoint sp6 = new StylusPoint(thisX + 48 + 3, thisY - DistanceY - 6);

                                        StylusPointCollection points = new StylusPointCollection();
                                        points.Add(sp1);
                                        points.Add(sp2);
                                        points.Add(sp3);
                                        points.Add(sp4);
                                        points.Add(sp5);
                                        points.Add(sp6);

                                        Stroke stroke = new Stroke(points);
                                        stroke.DrawingAttributes.Width = 4;
                                        stroke.DrawingAttributes.Height = 4;
                                        stroke.DrawingAttributes.Color = Color.FromArgb(255, 0, 255, 255);
                                        stroke.DrawingAttributes.IsHighlighter = false;

                                        Connector connector = new Connector();
                                        connector.ConnectorStroke = stroke;
                                        connector.ConnectionType = (int)ConnectionType.PosItemSourceToLoopItemSink;
                                        connector.Child = item_loop;
                                        ActionRectangle tempRef = Works[tempNUM][itemCount - 1] as ActionRectangle;
                                        connector.Parent = tempRef;

                                        item_loop._connect_from = connector;
                                        tempRef._connect_to = connector;

                                        tempRef.Item_Connected = true;
                                        Works[tempNUM][itemCount - 1] = tempRef;
                                        Works_Strokes[tempNUM][itemCount - 1] = stroke;
                                    }
                                    // As with one-record loops, the wrap is applied before the
                                    // extra 146, so a wrapped column continues at 246.
                                    if (thisY >= 3800)
                                    {
                                        thisY = 100;
                                        thisX += 300;
                                    }
                                    // The closed loop keeps its slot, itemCount advances, and the
                                    // next link is marked as starting from a loop.
                                    Works[tempNUM][itemCount] = item_loop;
                                    itemCount++;
                                    thisY += 146;
                                    _Is_Last_Are_Loop_Connect = true;
                                }
                            }
                            else
                            {
                                // A middle record of an open loop becomes one more member of the
                                // loop at slot itemCount. Nothing is placed on the canvas or
                                // linked, and thisY and itemCount stay put until the end record.
                                LoopItemVerLabView item_loop = Works[tempNUM][itemCount] as LoopItemVerLabView;

                                // The container grows by one 64-high row per member. After three
                                // members it is 192 high.
                                item_loop.ActionRectangleContainer.Height += 64;
                                // This member uses the parameterless constructor, so no ItemNumber
                                // is consumed.
                                ActionRectangle in_loop_ar = new ActionRectangle();
                                in_loop_ar.Is_In_Loop = true;
                                in_loop_ar._Is_Seted = true;
                                in_loop_ar.Item_Speed = tempPD[i].Speed;
                                in_loop_ar.Item_Delay = tempPD[i].Delay;
                                in_loop_ar.Item_Music_State = tempPD[i].Music_State;
                                in_loop_ar.Item_Music_Number = tempPD[i].Music_Number;
                                if (in_loop_ar.Item_Speed > 199)
                                {
                                    in_loop_ar.Is_Special_Item = true;
                                }
                                //Make it fine
                                in_loop_ar.MouseDoubleClick += new MouseButtonEventHandler(InLoopRect_MouseDoubleClick);
                                in_loop_ar.PreviewMouseDown += new MouseButtonEventHandler(NewRect_PreviewMouseDown);
                                in_loop_ar.MouseLeftButtonUp += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonUp);
                                in_loop_ar.MouseLeftButtonDown += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonDown);


                                //右键菜单
                                ContextMenu sam2 = new ContextMenu();
                                DropShadowEffect dse2 = new DropShadowEffect();
                                sam2.Effect = dse2;
                                sam2.Opacity = 0.8;
                                MenuItem _editActionInLoop = new MenuItem();
                                _editActionInLoop.Header = "Editing action";
                                _editActionInLoop.Click += new RoutedEventHandler(EditMenu_Pos_Click);
                                Separator _DelimiterL5 = new Separator();
                                MenuItem _removeInLoopL3 = new MenuItem();
                                _removeInLoopL3.Header = "Remove module";
                                _removeInLoopL3.Click += new RoutedEventHandler(EditMenu_inLoopPos_Delete_Cliced);



                                sam2.Items.Add(_editActionInLoop);
                                sam2.Items.Add(_DelimiterL5);
                                sam2.Items.Add(_removeInLoopL3);
                                in_loop_ar.ContextMenu = sam2;


                                // The 0-based member index comes from the current count, and the
                                // caption shows it plus one.
                                in_loop_ar.Item_Number = item_loop.Item_Content;

                                in_loop_ar.Text_Content.Text = (item_loop.Item_Content + 1).ToString();

                                // This copies the record's 24 Pos values without a null check on
                                // Pos.
                                for (int k = 0; k < 24; k++)
                                {
                                    in_loop_ar.Position[k] = tempPD[i].Pos[k];
                                }

                                ///添加并创建成员矩形

                                item_loop.ActionRectangleContainer.Children.Add(in_loop_ar);
                                // PosesinLoop is indexed by the same member index, and the
                                // member's top inside the loop is 10 + index * 64.
                                item_loop.PosesinLoop[item_loop.Item_Content] = in_loop_ar;
                                InkCanvas.SetLeft(in_loop_ar, 20);
                                InkCanvas.SetTop(in_loop_ar, 10 + item_loop.Item_Content * 64);
                                // This stores the same loop object back into its slot; itemCount
                                // still does not advance.
                                Works[tempNUM][itemCount] = item_loop;


                                // The count moves on, so the next member gets the next index and
                                // row.
                                item_loop.Item_Content += 1;


                            }
                        }
                    }
                }

                //显示在工作区UIElement

                // A file with no records (saved with no connected chain) opens as number 1, empty.
                if (NameDict.Count > 0)
                {
                    // The chain with the smallest key in NameDict is shown. That key must also be
                    // a loaded number in Works, or the lookup throws KeyNotFoundException.
                    WorkSpace.Children.Clear();
                    // Null slots left by loop members and skipped records are filtered out before
                    // the elements are added to the canvas.
                    foreach (UIElement child in Works[NameDict.Keys.Min()])
                    {
                        if (child != null)
                            WorkSpace.Children.Add(child);
                    }
                    WorkSpace.Strokes.Clear();
                    // Only that chain's non-null arrow strokes are put back on the InkCanvas.
                    // Other chains stay in Works_Strokes until one of them is selected.
                    foreach (Stroke str in Works_Strokes[NameDict.Keys.Min()])
                    {
                        if (str != null)
                            WorkSpace.Strokes.Add(str);
                    }
                    // Last_Button_Num, NumberNow and JumpToNumber are all set to the displayed
                    // number and its name from NameDict.
                    Last_Button_Num = NameDict.Keys.Min();

                    NumberNow.Text = NameDict[NameDict.Keys.Min()];
                    JumpToNumber.Text = NameDict[NameDict.Keys.Min()];
                }
                else
                {
                    // With an empty name map, the workspace stays cleared and the number fields
                    // fall back to 1.
                    Last_Button_Num = 1;
                    NumberNow.Text = "1";
                    JumpToNumber.Text = "1";
                }

                //刷新当前流程列
                NumberContainer.Children.Clear();
                // SortedDictionary enumerates its keys in ascending order, so the number list is
                // rebuilt in numeric order. Each loaded number takes its label from NameDict.
                foreach (int k in Works.Keys)
                {
                    // Each NumberControl carries the name and the number. Its name-change and
                    // click events go to the window's shared handlers.
                    NumberControl ncReadFile = new NumberControl(NameDict[k], k);
                    ncReadFile.NameChangedEvent += new NumberControl.NameChangedEventHandler(currentNumber_NameChangedEvent);
                    ncReadFile.MouseLeftButtonUp += new MouseButtonEventHandler(currentNumber_MouseLeftButtonUp);
                    ContextMenu _cm = new ContextMenu();
                    MenuItem _renameItem = new MenuItem();
                    _renameItem.Header = "Rename";
                    _renameItem.Click += new RoutedEventHandler(NumberControlRename);
                    // Both menu items carry the number k in their Tag for the shared rename and
                    // delete click handlers.
                    _renameItem.Tag = k;
                    _cm.Items.Add(_renameItem);
                    MenuItem _deleteItem = new MenuItem();
                    _deleteItem.Header = "Delete";
                    _deleteItem.Click += new RoutedEventHandler(NumberControlDelete);
                    _deleteItem.Tag = k;
                    _cm.Items.Add(_deleteItem);
                    ncReadFile.ContextMenu = _cm;
                    NumberContainer.Children.Add(ncReadFile);
                }
            }
        }
        #endregion ActionRectangle.FileReader
    }
}
