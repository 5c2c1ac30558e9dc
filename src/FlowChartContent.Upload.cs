/*
 * Rebuilds the whole flow chart from the workflow returned by UploadPositionWindow, replacing
 * every group, stroke and start item once the modal dialog reports success. The records come as
 * one flat array that is grouped by its number field. The first record of each run of equal
 * numbers becomes the group's start item, and later records become plain action rectangles or loop
 * views that hold nested action rectangles. Layout position, the next free slot and two loop flags
 * carry over from record to record, so record order decides both where elements sit and how they
 * are linked. Each element after the start is tied to the element in the slot before it by a
 * Connector and an arrow Stroke, and the stroke is stored in that earlier slot. At the end the
 * group with the smallest name key is shown and the number list is rebuilt from Works.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Ink;

namespace WPFPriviRel
{
    /// <summary>
    /// FlowChartContent.xaml 的交互逻辑
    /// </summary>
    public partial class FlowChartContent : Window
    {
        /// <summary>
        /// 上传工作流到下位机[需要设备Ready]
        /// </summary>
        private void UpLoadImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The dialog gets the current stream and name map and is shown modally, so nothing
            // below runs until it closes. When Is_Successed is false the chart, the dictionaries
            // and the canvas are left as they were.
            UploadPositionWindow upload = new UploadPositionWindow(iStream, NameDict);
            upload.ShowDialog();
            if (upload.Is_Successed)
            {
                // The name map is rebuilt as a new SortedDictionary from the dialog's map. Its
                // keys must include every group number, because the number list at the end indexes
                // NameDict with each key of Works and throws KeyNotFoundException on a missing
                // one.
                NameDict = new SortedDictionary<int, string>(upload.NameDict);
                // The records are copied into a local array of the same length, and everything
                // below reads only from POSES.
                PosData[] POSES = new PosData[upload.Up_Load_Datas.Length];
                upload.Up_Load_Datas.CopyTo(POSES, 0);
                // The canvas children, the strokes and the three per-group dictionaries are all
                // replaced before rebuilding, so nothing from the previous chart survives an
                // upload.
                WorkSpace.Children.Clear();
                WorkSpace.Strokes.Clear();
                Works = new SortedDictionary<int, UIElement[]>();
                Works_Strokes = new SortedDictionary<int, Stroke[]>();
                Start_AR = new SortedDictionary<int, ActionRectangle>();
                Menu_Button1.IsChecked = true;
                // the_x and the_y give the canvas position of the next top-level element. Every
                // new group restarts at (450, 100), and each placed element moves the_y down.
                double the_x = 450;
                double the_y = 100;
                int length = POSES.Length;
                // beforeNum holds the number of the previous record. It starts at -1, so the first
                // record opens a group for any number other than -1.
                int beforeNum = -1;
                // max_Current_Num sizes the current group's arrays. current_Num is the slot the
                // next element goes into, and after a loop opens it stays on that loop's slot
                // until the loop's closing record.
                int max_Current_Num = 0;
                int current_Num = 0;
                bool has_get_start = false;
                // in_loop is true while a loop view has been opened by a start record and not yet
                // closed. pre_is_loop tells whether slot current_Num - 1 holds a
                // LoopItemVerLabView, which picks the cast and the connection type for the next
                // link.
                bool in_loop = false;
                bool pre_is_loop = false;
                for (int i = 0; i < length; i++)
                {
                    if (POSES[i].number == 1 && !has_get_start) { has_get_start = true; }
                    // A group starts whenever the number differs from the record just before it. A
                    // number that reappears after a different one starts a fresh group, and that
                    // group overwrites the earlier entries for the number in Works, Works_Strokes
                    // and Start_AR.
                    if (beforeNum != POSES[i].number)
                    {
                        beforeNum = POSES[i].number;
                        max_Current_Num = 0;
                        the_x = 450;
                        the_y = 100;
                        // The count covers every later record with this number, not just the
                        // current run, and it includes loop members and records without a pose.
                        // The arrays are therefore often longer than needed. Example: five records
                        // numbered 1 holding start, loop start, loop middle, loop end and an
                        // action give a count of 5, but only slots 0 to 2 are filled. Slots 3 and
                        // 4 stay null and are skipped when shown.
                        for (int k = i; k < length; k++)
                        {
                            if (POSES[k].number == beforeNum) { max_Current_Num++; }
                        }
                        Works[beforeNum] = new UIElement[max_Current_Num];
                        // Each stroke is stored in the slot of the element it leaves from, so the
                        // stroke array is one shorter than the element array. A group with a
                        // single record gets an empty stroke array.
                        Works_Strokes[beforeNum] = new Stroke[max_Current_Num - 1];
                        // Start Item. #
                        ActionRectangle item = new ActionRectangle();
                        // The first record of a group always becomes the start item, whatever its
                        // loop flags say. It is marked visually by the maketostart storyboard
                        // taken from the item's own resources.
                        Storyboard storyboard = item.FindResource("maketostart") as Storyboard;
                        storyboard.Begin();
                        // The start pose is copied into a fresh 24-element array with CopyTo. A
                        // start record therefore needs a non-null Pos of at most 24 values, unlike
                        // plain action records, which are skipped when Pos is null.
                        item.Position = new double[24];
                        POSES[i].Pos.CopyTo(item.Position, 0);
                        item.Item_Speed = POSES[i].Speed;
                        item.Item_Delay = POSES[i].Delay;
                        item.Item_Music_Number = POSES[i].Music_Number;
                        item.Item_Music_State = POSES[i].Music_State;
                        ContextMenu contextMenu = new ContextMenu();
                        DropShadowEffect effect = new DropShadowEffect();
                        contextMenu.Effect = effect;
                        contextMenu.Opacity = 0.8;
                        // The start item's menu offers Remove Flag where plain actions offer Set
                        // to start action, and it has no Replication module entry.
                        MenuItem menuItemNotstart = new MenuItem(); menuItemNotstart.Header = "Remove Flag"; menuItemNotstart.Click += new RoutedEventHandler(Remove_Start_Flag_Click);
                        Separator separator0 = new Separator();
                        MenuItem menuItemSetting = new MenuItem(); menuItemSetting.Header = "Editing action"; menuItemSetting.Click += new RoutedEventHandler(EditMenu_Pos_Click);
                        Separator separator1 = new Separator();
                        MenuItem menuItemConnect = new MenuItem(); menuItemConnect.Header = "Connection module"; menuItemConnect.Click += new RoutedEventHandler(Menu_ConnetPos_Click);
                        Separator separator2 = new Separator();
                        MenuItem menuItem0 = new MenuItem(); menuItem0.Header = "Remove module"; menuItem0.Click += new RoutedEventHandler(Menu_DeletePos_Click);
                        MenuItem menuItem1 = new MenuItem(); menuItem1.Header = "Clear connection"; menuItem1.Click += new RoutedEventHandler(Clear_Connector_Click);

                        contextMenu.Items.Add(menuItemNotstart);
                        contextMenu.Items.Add(separator0);
                        contextMenu.Items.Add(menuItemSetting);
                        contextMenu.Items.Add(separator1);
                        contextMenu.Items.Add(menuItemConnect);
                        contextMenu.Items.Add(separator2);
                        contextMenu.Items.Add(menuItem0);
                        contextMenu.Items.Add(menuItem1);
                        item.ContextMenu = contextMenu;//创建item的右键菜单.

                        // Start items use the same mouse handlers as plain action items, so
                        // selection, dragging and double-click editing behave alike for both.
                        item.MouseDoubleClick += new MouseButtonEventHandler(NewRect_MouseDoubleClick);
                        item.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(NewRect_PreviewMouseLeftButtonDown);
                        item.PreviewMouseDown += new MouseButtonEventHandler(NewRect_PreviewMouseDown);
                        item.MouseLeftButtonDown += new MouseButtonEventHandler(NewRect_MouseLeftButtonDown);
                        item.MouseLeftButtonUp += new MouseButtonEventHandler(NewRect_MouseLeftButtonUp);
                        item.MouseEnter += new MouseEventHandler(NewRect_MouseEnter);
                        item.MouseLeave += new MouseEventHandler(NewRect_MouseLeave);
                        // Is_Start_Item and _Is_Seted mark this element as the group's start with
                        // its pose already loaded.
                        item.Is_Start_Item = true;
                        item._Is_Seted = true;
                        InkCanvas.SetLeft(item, the_x);
                        InkCanvas.SetTop(item, the_y);
                        // The start item is also flagged _Is_Loop_End, and Item_Belonged records
                        // the group number it belongs to.
                        item._Is_Loop_End = true; item.Item_Belonged = beforeNum;
                        // A speed above 199 marks a record as a special item and relabels it
                        // Instruct. The same threshold is applied to every kind of item below, but
                        // nested loop items keep their numeric label.
                        if (item.Item_Speed > 199)
                        {
                            item.Is_Special_Item = true; item.Text_Content.Text = "Instruct";
                        }
                        // Start_AR maps each group number to its start item, one per group.
                        Start_AR[beforeNum] = item;
                        // Each placed element moves the_y down by DistanceY. Once the next
                        // position reaches 3800, the layout wraps to a new column 300 to the right
                        // and starts again at y 100.
                        the_y += DistanceY;
                        if (the_y >= 3800) { the_y = 100; the_x += 300; }
                        Works[beforeNum][0] = item;
                        // Setting current_Num to 1 points past the start item. Both loop flags are
                        // reset so a new group never continues the previous group's loop.
                        current_Num = 1;
                        pre_is_loop = false;
                        in_loop = false;
                    }
                    else
                    {
                        //进入了循环区.
                        if (!in_loop)
                        {
                            // Outside a loop, a record marked as loop start opens a
                            // LoopItemVerLabView, and the record's own pose becomes that view's
                            // first nested action.
                            if (POSES[i].Is_Loop_Start)
                            {
                                LoopItemVerLabView item = new LoopItemVerLabView(POSES[i].Loop_Time);
                                // The container height grows by 64 for each nested action,
                                // matching the 64-pixel step used to place nested items inside it.
                                item.ActionRectangleContainer.Height = 64;
                                // Loop_Time is passed to the constructor and also written to
                                // Loop_Number and the visible count text.
                                item.Loop_Number = POSES[i].Loop_Time; item.LoopNumberTextBlock.Text = POSES[i].Loop_Time.ToString();

                                item.MouseLeftButtonDown += new MouseButtonEventHandler(LIVLV_MouseLeftButtonDown);
                                item.MouseEnter += new MouseEventHandler(ActionRectangleContainer_MouseEnter);
                                item.MouseLeave += new MouseEventHandler(ActionRectangleContainer_MouseLeave);

                                item.PreviewMouseDown += new MouseButtonEventHandler(LIVLV_PreviewMouseDown);
                                item.MouseLeftButtonUp += new MouseButtonEventHandler(LIVLV_MouseLeftButtonUp);
                                // The loop view's menu deletes and clears connections through
                                // loop-specific handlers, while its connect entry shares
                                // Menu_ConnetPos_Click with action items.
                                ContextMenu contextMenu = new ContextMenu(); contextMenu.Opacity = 0.8;
                                MenuItem menuitem1 = new MenuItem(); menuitem1.Header = "Set Loop"; menuitem1.Click += new RoutedEventHandler(Edit_Menu_Loop_Click);
                                Separator separatorSet = new Separator();
                                MenuItem menuItemConnect = new MenuItem(); menuItemConnect.Header = "Connection module"; menuItemConnect.Click += new RoutedEventHandler(Menu_ConnetPos_Click);
                                Separator separatorConnect = new Separator();
                                MenuItem menuItemDelete = new MenuItem(); menuItemDelete.Header = "Remove module"; menuItemDelete.Click += new RoutedEventHandler(Menu_LoopDelete_Click);
                                MenuItem menuItemLoopCon = new MenuItem(); menuItemLoopCon.Header = "Clear connection"; menuItemLoopCon.Click += new RoutedEventHandler(Menu_LoopConnectorClear_Click);
                                MenuItem menuItemLoopCopy = new MenuItem(); menuItemLoopCopy.Header = "Replication module"; menuItemLoopCopy.Click += new RoutedEventHandler(Loop_Copy_Click);

                                Separator separatorDelete = new Separator();
                                contextMenu.Items.Add(menuitem1);
                                contextMenu.Items.Add(separatorSet);
                                contextMenu.Items.Add(menuItemConnect);
                                contextMenu.Items.Add(separatorConnect);
                                contextMenu.Items.Add(menuItemDelete);
                                contextMenu.Items.Add(menuItemLoopCon);
                                contextMenu.Items.Add(separatorDelete);
                                contextMenu.Items.Add(menuItemLoopCopy);
                                item.ContextMenu = contextMenu;//创建内嵌.

                                #region 填充内部动作.
                                // Nested actions are ActionRectangles flagged Is_In_Loop, with
                                // their own double-click and left-button handlers and a reduced
                                // menu offering only edit and remove.
                                ActionRectangle item_content = new ActionRectangle();
                                item_content.MouseDoubleClick += new MouseButtonEventHandler(InLoopRect_MouseDoubleClick);
                                item_content.PreviewMouseDown += new MouseButtonEventHandler(NewRect_PreviewMouseDown);
                                item_content.MouseLeftButtonUp += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonUp);
                                item_content.MouseLeftButtonDown += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonDown);
                                contextMenu = new ContextMenu();
                                DropShadowEffect effect = new DropShadowEffect();
                                contextMenu.Effect = effect;
                                contextMenu.Opacity = 0.8;
                                MenuItem menuItemSetting1 = new MenuItem(); menuItemSetting1.Header = "Editing action"; menuItemSetting1.Click += new RoutedEventHandler(EditMenu_Pos_Click);
                                Separator separator21 = new Separator();
                                MenuItem menuItem100 = new MenuItem(); menuItem100.Header = "Remove module"; menuItem100.Click += new RoutedEventHandler(EditMenu_inLoopPos_Delete_Cliced);
                                contextMenu.Items.Add(menuItemSetting1);
                                contextMenu.Items.Add(separator21);
                                contextMenu.Items.Add(menuItem100);
                                item_content.ContextMenu = contextMenu;
                                // Item_Content counts the nested actions added so far. It supplies
                                // the nested item's index, its 1-based label and its top offset of
                                // 10 + index × 64, and it is incremented after placement. Example:
                                // the third nested action has index 2, label 3 and top 138.
                                item_content.Item_Number = item.Item_Content;
                                item_content.Text_Content.Text = (item.Item_Content + 1).ToString();
                                item_content.Item_Delay = POSES[i].Delay;
                                item_content.Item_Speed = POSES[i].Speed;
                                item_content.Item_Music_State = POSES[i].Music_State;
                                item_content.Item_Music_Number = POSES[i].Music_Number;
                                if (item_content.Item_Speed > 199)
                                {
                                    item_content.Is_Special_Item = true;
                                }
                                // Nested poses are written one element at a time into the item's
                                // existing Position array, so the record's Pos must hold at least
                                // 24 values.
                                for (int k = 0; k < 24; k++) { item_content.Position[k] = POSES[i].Pos[k]; }
                                item_content._Is_Seted = true;
                                item_content.Is_In_Loop = true;
                                item.ActionRectangleContainer.Children.Add(item_content);
                                // PosesinLoop keeps the nested actions under the same index used
                                // for their label and position.
                                item.PosesinLoop[item.Item_Content] = item_content;
                                InkCanvas.SetLeft(item_content, 20);
                                InkCanvas.SetTop(item_content, 10 + item.Item_Content * 64);
                                item.Item_Content++;
                                // The loop view takes slot current_Num at once, but current_Num
                                // only advances when the loop closes, so middle and closing
                                // records find the view in that same slot. A start record that is
                                // not also an end leaves the loop open, and the view is not yet
                                // placed or linked.
                                Works[beforeNum][current_Num] = item;
                                //连接器创建.#
                                if (!POSES[i].Is_Loop_End) { in_loop = true; }
                                else
                                {
                                    // A record that both opens and closes a loop forms a
                                    // one-action loop that is placed and linked right here. The
                                    // view sits 72 left of the column, which is x 378 when the_x
                                    // is 450.
                                    InkCanvas.SetLeft(item, the_x - 72);
                                    InkCanvas.SetTop(item, the_y);// 不结束就不增长.
                                    the_y += DistanceY;
                                    // When pre_is_loop is set the previous slot holds a loop view,
                                    // and otherwise it holds an ActionRectangle. The cast has to
                                    // match that, or it throws InvalidCastException.
                                    if (pre_is_loop)
                                    {
                                        item.Item_Be_Connected = true;
                                        // The arrow is built after the_y has moved on, so the_y -
                                        // DistanceY is this element's top. The shaft is vertical
                                        // at the_x + 48 and runs from 27 above the top down to the
                                        // top, and the head returns through points 3 to each side
                                        // and 6 above the tip. Example: with the_x 450 and a top
                                        // of 400, the shaft runs from (498, 373) to (498, 400) and
                                        // the head points are (495, 394) and (501, 394).
                                        StylusPoint sp0 = new StylusPoint(the_x + 48, the_y - 27 - DistanceY);
                                        StylusPoint sp1 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp2 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp3 = new StylusPoint(the_x + 48 - 3, the_y - DistanceY - 6);
                                        StylusPoint sp4 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp5 = new StylusPoint(the_x + 48 + 3, the_y - DistanceY - 6);
                                        StylusPointCollection sps = new StylusPointCollection();
                                        sps.Add(sp0); sps.Add(sp1); sps.Add(sp2); sps.Add(sp3); sps.Add(sp4); sps.Add(sp5);
                                        Stroke stroke3 = new Stroke(sps);
                                        stroke3.DrawingAttributes.Width = 4; stroke3.DrawingAttributes.Height = 4;
                                        stroke3.DrawingAttributes.Color = Colors.Aqua;
                                        stroke3.DrawingAttributes.IsHighlighter = false;
                                        //动作按钮连接到当前循环按钮
                                        Connector connector = new Connector();
                                        // The Connector holds the stroke and both ends. The
                                        // previous element keeps it as _connect_to and this
                                        // element as _connect_from, so in this pass each element
                                        // gets at most one outgoing link and one incoming link.
                                        connector.ConnectorStroke = stroke3;
                                        connector.ConnectionType = (int)ConnectionType.LoopItemSourceToLoopItemSink;
                                        connector.Child = item;
                                        LoopItemVerLabView iteml = (LoopItemVerLabView)Works[beforeNum][current_Num - 1];// 为前一个对象.
                                        connector.Parent = iteml;
                                        item._connect_from = connector;
                                        iteml._connect_to = connector; iteml.Item_Connected = true;
                                        Works[beforeNum][current_Num - 1] = iteml;
                                        // The stroke goes into the previous element's slot, which
                                        // is why the stroke array is one shorter than the element
                                        // array.
                                        Works_Strokes[beforeNum][current_Num - 1] = stroke3;
                                    }
                                    else
                                    {
                                        item.Item_Be_Connected = true;
                                        StylusPoint sp0 = new StylusPoint(the_x + 48, the_y - 27 - DistanceY);
                                        StylusPoint sp1 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp2 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp3 = new StylusPoint(the_x + 48 - 3, the_y - DistanceY - 6);
                                        StylusPoint sp4 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp5 = new StylusPoint(the_x + 48 + 3, the_y - DistanceY - 6);
                                        StylusPointCollection sps = new StylusPointCollection();
                                        sps.Add(sp0); sps.Add(sp1); sps.Add(sp2); sps.Add(sp3); sps.Add(sp4); sps.Add(sp5);
                                        Stroke stroke3 = new Stroke(sps);
                                        stroke3.DrawingAttributes.Width = 4; stroke3.DrawingAttributes.Height = 4;
                                        stroke3.DrawingAttributes.Color = Colors.Aqua;
                                        stroke3.DrawingAttributes.IsHighlighter = false;
                                        Connector connector = new Connector();
                                        connector.ConnectorStroke = stroke3;
                                        // The previous element is the start item or a plain
                                        // action, so the link type is PosItemSourceToLoopItemSink.
                                        connector.ConnectionType = (int)ConnectionType.PosItemSourceToLoopItemSink;
                                        connector.Child = item;
                                        ActionRectangle itema = (ActionRectangle)Works[beforeNum][current_Num - 1];// 为前一个对象.
                                        connector.Parent = itema;
                                        item._connect_from = connector;
                                        itema._connect_to = connector; itema.Item_Connected = true;
                                        Works[beforeNum][current_Num - 1] = itema;
                                        Works_Strokes[beforeNum][current_Num - 1] = stroke3; //重新定义.
                                    }
                                    // The wrap check comes after the arrow is built, so a wrap
                                    // only changes where the next element goes.
                                    if (the_y >= 3800) { the_y = 100; the_x += 300; }
                                    Works[beforeNum][current_Num] = item;

                                    current_Num++;
                                    // An extra 146 on top of DistanceY leaves room for the loop
                                    // view's height before the next element.
                                    the_y += 146; // the_y改变.
                                    // pre_is_loop makes the next link cast the previous slot to
                                    // LoopItemVerLabView and use a loop-source connection type.
                                    pre_is_loop = true;
                                }
                                #endregion
                                // in_loop ends up true exactly when this start record was not also
                                // an end, which agrees with the assignment above.
                                in_loop = !POSES[i].Is_Loop_End;
                            }
                            else// not loop start and end.
                            {
                                // A plain action with no pose is skipped entirely: no element and
                                // no link are made, and current_Num does not move, so the next
                                // action links to the same previous element.
                                if (POSES[i].Pos == null) { continue; }
                                // ItemNumber is a running counter that the upload does not reset.
                                // It is passed to each new plain action and then incremented.
                                ActionRectangle item = new ActionRectangle(ItemNumber); ItemNumber++; //创建新的动作按钮. 增加动作.
                                ContextMenu contextMenu = new ContextMenu();
                                DropShadowEffect effect = new DropShadowEffect();
                                contextMenu.Effect = effect;
                                contextMenu.Opacity = 0.8;
                                // Only plain actions get the Set to start action and Replication
                                // module entries, alongside edit, connect, remove and clear.
                                MenuItem menuItemSetStart = new MenuItem(); menuItemSetStart.Header = "Set to start action"; menuItemSetStart.Click += new RoutedEventHandler(Menu_SetAsStart_Click);
                                Separator separator0 = new Separator();
                                MenuItem menuItemSetting = new MenuItem(); menuItemSetting.Header = "Editing action"; menuItemSetting.Click += new RoutedEventHandler(EditMenu_Pos_Click);
                                Separator separator1 = new Separator();
                                MenuItem menuItemConnect = new MenuItem(); menuItemConnect.Header = "Connection module"; menuItemConnect.Click += new RoutedEventHandler(Menu_ConnetPos_Click);
                                Separator separator2 = new Separator();

                                MenuItem menuItem0 = new MenuItem(); menuItem0.Header = "Remove module"; menuItem0.Click += new RoutedEventHandler(Menu_DeletePos_Click);
                                MenuItem menuItem1 = new MenuItem(); menuItem1.Header = "Clear connection"; menuItem1.Click += new RoutedEventHandler(Clear_Connector_Click);
                                MenuItem menuItem2 = new MenuItem(); menuItem2.Header = "Replication module"; menuItem2.Click += new RoutedEventHandler(Menu_Copy_Click);

                                Separator separator = new Separator();
                                contextMenu.Items.Add(menuItemSetStart);
                                contextMenu.Items.Add(separator0);
                                contextMenu.Items.Add(menuItemSetting);
                                contextMenu.Items.Add(separator1);
                                contextMenu.Items.Add(menuItemConnect);
                                contextMenu.Items.Add(separator2);

                                contextMenu.Items.Add(menuItem0);
                                contextMenu.Items.Add(menuItem1);
                                contextMenu.Items.Add(separator);
                                contextMenu.Items.Add(menuItem2);
                                item.ContextMenu = contextMenu;//创建item的右键菜单.

                                item.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(NewRect_PreviewMouseLeftButtonDown);
                                item.PreviewMouseDown += new MouseButtonEventHandler(NewRect_PreviewMouseDown);
                                item.MouseDoubleClick += new MouseButtonEventHandler(NewRect_MouseDoubleClick);
                                item.MouseLeftButtonDown += new MouseButtonEventHandler(NewRect_MouseLeftButtonDown);
                                item.MouseLeftButtonUp += new MouseButtonEventHandler(NewRect_MouseLeftButtonUp);
                                item.MouseEnter += new MouseEventHandler(NewRect_MouseEnter);
                                item.MouseLeave += new MouseEventHandler(NewRect_MouseLeave);
                                InkCanvas.SetLeft(item, the_x);
                                InkCanvas.SetTop(item, the_y);
                                // The plain action is placed in the current column before the_y
                                // advances. The pose copy that follows needs at least 24 values in
                                // Pos.
                                the_y += DistanceY;
                                //连接.
                                for (int k = 0; k < 24; k++) { item.Position[k] = POSES[i].Pos[k]; }
                                item.Item_Speed = POSES[i].Speed;
                                item.Item_Delay = POSES[i].Delay;

                                item.Item_Music_Number = POSES[i].Music_Number;
                                item.Item_Music_State = POSES[i].Music_State;

                                if (item.Item_Speed > 199)
                                {
                                    item.Is_Special_Item = true;
                                    item.Text_Content.Text = "Instruct";
                                }
                                item.Item_be_Connected = true;
                                item._Is_Seted = true;
                                // 刷新坐标.
                                StylusPoint sp0 = new StylusPoint(the_x + 48, the_y - 27 - DistanceY);
                                // The arrow uses the same shape as the loop links: a shaft at
                                // the_x + 48 ending at this item's top, which is the_y - DistanceY
                                // after the step above.
                                StylusPoint sp1 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                StylusPoint sp2 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                StylusPoint sp3 = new StylusPoint(the_x + 48 - 3, the_y - DistanceY - 6);
                                StylusPoint sp4 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                StylusPoint sp5 = new StylusPoint(the_x + 48 + 3, the_y - DistanceY - 6);
                                StylusPointCollection sps = new StylusPointCollection();
                                sps.Add(sp0); sps.Add(sp1); sps.Add(sp2); sps.Add(sp3); sps.Add(sp4); sps.Add(sp5);
                                Stroke stroke3 = new Stroke(sps);
                                stroke3.DrawingAttributes.Width = 4; stroke3.DrawingAttributes.Height = 4;
                                stroke3.DrawingAttributes.Color = Colors.Aqua;
                                stroke3.DrawingAttributes.IsHighlighter = false;
                                // As with loops, the wrap happens after the arrow is computed and
                                // only moves the next element.
                                if (the_y >= 3800) { the_y = 100; the_x += 300; }
                                // A plain action after the start item or another action gets a
                                // PosItemSourceToPosItemSink link, and after a loop view it gets
                                // LoopItemSourceToPosItemSink.
                                if (!pre_is_loop)
                                {
                                    Connector connector = new Connector();
                                    connector.ConnectorStroke = stroke3;
                                    connector.ConnectionType = (int)ConnectionType.PosItemSourceToPosItemSink;
                                    connector.Child = item;
                                    ActionRectangle itema = (ActionRectangle)Works[beforeNum][current_Num - 1];// 为前一个对象.
                                    connector.Parent = itema;
                                    item._connect_from = connector;
                                    itema._connect_to = connector; itema.Item_Connected = true;
                                    Works[beforeNum][current_Num - 1] = itema;
                                    Works[beforeNum][current_Num] = item;
                                    Works_Strokes[beforeNum][current_Num - 1] = stroke3; //重新定义.
                                }
                                else
                                {
                                    Connector connector = new Connector();
                                    connector.ConnectorStroke = stroke3;
                                    connector.ConnectionType = (int)ConnectionType.LoopItemSourceToPosItemSink;
                                    connector.Child = item;
                                    LoopItemVerLabView iteml = (LoopItemVerLabView)Works[beforeNum][current_Num - 1];// 为前一个对象.
                                    connector.Parent = iteml;
                                    item._connect_from = connector;
                                    iteml._connect_to = connector; iteml.Item_Connected = true;
                                    Works[beforeNum][current_Num - 1] = iteml;
                                    Works[beforeNum][current_Num] = item; //赋值都一样.
                                    Works_Strokes[beforeNum][current_Num - 1] = stroke3; //重新定义.
                                }
                                // Clearing pre_is_loop and advancing current_Num make this action
                                // the source of the next link.
                                pre_is_loop = false;
                                current_Num++;
                            }
                        }
                        else
                        {
                            // Inside an open loop, records are added to the loop view in slot
                            // current_Num until one is marked as loop end.
                            if (POSES[i].Is_Loop_End)
                            {
                                in_loop = false; // 结束内部动作区.
                                // A record marked both end and start while a loop is open only
                                // closes the loop. Its pose is not added anywhere and no new loop
                                // is opened.
                                if (!POSES[i].Is_Loop_Start) // 是循环结束而不是动作开始.
                                {
                                    //Loop 内部元素创建
                                    LoopItemVerLabView item = (LoopItemVerLabView)Works[beforeNum][current_Num];
                                    // The loop view opened earlier is fetched from slot
                                    // current_Num, which has not advanced since the loop opened,
                                    // and it grows by 64 for the closing action.
                                    item.ActionRectangleContainer.Height += 64;
                                    // Loop_Seted is set only when a loop closes through a separate
                                    // end record, not for one-action loops.
                                    item.Loop_Seted = true;
                                    ActionRectangle item_content = new ActionRectangle(ItemNumber);
                                    item_content.MouseDoubleClick += new MouseButtonEventHandler(InLoopRect_MouseDoubleClick);
                                    item_content.PreviewMouseDown += new MouseButtonEventHandler(NewRect_PreviewMouseDown);
                                    item_content.MouseLeftButtonUp += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonUp);
                                    item_content.MouseLeftButtonDown += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonDown);
                                    //此处是创建右键菜单.
                                    ContextMenu contextMenu = new ContextMenu();
                                    DropShadowEffect effect = new DropShadowEffect();
                                    contextMenu.Effect = effect;
                                    contextMenu.Opacity = 0.8;
                                    MenuItem menuItemSetting1 = new MenuItem(); menuItemSetting1.Header = "Editing action"; menuItemSetting1.Click += new RoutedEventHandler(EditMenu_Pos_Click);
                                    Separator separator21 = new Separator();
                                    MenuItem menuItem100 = new MenuItem(); menuItem100.Header = "Remove module"; menuItem100.Click += new RoutedEventHandler(EditMenu_inLoopPos_Delete_Cliced);
                                    contextMenu.Items.Add(menuItemSetting1);
                                    contextMenu.Items.Add(separator21);
                                    contextMenu.Items.Add(menuItem100);
                                    item_content.ContextMenu = contextMenu;
                                    item_content.Item_Number = item.Item_Content;
                                    item_content.Text_Content.Text = (item.Item_Content + 1).ToString();
                                    item_content.Item_Delay = POSES[i].Delay;
                                    item_content.Item_Speed = POSES[i].Speed;
                                    item_content.Item_Music_State = POSES[i].Music_State;
                                    item_content.Item_Music_Number = POSES[i].Music_Number;
                                    if (item_content.Item_Speed > 199)
                                    {
                                        item_content.Is_Special_Item = true;
                                    }
                                    for (int k = 0; k < 24; k++)
                                    {
                                        item_content.Position[k] = POSES[i].Pos[k];
                                    }
                                    item_content._Is_Seted = true;
                                    item_content.Is_In_Loop = true;
                                    item.ActionRectangleContainer.Children.Add(item_content);
                                    // The closing action is indexed, labelled and positioned from
                                    // Item_Content exactly like the earlier nested actions.
                                    item.PosesinLoop[item.Item_Content] = item_content;
                                    InkCanvas.SetLeft(item_content, 20);
                                    InkCanvas.SetTop(item_content, 10 + item.Item_Content * 64);
                                    item.Item_Content++;
                                    // Only now, with its last nested action added, is the loop
                                    // view placed at the_x - 72 and linked to the previous slot,
                                    // following the same rules as a one-action loop.
                                    InkCanvas.SetLeft(item, the_x - 72);
                                    InkCanvas.SetTop(item, the_y);// 不结束就不增长.
                                    the_y += DistanceY;
                                    // The link type again depends on whether the slot before the
                                    // loop holds another loop view or an action rectangle.
                                    if (pre_is_loop)
                                    {
                                        item.Item_Be_Connected = true;
                                        StylusPoint sp0 = new StylusPoint(the_x + 48, the_y - 27 - DistanceY);
                                        StylusPoint sp1 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp2 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp3 = new StylusPoint(the_x + 48 - 3, the_y - DistanceY - 6);
                                        StylusPoint sp4 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp5 = new StylusPoint(the_x + 48 + 3, the_y - DistanceY - 6);
                                        StylusPointCollection sps = new StylusPointCollection();
                                        sps.Add(sp0); sps.Add(sp1); sps.Add(sp2); sps.Add(sp3); sps.Add(sp4); sps.Add(sp5);
                                        Stroke stroke3 = new Stroke(sps);
                                        stroke3.DrawingAttributes.Width = 4; stroke3.DrawingAttributes.Height = 4;
                                        stroke3.DrawingAttributes.Color = Colors.Aqua;
                                        stroke3.DrawingAttributes.IsHighlighter = false;
                                        //动作按钮连接到当前循环按钮
                                        Connector connector = new Connector();
                                        connector.ConnectorStroke = stroke3;
                                        connector.ConnectionType = (int)ConnectionType.LoopItemSourceToLoopItemSink;
                                        connector.Child = item;
                                        LoopItemVerLabView iteml = (LoopItemVerLabView)Works[beforeNum][current_Num - 1];// 为前一个对象.
                                        connector.Parent = iteml;
                                        item._connect_from = connector;
                                        iteml._connect_to = connector; iteml.Item_Connected = true;
                                        Works[beforeNum][current_Num - 1] = iteml;
                                        Works_Strokes[beforeNum][current_Num - 1] = stroke3;
                                    }
                                    else
                                    {
                                        item.Item_Be_Connected = true;
                                        StylusPoint sp0 = new StylusPoint(the_x + 48, the_y - 27 - DistanceY);
                                        StylusPoint sp1 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp2 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp3 = new StylusPoint(the_x + 48 - 3, the_y - DistanceY - 6);
                                        StylusPoint sp4 = new StylusPoint(the_x + 48, the_y - DistanceY);
                                        StylusPoint sp5 = new StylusPoint(the_x + 48 + 3, the_y - DistanceY - 6);
                                        StylusPointCollection sps = new StylusPointCollection();
                                        sps.Add(sp0); sps.Add(sp1); sps.Add(sp2); sps.Add(sp3); sps.Add(sp4); sps.Add(sp5);
                                        Stroke stroke3 = new Stroke(sps);
                                        stroke3.DrawingAttributes.Width = 4; stroke3.DrawingAttributes.Height = 4;
                                        stroke3.DrawingAttributes.Color = Colors.Aqua;
                                        stroke3.DrawingAttributes.IsHighlighter = false;
                                        Connector connector = new Connector();
                                        connector.ConnectorStroke = stroke3;
                                        connector.ConnectionType = (int)ConnectionType.PosItemSourceToLoopItemSink;
                                        connector.Child = item;
                                        ActionRectangle itema = (ActionRectangle)Works[beforeNum][current_Num - 1];// 为前一个对象.
                                        connector.Parent = itema;
                                        item._connect_from = connector;
                                        itema._connect_to = connector; itema.Item_Connected = true;
                                        Works[beforeNum][current_Num - 1] = itema;
                                        Works_Strokes[beforeNum][current_Num - 1] = stroke3; //重新定义.
                                    }
                                    // After the wrap check the loop view is stored, current_Num
                                    // advances past it, and the extra 146 leaves room for its
                                    // height.
                                    if (the_y >= 3800) { the_y = 100; the_x += 300; }
                                    Works[beforeNum][current_Num] = item;

                                    current_Num++;
                                    the_y += 146; // the_y改变.
                                    pre_is_loop = true;
                                }
                            }
                            else	// 不是结束就添加一个高度，并添加进去.
                            {
                                // A middle record of an open loop only adds a nested action and 64
                                // of height. It is not placed or linked, and current_Num stays on
                                // the loop's slot.
                                LoopItemVerLabView item = (LoopItemVerLabView)Works[beforeNum][current_Num];
                                item.ActionRectangleContainer.Height += 64;
                                ActionRectangle item_content = new ActionRectangle();
                                item_content.Is_In_Loop = true;
                                item_content._Is_Seted = true;
                                item_content.Item_Speed = POSES[i].Speed;
                                item_content.Item_Delay = POSES[i].Delay;
                                item_content.Item_Music_State = POSES[i].Music_State;
                                item_content.Item_Music_Number = POSES[i].Music_Number;
                                if (item_content.Item_Speed > 199)
                                {
                                    item_content.Is_Special_Item = true;
                                }
                                for (int k = 0; k < 24; k++)
                                {
                                    item_content.Position[k] = POSES[i].Pos[k];
                                }
                                item_content.MouseDoubleClick += new MouseButtonEventHandler(InLoopRect_MouseDoubleClick);
                                item_content.PreviewMouseDown += new MouseButtonEventHandler(NewRect_PreviewMouseDown);
                                item_content.MouseLeftButtonUp += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonUp);
                                item_content.MouseLeftButtonDown += new MouseButtonEventHandler(InLoopRect_MouseLeftButtonDown);
                                ContextMenu contextMenu = new ContextMenu();
                                DropShadowEffect effect = new DropShadowEffect();
                                contextMenu.Effect = effect;
                                contextMenu.Opacity = 0.8;
                                MenuItem menuItemSetting1 = new MenuItem(); menuItemSetting1.Header = "Editing action"; menuItemSetting1.Click += new RoutedEventHandler(EditMenu_Pos_Click);
                                Separator separator21 = new Separator();
                                MenuItem menuItem100 = new MenuItem(); menuItem100.Header = "Remove module"; menuItem100.Click += new RoutedEventHandler(EditMenu_inLoopPos_Delete_Cliced);
                                contextMenu.Items.Add(menuItemSetting1);
                                contextMenu.Items.Add(separator21);
                                contextMenu.Items.Add(menuItem100);
                                item_content.ContextMenu = contextMenu;
                                // The middle action takes its index, label and top offset from
                                // Item_Content before the counter is incremented.
                                item_content.Item_Number = item.Item_Content;
                                item_content.Text_Content.Text = (item.Item_Content + 1).ToString();
                                item.ActionRectangleContainer.Children.Add(item_content);
                                item.PosesinLoop[item.Item_Content] = item_content;
                                InkCanvas.SetLeft(item_content, 20);
                                InkCanvas.SetTop(item_content, 10 + item.Item_Content * 64);
                                Works[beforeNum][current_Num] = item; //还是对应着Item 的.
                                item.Item_Content++;
                            }
                        }
                    }
                }
                // After all records, the group with the smallest name key is shown, with the null
                // slots left by oversized arrays or skipped records filtered out. Keys.Min throws
                // InvalidOperationException on an empty name map, and if Works has no group for
                // that key the canvas stays empty.
                WorkSpace.Children.Clear(); if (Works.ContainsKey(NameDict.Keys.Min())) foreach (UIElement ele in Works[NameDict.Keys.Min()]) { if (ele != null) { WorkSpace.Children.Add(ele); } }
                // Strokes are filtered the same way, so an unused stroke slot is never added to
                // the canvas.
                WorkSpace.Strokes.Clear(); if (Works_Strokes.ContainsKey(NameDict.Keys.Min())) foreach (Stroke ele in Works_Strokes[NameDict.Keys.Min()]) { if (ele != null) { WorkSpace.Strokes.Add(ele); } }
                // Last_Button_Num and both text boxes are set to that same smallest key, whose
                // name is read from NameDict.
                Last_Button_Num = NameDict.Keys.Min();
                NumberNow.Text = NameDict[NameDict.Keys.Min()];
                JumpToNumber.Text = NameDict[NameDict.Keys.Min()];
                NumberContainer.Children.Clear();
                // One NumberControl is made per group in Works, in ascending key order because
                // Works is a SortedDictionary. The rename and delete menu items carry the group
                // number in Tag so the shared handlers know which group to act on.
                foreach (int key in Works.Keys)
                {
                    NumberControl nc = new NumberControl(NameDict[key], key);
                    nc.NameChangedEvent += new NumberControl.NameChangedEventHandler(currentNumber_NameChangedEvent);
                    nc.MouseLeftButtonUp += new MouseButtonEventHandler(currentNumber_MouseLeftButtonUp);
                    ContextMenu contextMenu = new ContextMenu();
                    MenuItem menuItemRename = new MenuItem(); menuItemRename.Header = "Rename"; menuItemRename.Click += new RoutedEventHandler(NumberControlRename); menuItemRename.Tag = key;
                    contextMenu.Items.Add(menuItemRename);

                    MenuItem menuItemDelete = new MenuItem(); menuItemDelete.Header = "Delete"; menuItemDelete.Click += new RoutedEventHandler(NumberControlDelete); menuItemDelete.Tag = key;
                    contextMenu.Items.Add(menuItemDelete);
                    nc.ContextMenu = contextMenu;
                    NumberContainer.Children.Add(nc);
                }
            }
        }
    }
    // 流程图结束.
}
