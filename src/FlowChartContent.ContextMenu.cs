/*
 * Handles the flow chart window's right-click commands and the moving of blocks (ActionRectangle)
 * into and out of loops (LoopItemVerLabView). A link is stored at both of its ends as a Connector
 * with Item_Connected / Item_be_Connected flags, plus a stroke in WorkSpace, so every clear
 * removes the stroke and resets both ends. The handlers share the selection state
 * (Current_PosItem, Current_LoopItem, Multi_Chose_Collection), the Start_AR map of start blocks,
 * and drag flags (_isDragging, _isdropping, _isdragout, _isDoubleClick, MoveTarget, ItemMoveType)
 * that the mouse handlers set and read in turn. A block dropped on a loop is replaced by a copy
 * placed in 64-unit rows of ActionRectangleContainer, counted by Item_Content and indexed in
 * PosesinLoop. Dragging it out, or deleting it, reverses that bookkeeping and renumbers the rows
 * below it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

using System.Xml.Serialization;
using HidSharp;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace WPFPriviRel
{
    public partial class FlowChartContent : Window
    {
        #region 右键菜单事件
        //清除连接
        private void Menu_LoopConnectorClear_Click(object sender, RoutedEventArgs e)
        {
            // With one item chosen, only Current_LoopItem is cleared: first its outgoing link,
            // then its incoming one. Each link is recorded at both ends, so both ends have to be
            // reset.
            if (!Is_Multi_Chosed)
            {
                if (Current_LoopItem.Item_Connected)
                {
                    // On its outgoing link the loop is the source, so the connector's Child is the
                    // far end. The stroke is removed before the type is checked, whatever the type
                    // is.
                    Connector Con_Temp = Current_LoopItem._connect_to;
                    WorkSpace.Strokes.Remove(Con_Temp.ConnectorStroke);
                    // The connection type decides how Child is cast. Flags and connectors are
                    // reset only for the two types that start at a loop.
                    if (Con_Temp.ConnectionType == (int)ConnectionType.LoopItemSourceToPosItemSink)
                    {
                        ActionRectangle Rect_Temp = Con_Temp.Child as ActionRectangle;
                        Rect_Temp._connect_from = new Connector();
                        Rect_Temp.Item_be_Connected = false;

                        // Both ends get a new Connector instead of keeping the old one, so neither
                        // end still refers to the removed link.
                        Current_LoopItem._connect_to = new Connector();
                        Current_LoopItem.Item_Connected = false;
                    }
                    if (Con_Temp.ConnectionType == (int)ConnectionType.LoopItemSourceToLoopItemSink)
                    {
                        LoopItemVerLabView Loop_Temp = Con_Temp.Child as LoopItemVerLabView;
                        Loop_Temp._connect_from = new Connector();
                        Loop_Temp.Item_Be_Connected = false;

                        Current_LoopItem._connect_to = new Connector();
                        Current_LoopItem.Item_Connected = false;
                    }
                }
                // On its incoming link the loop is the sink, so the far end is the connector's
                // Parent: a block for PosItemSourceToLoopItemSink, a loop for
                // LoopItemSourceToLoopItemSink.
                if (Current_LoopItem.Item_Be_Connected)
                {
                    Connector Con_Temp = Current_LoopItem._connect_from;
                    WorkSpace.Strokes.Remove(Con_Temp.ConnectorStroke);
                    if (Con_Temp.ConnectionType == (int)ConnectionType.PosItemSourceToLoopItemSink)
                    {
                        ActionRectangle Rect_Temp = Con_Temp.Parent as ActionRectangle;
                        Rect_Temp._connect_to = new Connector();
                        Rect_Temp.Item_Connected = false;

                        Current_LoopItem._connect_from = new Connector();
                        Current_LoopItem.Item_Be_Connected = false;
                    }
                    if (Con_Temp.ConnectionType == (int)ConnectionType.LoopItemSourceToLoopItemSink)
                    {
                        LoopItemVerLabView Loop_Temp = Con_Temp.Parent as LoopItemVerLabView;
                        Loop_Temp._connect_to = new Connector();
                        Loop_Temp.Item_Connected = false;

                        Current_LoopItem._connect_from = new Connector();
                        Current_LoopItem.Item_Be_Connected = false;
                    }
                }
            }
            else
            {
                // With several items chosen, the collection is drained from the front. Each pass
                // clears element 0 and then removes it, so the loop ends once the collection is
                // empty.
                while (Multi_Chose_Collection.Count != 0)
                {
                    UIElement UIE_Temp = Multi_Chose_Collection[0];
                    // Any element that is not an ActionRectangle is treated as a
                    // LoopItemVerLabView.
                    if (UIE_Temp as ActionRectangle != null)
                    {
                        ActionRectangle Rect_Tar = UIE_Temp as ActionRectangle;
                        // Clears the selection highlight. Clear_Rect_Connector then clears both of
                        // the block's links.
                        Rect_Tar.BorderRectangle.Fill = System.Windows.Media.Brushes.Transparent;
                        Clear_Rect_Connector(Rect_Tar);
                    }
                    else
                    {
                        LoopItemVerLabView Loop_Tar = UIE_Temp as LoopItemVerLabView;
                        Loop_Tar.LayoutRoot.BorderBrush = System.Windows.Media.Brushes.Transparent;
                        // These are the same steps as the single-item branch, applied to Loop_Tar
                        // instead of Current_LoopItem.
                        if (Loop_Tar.Item_Connected)
                        {
                            Connector Con_Temp = Loop_Tar._connect_to;
                            WorkSpace.Strokes.Remove(Con_Temp.ConnectorStroke);
                            if (Con_Temp.ConnectionType == (int)ConnectionType.LoopItemSourceToPosItemSink)
                            {
                                ActionRectangle Rect_Temp = Con_Temp.Child as ActionRectangle;
                                Rect_Temp._connect_from = new Connector();
                                Rect_Temp.Item_be_Connected = false;

                                Loop_Tar._connect_to = new Connector();
                                Loop_Tar.Item_Connected = false;
                            }
                            if (Con_Temp.ConnectionType == (int)ConnectionType.LoopItemSourceToLoopItemSink)
                            {
                                LoopItemVerLabView Loop_Temp = Con_Temp.Child as LoopItemVerLabView;
                                Loop_Temp._connect_from = new Connector();
                                Loop_Temp.Item_Be_Connected = false;

                                Loop_Tar._connect_to = new Connector();
                                Loop_Tar.Item_Connected = false;
                            }
                        }
                        if (Loop_Tar.Item_Be_Connected)
                        {
                            Connector Con_Temp = Loop_Tar._connect_from;
                            WorkSpace.Strokes.Remove(Con_Temp.ConnectorStroke);
                            if (Con_Temp.ConnectionType == (int)ConnectionType.PosItemSourceToLoopItemSink)
                            {
                                ActionRectangle Rect_Temp = Con_Temp.Parent as ActionRectangle;
                                Rect_Temp._connect_to = new Connector();
                                Rect_Temp.Item_Connected = false;

                                Loop_Tar._connect_from = new Connector();
                                Loop_Tar.Item_Be_Connected = false;
                            }
                            if (Con_Temp.ConnectionType == (int)ConnectionType.LoopItemSourceToLoopItemSink)
                            {
                                LoopItemVerLabView Loop_Temp = Con_Temp.Parent as LoopItemVerLabView;
                                Loop_Temp._connect_to = new Connector();
                                Loop_Temp.Item_Connected = false;

                                Loop_Tar._connect_from = new Connector();
                                Loop_Tar.Item_Be_Connected = false;
                            }
                        }
                    }
                    // The element is removed only after its links are cleared, so the next pass
                    // reads the following element at index 0.
                    Multi_Chose_Collection.RemoveAt(0);

                    // These run on every pass. Once the last element is gone, the selection is off
                    // and the workspace menu's Clear Connection entry, found by its
                    // ContextMenuMultiItems index, stays disabled.
                    Is_Multi_Chosed = false;
                    Is_Multi_Chosen = false;

                    MenuItem Clear_Menu = WorkSpace.ContextMenu.Items[(int)ContextMenuMultiItems.ClearConnection] as MenuItem;
                    Clear_Menu.IsEnabled = false;
                }
            }
        }

        //清除模块连接 (Menu_LoopConnectorClear_Click 的模块版本)
        private void Clear_Connector_Click(object sender, RoutedEventArgs e)
        {
            // With several items chosen, the loop handler's multi branch clears blocks and loops
            // alike and ends the selection.
            if (Is_Multi_Chosed)
            {
                Menu_LoopConnectorClear_Click(sender, e);
            }
            else
            {
                Clear_Rect_Connector(Current_PosItem);
            }
        }

        /// <summary>
        /// Clears both links of a block: the stroke leaves WorkSpace and each end gets a fresh
        /// Connector. A start block has no incoming connector, so its incoming flag stays set.
        /// </summary>
        private void Clear_Rect_Connector(ActionRectangle Rect_Tar)
        {
            // On its outgoing link the block is the source, so Child is the far end: a block for
            // PosItemSourceToPosItemSink, a loop for PosItemSourceToLoopItemSink.
            if (Rect_Tar.Item_Connected)
            {
                Connector Con_Temp = Rect_Tar._connect_to;
                WorkSpace.Strokes.Remove(Con_Temp.ConnectorStroke);
                if (Con_Temp.ConnectionType == (int)ConnectionType.PosItemSourceToPosItemSink)
                {
                    ActionRectangle Rect_Temp = Con_Temp.Child as ActionRectangle;
                    Rect_Temp._connect_from = new Connector();
                    Rect_Temp.Item_be_Connected = false;

                    Rect_Tar._connect_to = new Connector();
                    Rect_Tar.Item_Connected = false;
                }
                if (Con_Temp.ConnectionType == (int)ConnectionType.PosItemSourceToLoopItemSink)
                {
                    LoopItemVerLabView Loop_Temp = Con_Temp.Child as LoopItemVerLabView;
                    Loop_Temp._connect_from = new Connector();
                    Loop_Temp.Item_Be_Connected = false;

                    Rect_Tar._connect_to = new Connector();
                    Rect_Tar.Item_Connected = false;
                }
            }
            // The incoming link is checked after the outgoing one, so a block linked on both sides
            // loses both links.
            Clear_Rect_Incoming(Rect_Tar);
        }

        /// <summary>
        /// Clears a block's incoming link, the second half of Clear_Rect_Connector.
        /// </summary>
        private void Clear_Rect_Incoming(ActionRectangle Rect_Tar)
        {
            // Here the block is the sink, so the connector's Parent is the far end: a block for
            // PosItemSourceToPosItemSink, a loop for LoopItemSourceToPosItemSink.
            if (Rect_Tar.Item_be_Connected)
            {
                Connector Con_Temp = Rect_Tar._connect_from;
                WorkSpace.Strokes.Remove(Con_Temp.ConnectorStroke);
                if (Con_Temp.ConnectionType == (int)ConnectionType.PosItemSourceToPosItemSink)
                {
                    ActionRectangle Rect_Temp = Con_Temp.Parent as ActionRectangle;
                    Rect_Temp._connect_to = new Connector();
                    Rect_Temp.Item_Connected = false;

                    Rect_Tar._connect_from = new Connector();
                    Rect_Tar.Item_be_Connected = false;
                }
                if (Con_Temp.ConnectionType == (int)ConnectionType.LoopItemSourceToPosItemSink)
                {
                    LoopItemVerLabView Loop_Temp = Con_Temp.Parent as LoopItemVerLabView;
                    Loop_Temp._connect_to = new Connector();
                    Loop_Temp.Item_Connected = false;

                    Rect_Tar._connect_from = new Connector();
                    Rect_Tar.Item_be_Connected = false;
                }
            }
        }

        //删除模块
        private void Menu_DeletePos_Click(object sender, RoutedEventArgs e)
        {
            // Links are cleared before the block leaves WorkSpace, so no stroke and no far-end
            // connector still refer to it afterwards.
            Clear_Rect_Connector(Current_PosItem);
            // Start_AR is keyed by the block's Item_Belonged, so deleting a start block also frees
            // that key.
            if (Current_PosItem.Is_Start_Item)
            {
                Start_AR.Remove(Current_PosItem.Item_Belonged);
            }
            // The block is dropped from the selection before it leaves the canvas, so a later
            // multi-item clear never visits a deleted element.
            Unchoose_Item(Current_PosItem);
            WorkSpace.Children.Remove(Current_PosItem);
        }

        //删除循环体: 只清除这一个循环体的连接
        private void Menu_LoopDelete_Click(object sender, RoutedEventArgs e)
        {
            // Is_Multi_Chosed is turned off only for the clear call, so it takes the single-item
            // branch for Current_LoopItem. It is then restored, so the rest of the selection
            // survives. Without this, the whole selection would be cleared and emptied.
            bool Multi_Temp = Is_Multi_Chosed;
            Is_Multi_Chosed = false;
            Menu_LoopConnectorClear_Click(sender, e);
            Is_Multi_Chosed = Multi_Temp;
            Unchoose_Item(Current_LoopItem);
            WorkSpace.Children.Remove(Current_LoopItem);
        }

        /// <summary>
        /// Takes a deleted item out of the selection; when that empties it, the selection ends as
        /// in Menu_LoopConnectorClear_Click.
        /// </summary>
        private void Unchoose_Item(UIElement Item)
        {
            // List.Remove returns false when the item was never chosen, so deleting an unselected
            // item leaves the selection untouched. Only a removal that empties the collection ends
            // the selection.
            if (Multi_Chose_Collection.Remove(Item) && Multi_Chose_Collection.Count == 0)
            {
                Is_Multi_Chosed = false;
                Is_Multi_Chosen = false;
                (WorkSpace.ContextMenu.Items[(int)ContextMenuMultiItems.ClearConnection] as MenuItem).IsEnabled = false;
            }
        }

        //编辑动作, 与双击相同
        private void EditMenu_Pos_Click(object sender, RoutedEventArgs e)
        {
            // The double-click handler reads nothing from its event arguments, so null is passed.
            // That handler sets _isDoubleClick, which would otherwise make the next press skip a
            // drag.
            InLoopRect_MouseDoubleClick(Current_PosItem, null);
            // No second press follows a menu edit.
            _isDoubleClick = false;
        }

        /// <summary>
        /// Blocks on the workspace share the same editor as blocks inside a loop.
        /// </summary>
        private void NewRect_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            InLoopRect_MouseDoubleClick(sender, e);
        }

        //连接模块: 从模块或循环体的菜单开始连线, 从工作区菜单则由下一个按下的模块开始
        private void Menu_ConnetPos_Click(object sender, RoutedEventArgs e)
        {
            // PlacementTarget is the element the menu was opened on. This assumes the clicked
            // MenuItem sits directly in a ContextMenu.
            object Source = ((sender as MenuItem).Parent as ContextMenu).PlacementTarget;
            if (Source is ActionRectangle || Source is LoopItemVerLabView)
            {
                Start_Connect(Source);
            }
            else
            {
                // Any connect already in progress is cancelled before _toConnetct is armed, so the
                // next pressed item starts a new line.
                Cancel_Connect();
                _toConnetct = true;
            }
        }

        //设为起始动作
        private void Menu_SetAsStart_Click(object sender, RoutedEventArgs e)
        {
            ActionRectangle Rect_Temp = Current_PosItem;
            // Each Last_Button_Num key has at most one start block. A different block already
            // holding the key is turned back into a plain block first.
            if (Start_AR.ContainsKey(Last_Button_Num) && Start_AR[Last_Button_Num] != Rect_Temp)
            {
                Remove_Start_Flag(Start_AR[Last_Button_Num]);
            }
            // A start block takes no incoming link
            Clear_Rect_Incoming(Rect_Temp);
            // The block is marked as start and as a loop end, and it records the key it belongs
            // to, which Remove_Start_Flag and Menu_DeletePos_Click use to find its Start_AR entry.
            Rect_Temp.Is_Start_Item = true;
            Rect_Temp._Is_Loop_End = true;
            Rect_Temp.Item_Belonged = Last_Button_Num;
            // The indexer adds the key or overwrites its entry.
            Start_AR[Last_Button_Num] = Rect_Temp;
            // FindResource throws if the block has no "maketostart" resource. The storyboard gives
            // the block its start look, which Remove_Start_Flag later undoes.
            Storyboard sb = Rect_Temp.FindResource("maketostart") as Storyboard;
            sb.Begin();

            //起始模块的右键菜单, 与载入时相同
            ContextMenu sam = new ContextMenu();
            sam.Effect = new DropShadowEffect();
            sam.Opacity = 0.8;
            MenuItem _removeFlag = new MenuItem();
            _removeFlag.Header = "Remove Flag";
            _removeFlag.Click += Remove_Start_Flag_Click;
            MenuItem _editAction = new MenuItem();
            _editAction.Header = "Editing action";
            _editAction.Click += EditMenu_Pos_Click;
            MenuItem _connectModule = new MenuItem();
            _connectModule.Header = "Connection module";
            _connectModule.Click += Menu_ConnetPos_Click;
            MenuItem _DeleteModule = new MenuItem();
            _DeleteModule.Header = "Remove module";
            _DeleteModule.Click += Menu_DeletePos_Click;
            MenuItem _ClearConnection = new MenuItem();
            _ClearConnection.Header = "Clear connection";
            _ClearConnection.Click += Clear_Connector_Click;
            // The start block's menu has Remove Flag in place of a set-as-start entry and has no
            // copy entry, so a start block cannot be marked a second time from its own menu.
            sam.Items.Add(_removeFlag);
            sam.Items.Add(new Separator());
            sam.Items.Add(_editAction);
            sam.Items.Add(new Separator());
            sam.Items.Add(_connectModule);
            sam.Items.Add(new Separator());
            sam.Items.Add(_DeleteModule);
            sam.Items.Add(_ClearConnection);
            Rect_Temp.ContextMenu = sam;
        }

        //取消起始标志
        private void Remove_Start_Flag_Click(object sender, RoutedEventArgs e)
        {
            Remove_Start_Flag(Current_PosItem);
        }

        /// <summary>
        /// Makes a start block a plain block again: flags, Start_AR entry, start look and the
        /// plain block menu of Create_Rect.
        /// </summary>
        private void Remove_Start_Flag(ActionRectangle Rect_Temp)
        {
            // This reverses the flags that Menu_SetAsStart_Click sets.
            Rect_Temp.Is_Start_Item = false;
            Rect_Temp._Is_Loop_End = false;
            // Creat_StartRect's block is marked connected without an incoming link.
            if (Rect_Temp._connect_from.Parent == null)
            {
                Rect_Temp.Item_be_Connected = false;
            }
            // The entry is removed only if it still maps to this block. A key that another block
            // has taken over keeps that block.
            if (Start_AR.ContainsKey(Rect_Temp.Item_Belonged) && Start_AR[Rect_Temp.Item_Belonged] == Rect_Temp)
            {
                Start_AR.Remove(Rect_Temp.Item_Belonged);
            }
            // Takes the "maketostart" animations off, then the plain corners.
            Rect_Temp.rectangle.BeginAnimation(System.Windows.Shapes.Rectangle.RadiusXProperty, null);
            Rect_Temp.rectangle.BeginAnimation(System.Windows.Shapes.Rectangle.RadiusYProperty, null);
            Rect_Temp.rectangle_Copy.BeginAnimation(System.Windows.Shapes.Rectangle.RadiusXProperty, null);
            Rect_Temp.rectangle_Copy.BeginAnimation(System.Windows.Shapes.Rectangle.RadiusYProperty, null);
            // Passing null to BeginAnimation removes the animation, so these local values of 0
            // take effect instead of the storyboard's animated corners.
            Rect_Temp.rectangle.RadiusX = 0;
            Rect_Temp.rectangle.RadiusY = 0;
            Rect_Temp.rectangle_Copy.RadiusX = 0;
            Rect_Temp.rectangle_Copy.RadiusY = 0;
            // A new block is built only to borrow its plain menu. The block itself is not added to
            // WorkSpace.
            Rect_Temp.ContextMenu = Create_Rect().ContextMenu;
        }

        //设置循环次数
        private void Edit_Menu_Loop_Click(object sender, RoutedEventArgs e)
        {
            // The current count is shown as the default. InputBox returns an empty string when the
            // user cancels.
            string Input = Microsoft.VisualBasic.Interaction.InputBox("Loop times (1 - 65535)", "Set Loop", Current_LoopItem.Loop_Number.ToString());
            int Loop_Time;
            // Only whole numbers from 1 to 65535 are stored. For example "500" is accepted; "0",
            // "70000" and "abc" show the error. Empty input is ignored without a message.
            if (int.TryParse(Input, out Loop_Time) && Loop_Time >= 1 && Loop_Time <= 65535)
            {
                Current_LoopItem.Loop_Number = Loop_Time;
                // The label is updated together with Loop_Number, so the two always show the same
                // count.
                Current_LoopItem.LoopNumberTextBlock.Text = Loop_Time.ToString();
            }
            else if (Input != "")
            {
                MessageBox.Show("Illegal Number");
            }
        }

        //添加动作, 指令模块, 循环体: 放在右键菜单打开处
        private void Menu_AddMotion_Click(object sender, RoutedEventArgs e)
        {
            Add_Rect(Create_Rect());
        }

        private void Menu_AddSpecialPos_Click(object sender, RoutedEventArgs e)
        {
            Add_Rect(Creat_Special_Rec());
        }

        private void Add_Rect(ActionRectangle NewRect)
        {
            // Menu_Point is where the workspace menu was opened, so the new item appears at the
            // click.
            InkCanvas.SetLeft(NewRect, Menu_Point.X);
            InkCanvas.SetTop(NewRect, Menu_Point.Y);
            // Blocks go beneath the loops, so a loop sees a dragged block enter it.
            WorkSpace.Children.Insert(0, NewRect);
        }

        private void Menu_AddLoop_Click(object sender, RoutedEventArgs e)
        {
            LoopItemVerLabView NewLoop = Create_Loop();
            InkCanvas.SetLeft(NewLoop, Menu_Point.X);
            InkCanvas.SetTop(NewLoop, Menu_Point.Y);
            // Add appends the loop, so it sits above every block inserted at index 0.
            WorkSpace.Children.Add(NewLoop);
        }

        //循环体中移出模块
        private void ActionRectangleContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            // There are two ways out. Without _isdragout, this undoes a drop that the drag only
            // passed through. With _isdragout, an in-loop block pressed by
            // InLoopRect_MouseLeftButtonDown is pulled out.
            if (!_isdragout)
            {
                // MouseEnter sets _isdropping right after adding a copy. If the button is still
                // pressed when the pointer leaves, the drag has only crossed the loop, so the copy
                // comes back out.
                if (_isdropping && e.LeftButton == MouseButtonState.Pressed)
                {
                    LoopItemVerLabView Loop_Temp = sender as LoopItemVerLabView;
                    // The copy added by MouseEnter is always the last child of the container.
                    ActionRectangle Pos_Temp = Loop_Temp.ActionRectangleContainer.Children[Loop_Temp.ActionRectangleContainer.Children.Count - 1] as ActionRectangle;
                    Loop_Temp.ActionRectangleContainer.Children.Remove(Pos_Temp);
                    
                    // The block on the canvas is a new ActionRectangle numbered by ItemNumber. The
                    // in-loop copy is discarded.
                    ActionRectangle By_Dragged_Out = new ActionRectangle(ItemNumber);
                    if (Pos_Temp.Is_Special_Item)
                    {
                        By_Dragged_Out.Is_Special_Item = true;
                        By_Dragged_Out.Text_Content.Text = "Instruct";
                    }
                    // Settings are carried over only if the block has been set. CopyTo writes into
                    // the new block's own Position array.
                    if (Pos_Temp._Is_Seted)
                    {
                        By_Dragged_Out.Item_Delay = Pos_Temp.Item_Delay;
                        By_Dragged_Out.Item_Speed = Pos_Temp.Item_Speed;
                        By_Dragged_Out.Item_Music_State = Pos_Temp.Item_Music_State;
                        By_Dragged_Out.Item_Music_Number = Pos_Temp.Item_Music_Number;
                        Pos_Temp.Position.CopyTo(By_Dragged_Out.Position, 0);
                        By_Dragged_Out._Is_Seted = true;
                    }

                    // This gives the block the plain workspace menu, including Set to start and
                    // Replication, unlike the two-entry in-loop menu.
                    ContextMenu DropOut_Menu = new ContextMenu();

                    DropShadowEffect DS_M1 = new DropShadowEffect();
                    DropOut_Menu.Effect = DS_M1;
                    DropOut_Menu.Opacity = 0.8;

                    MenuItem LoopStart_Menu = new MenuItem();
                    LoopStart_Menu.Header = "Set to start action";
                    LoopStart_Menu.Click += Menu_SetAsStart_Click;

                    Separator SP_L1 = new Separator();

                    MenuItem LoopEdit_Menu = new MenuItem();
                    LoopEdit_Menu.Header = "Editing action";
                    LoopEdit_Menu.Click += EditMenu_Pos_Click;

                    Separator SP_L2 = new Separator();

                    MenuItem LoopGoto_Menu = new MenuItem();
                    LoopGoto_Menu.Header = "Connection module";
                    LoopGoto_Menu.Click += Menu_ConnetPos_Click;

                    Separator SP_L3 = new Separator();

                    MenuItem LoopDelete_Menu = new MenuItem();
                    LoopDelete_Menu.Header = "Remove module";
                    LoopDelete_Menu.Click += Menu_DeletePos_Click;

                    MenuItem LoopClear_Menu = new MenuItem();
                    LoopClear_Menu.Header = "Clear connection";
                    LoopClear_Menu.Click += Clear_Connector_Click;

                    MenuItem LoopCopy_Menu = new MenuItem();
                    LoopCopy_Menu.Header = "Replication module";
                    LoopCopy_Menu.Click += Menu_Copy_Click;
                    Separator SP_L5 = new Separator();

                    DropOut_Menu.Items.Add(LoopStart_Menu);
                    DropOut_Menu.Items.Add(SP_L1);
                    DropOut_Menu.Items.Add(LoopEdit_Menu);
                    DropOut_Menu.Items.Add(SP_L2);
                    DropOut_Menu.Items.Add(LoopGoto_Menu);
                    DropOut_Menu.Items.Add(SP_L3);
                    DropOut_Menu.Items.Add(LoopDelete_Menu);
                    DropOut_Menu.Items.Add(LoopClear_Menu);
                    DropOut_Menu.Items.Add(SP_L5);
                    DropOut_Menu.Items.Add(LoopCopy_Menu);

                    By_Dragged_Out.ContextMenu = DropOut_Menu;
                    // These are the workspace-block handlers, so the block behaves like any other
                    // canvas block from here on.
                    By_Dragged_Out.PreviewMouseLeftButtonDown += NewRect_PreviewMouseLeftButtonDown;
                    By_Dragged_Out.PreviewMouseDown += NewRect_PreviewMouseDown;
                    By_Dragged_Out.MouseDoubleClick += NewRect_MouseDoubleClick;
                    By_Dragged_Out.MouseLeftButtonDown += NewRect_MouseLeftButtonDown;
                    By_Dragged_Out.MouseLeftButtonUp += NewRect_MouseLeftButtonUp;
                    By_Dragged_Out.MouseEnter += NewRect_MouseEnter;
                    By_Dragged_Out.MouseLeave += NewRect_MouseLeave;

                    // Inserting at index 0 keeps blocks beneath loops, as in Add_Rect.
                    WorkSpace.Children.Insert(0, By_Dragged_Out);

                    // The drag continues with the new block as MoveTarget and type OutItem, so
                    // MouseEnter on a loop does not take it back in.
                    _isdropping = false;
                    _isDragging = true;//重要！！！
                    MoveTarget = By_Dragged_Out;
                    ItemMoveType = (int)MoveItemType.OutItem;
                    
                    // The count is decremented first, so it indexes the freed last slot. For
                    // example, 3 items becomes 2, and PosesinLoop[2] is set to null.
                    Loop_Temp.Item_Content--;
                    Loop_Temp.PosesinLoop[Loop_Temp.Item_Content] = null;
                    if (Loop_Temp.Item_Content == 0)
                    { Loop_Temp.Loop_Seted = false; }
                   
                    // The container shrinks by one 64-unit row.
                    Loop_Temp.ActionRectangleContainer.Height -= 64;
                }
                else if (e.LeftButton == MouseButtonState.Released)
                {
                    // If the button is already up, the drop is final and all drag state is
                    // cleared.
                    _isdropping = false;
                    _isDragging = false;
                    MoveTarget = null;
                    ItemMoveType = (int)MoveItemType.NoItem;
                }
            }
            else
            {
                // Here MoveTarget is the in-loop block pressed in InLoopRect_MouseLeftButtonDown.
                LoopItemVerLabView Loop_Temp = sender as LoopItemVerLabView;

                ActionRectangle Target = MoveTarget as ActionRectangle;
                // Every row below the dragged block moves up one slot. For example, with rows 0, 1
                // and 2, dragging out row 1 moves row 2 up 64, relabels it "2", stores it in
                // PosesinLoop[1] and renumbers it to 1.
                foreach (Object X in Loop_Temp.ActionRectangleContainer.Children)
                {
                    ActionRectangle XReflex = X as ActionRectangle;
                    if (XReflex.Item_Number > Target.Item_Number)
                    {
                        InkCanvas.SetTop(XReflex, InkCanvas.GetTop(XReflex)-64);
                        // Item_Number is zero-based and the label is one-based, so the old number
                        // is the new label.
                        XReflex.Text_Content.Text = XReflex.Item_Number.ToString();
                        Loop_Temp.PosesinLoop[XReflex.Item_Number - 1] = XReflex;
                        XReflex.Item_Number--;
                    }
                }

                // The block is removed after the foreach, so the Children collection is not
                // changed while it is being enumerated.
                Loop_Temp.ActionRectangleContainer.Children.Remove(Target);

                ActionRectangle By_Dragged_Out = new ActionRectangle(ItemNumber);
                if (Target.Is_Special_Item)
                {
                    By_Dragged_Out.Is_Special_Item = true;
                    By_Dragged_Out.Text_Content.Text = "Instruct";
                }
                if (Target._Is_Seted)
                {
                    By_Dragged_Out.Item_Delay = Target.Item_Delay;
                    By_Dragged_Out.Item_Speed = Target.Item_Speed;
                    By_Dragged_Out.Item_Music_State = Target.Item_Music_State;
                    By_Dragged_Out.Item_Music_Number = Target.Item_Music_Number;
                    Target.Position.CopyTo(By_Dragged_Out.Position, 0);
                    By_Dragged_Out._Is_Seted = true;
                }

                ContextMenu DropOut_Menu = new ContextMenu();

                DropShadowEffect DS_M1 = new DropShadowEffect();
                DropOut_Menu.Effect = DS_M1;
                DropOut_Menu.Opacity = 0.8;

                MenuItem LoopStart_Menu = new MenuItem();
                LoopStart_Menu.Header = "Set to start action";
                LoopStart_Menu.Click += Menu_SetAsStart_Click;

                Separator SP_L1 = new Separator();

                MenuItem LoopEdit_Menu = new MenuItem();
                LoopEdit_Menu.Header = "Editing action";
                LoopEdit_Menu.Click += EditMenu_Pos_Click;

                Separator SP_L2 = new Separator();

                MenuItem LoopGoto_Menu = new MenuItem();
                LoopGoto_Menu.Header = "Connection module";
                LoopGoto_Menu.Click += Menu_ConnetPos_Click;

                Separator SP_L3 = new Separator();

                MenuItem LoopDelete_Menu = new MenuItem();
                LoopDelete_Menu.Header = "Remove module";
                LoopDelete_Menu.Click += Menu_DeletePos_Click;

                MenuItem LoopClear_Menu = new MenuItem();
                LoopClear_Menu.Header = "Clear connection";
                LoopClear_Menu.Click += Clear_Connector_Click;

                MenuItem LoopCopy_Menu = new MenuItem();
                LoopCopy_Menu.Header = "Replication module";
                LoopCopy_Menu.Click += Menu_Copy_Click;
                Separator SP_L5 = new Separator();

                DropOut_Menu.Items.Add(LoopStart_Menu);
                DropOut_Menu.Items.Add(SP_L1);
                DropOut_Menu.Items.Add(LoopEdit_Menu);
                DropOut_Menu.Items.Add(SP_L2);
                DropOut_Menu.Items.Add(LoopGoto_Menu);
                DropOut_Menu.Items.Add(SP_L3);
                DropOut_Menu.Items.Add(LoopDelete_Menu);
                DropOut_Menu.Items.Add(LoopClear_Menu);
                DropOut_Menu.Items.Add(SP_L5);
                DropOut_Menu.Items.Add(LoopCopy_Menu);

                By_Dragged_Out.ContextMenu = DropOut_Menu;
                By_Dragged_Out.PreviewMouseLeftButtonDown += NewRect_PreviewMouseLeftButtonDown;
                By_Dragged_Out.PreviewMouseDown += NewRect_PreviewMouseDown;
                By_Dragged_Out.MouseDoubleClick += NewRect_MouseDoubleClick;
                By_Dragged_Out.MouseLeftButtonDown += NewRect_MouseLeftButtonDown;
                By_Dragged_Out.MouseLeftButtonUp += NewRect_MouseLeftButtonUp;
                By_Dragged_Out.MouseEnter += NewRect_MouseEnter;
                By_Dragged_Out.MouseLeave += NewRect_MouseLeave;

                WorkSpace.Children.Insert(0, By_Dragged_Out);

                _isdropping = false;
                _isDragging = true;
                _isdragout = false;
                MoveTarget = By_Dragged_Out;
                // The new block starts at (10, 10) of the canvas.
                InkCanvas.SetLeft(By_Dragged_Out, 10);
                InkCanvas.SetTop(By_Dragged_Out, 10);
                // _isDown and _startPoint take the current pointer position, so the canvas drag
                // code continues moving the block from here.
                _isDown = true;
                _startPoint = e.GetPosition(WorkSpace);
                ItemMoveType = (int)MoveItemType.OutItem;

                // This is the same count bookkeeping as the first path: free the last slot, unset
                // the loop when it is empty, and shrink by one row.
                Loop_Temp.Item_Content--;
                Loop_Temp.PosesinLoop[Loop_Temp.Item_Content] = null;
                if (Loop_Temp.Item_Content == 0)
                { Loop_Temp.Loop_Seted = false; }
                Loop_Temp.ActionRectangleContainer.Height -= 64;
            }
        }

        //循环体中移入模块
        private void ActionRectangleContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only a drag of a canvas block (InItem) can enter a loop. Blocks dragged out of a
            // loop are OutItem and pass over.
            if (_isDragging && ItemMoveType == (int)MoveItemType.InItem)
            {
                ActionRectangle Rect_Temp = MoveTarget as ActionRectangle;
                // Start blocks and blocks with any link are refused. Current_LoopItem is still set
                // below.
                if (!Rect_Temp.Is_Start_Item && !Rect_Temp.Item_be_Connected && !Rect_Temp.Item_Connected)
                {
                    LoopItemVerLabView Loop_Temp = sender as LoopItemVerLabView;

                    Rect_Temp.Margin = new Thickness(0, 0, 0, 0);
                    // The loop holds a new ActionRectangle carrying the same kind and settings.
                    // The dragged block itself leaves the canvas.
                    ActionRectangle In_Loop = new ActionRectangle();

                    if (Rect_Temp.Is_Special_Item)
                    {
                        In_Loop.Is_Special_Item = true;
                    }
                    if (Rect_Temp._Is_Seted)
                    {
                        In_Loop.Item_Delay = Rect_Temp.Item_Delay;
                        In_Loop.Item_Speed = Rect_Temp.Item_Speed;
                        In_Loop.Item_Music_State = Rect_Temp.Item_Music_State;
                        In_Loop.Item_Music_Number = Rect_Temp.Item_Music_Number;
                        Rect_Temp.Position.CopyTo(In_Loop.Position, 0);
                        In_Loop._Is_Seted = true;
                    }
                    
                    // In-loop items get the InLoopRect_ handlers and a menu whose delete entry runs
                    // EditMenu_inLoopPos_Delete_Cliced.
                    In_Loop.MouseDoubleClick += InLoopRect_MouseDoubleClick;
                    In_Loop.PreviewMouseDown += NewRect_PreviewMouseDown;
                    In_Loop.MouseLeftButtonUp += InLoopRect_MouseLeftButtonUp;
                    In_Loop.MouseLeftButtonDown += InLoopRect_MouseLeftButtonDown;

                    ContextMenu LoopMenu = new ContextMenu();
                    DropShadowEffect DS_M1 = new DropShadowEffect();
                    LoopMenu.Effect = DS_M1;
                    LoopMenu.Opacity = 0.8;

                    MenuItem LoopEdit_Menu = new MenuItem();
                    LoopEdit_Menu.Header = "Editing action";
                    LoopEdit_Menu.Click += EditMenu_Pos_Click;
                    Separator SP1 = new Separator();

                    MenuItem LoopDelete_Menu = new MenuItem();
                    LoopDelete_Menu.Header = "Remove module";
                    LoopDelete_Menu.Click += EditMenu_inLoopPos_Delete_Cliced;

                    LoopMenu.Items.Add(LoopEdit_Menu);
                    LoopMenu.Items.Add(SP1);
                    LoopMenu.Items.Add(LoopDelete_Menu);

                    In_Loop.ContextMenu = LoopMenu;

                    // The new block takes the next zero-based slot, equal to the current count.
                    In_Loop.Item_Number = Loop_Temp.Item_Content;
                    // The container grows by one 64-unit row once the new row's top passes Height
                    // minus 100. For example, with Height 300 and 3 items, 10 + 192 = 202 > 200,
                    // so Height becomes 364.
                    if ((10+Loop_Temp.Item_Content * 64) > (Loop_Temp.ActionRectangleContainer.Height - 100))
                    {
                        Loop_Temp.ActionRectangleContainer.Height += 64;
                    }
                    In_Loop.Text_Content.Text = (Loop_Temp.Item_Content+1).ToString();

                    // The original block leaves the canvas and the copy joins the container, so
                    // the block exists only once.
                    WorkSpace.Children.Remove(Rect_Temp);//工作区移除该模块
                    Loop_Temp.ActionRectangleContainer.Children.Add(In_Loop);//模块转移至循环体中

                    // Only slots below 100 are recorded in PosesinLoop.
                    if (Loop_Temp.Item_Content < 100)
                    { Loop_Temp.PosesinLoop[Loop_Temp.Item_Content] = In_Loop; }

                    // Rows are stacked at x 20 and y 10 + slot × 64, the same layout the delete
                    // and drag-out code restore.
                    InkCanvas.SetLeft(In_Loop, 20);
                    InkCanvas.SetTop(In_Loop, 10+Loop_Temp.Item_Content * 64);

                    Loop_Temp.Item_Content++;
                    // _isdropping lets MouseLeave undo this drop if the button is still pressed
                    // when the pointer leaves.
                    _isdropping = true;
                    if (!Loop_Temp.Loop_Seted)
                    { Loop_Temp.Loop_Seted = true; }
                }
                // This is set whenever a canvas block is dragged over a loop, even if the block
                // was refused.
                Current_LoopItem = sender as LoopItemVerLabView;
            }
        }

        //在循环体中的模块的各个处理事件
        private void InLoopRect_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click ends any drag or drop in progress.
            _isdragout = false;
            _isDragging = false;
            // The next left-button press consumes this flag instead of starting a drag-out.
            _isDoubleClick = true;

            MoveTarget = null;
            ItemMoveType = (int)MoveItemType.NoItem;
            ActionRectangle Rect_temp = sender as ActionRectangle;
            Current_PosItem = Rect_temp;

            // Ordinary blocks open the PEC editor with 24 target values, each an offset added to
            // Proof_Positions.
            if (!Rect_temp.Is_Special_Item)
            {
                
                if (Rect_temp._Is_Seted)
                {
                    if (Is_Connected)
                    {
                        double[] Direct_Temp = new double[24];
                        for (int i = 0; i < 24; i++)
                        {
                            // A set block uses its own stored Position as the offset.
                            Direct_Temp[i] = (Rect_temp.Position[i] + Proof_Positions[i]);
                        }
                        // The editor opens, and Coverboard shows, only in X4 mode. Otherwise
                        // nothing happens.
                        if (Mode_Code == (int)RunModes.X4)
                        {
                            // When Is_Connected is true, the overload that also takes iStream and
                            // the set flag is used.
                            PEC.open(iStream, Direct_Temp, Rect_temp._Is_Seted, Proof_Positions, Rect_temp.Item_Speed, Rect_temp.Item_Delay, Rect_temp.Item_Music_State, Rect_temp.Item_Music_Number);
                            Coverboard.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        double[] Direct_Temp = new double[24];
                        for (int i = 0; i < 24; i++)
                        {
                            Direct_Temp[i] = (Rect_temp.Position[i] + Proof_Positions[i]);
                        }
                        if (Mode_Code == (int)RunModes.X4)
                        {
                            PEC.open(Direct_Temp, Proof_Positions, Rect_temp.Item_Speed, Rect_temp.Item_Delay, Rect_temp.Item_Music_State, Rect_temp.Item_Music_Number);
                            Coverboard.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    if (Is_Connected)
                    {
                        Double[] Direct_Temp = new double[24];
                        for (int i = 0; i < 24; i++)
                        {
                            // An unset block starts from Current_Positions.
                            Direct_Temp[i] = (Proof_Positions[i] + Current_Positions[i]);
                        }
                        if (Mode_Code == (int)RunModes.X4)
                        {
                            // Fixed values fill the speed, delay, music state and music number
                            // arguments, in the same order as the set block's call, since the
                            // block has none yet.
                            PEC.open(iStream, Direct_Temp, Rect_temp._Is_Seted, Proof_Positions, 30, 0, 3, 63504);
                            Coverboard.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        Double[] Direct_Temp = new double[24];
                        for (int i = 0; i < 24; i++)
                        {
                            Direct_Temp[i] = (Proof_Positions[i] + Current_Positions[i]);
                        }
                        if (Mode_Code == (int)RunModes.X4)
                        {
                            PEC.open(Direct_Temp, Proof_Positions, 30, 0, 3, 63504);
                            Coverboard.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            else
            {
                if (Rect_temp._Is_Seted)
                {
                    // Item_Speed stores the instruction number plus 200. For example, instruction
                    // 5 is stored as 205, so 200 is subtracted before the window shows it.
                    InstructPosWindow WithState = new InstructPosWindow(Rect_temp.Item_Speed - 200, Mode_Code,Rect_temp.Item_Music_Number,Rect_temp.Item_Music_State,Rect_temp.Item_Delay);
                    WithState.ShowDialog();
                    // A cancelled dialog leaves the block unchanged.
                    if (!WithState.Is_Canceled)
                    {
                        Rect_temp.Item_Speed = WithState.Instruct_Pos_Number + 200;
                        Rect_temp.Item_Music_Number = WithState.Music_Bit;
                        Rect_temp.Item_Music_State = WithState.Music_State;
                        Rect_temp.Item_Delay = WithState.Delay;
                    }
                }
                else
                {
                    InstructPosWindow WithoutState = new InstructPosWindow(Mode_Code);
                    WithoutState.ShowDialog();
                    if (!WithoutState.Is_Canceled)
                    {
                        Rect_temp.Item_Speed = WithoutState.Instruct_Pos_Number + 200;
                        Rect_temp.Item_Music_Number = WithoutState.Music_Bit;
                        Rect_temp.Item_Music_State = WithoutState.Music_State;
                        Rect_temp.Item_Delay = WithoutState.Delay;
                        // Only a confirmed dialog marks an unset instruction block as set.
                        Rect_temp._Is_Seted = true;
                    }
                }
            }
            // _isDown is cleared so the press from the double click does not start a canvas drag.
            _isDown = false;
        }
        private void InLoopRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A normal press marks the block for drag-out. MouseLeave then pulls it out of the
            // loop.
            if (!_isDoubleClick)
            {
                MoveTarget = sender;
                _isdragout = true;
                ItemMoveType = (int)MoveItemType.OutItem;
            }
            else
            {
                _isDoubleClick = false;
            }
            // The press is marked handled, so it does not reach the handlers of the enclosing loop
            // or canvas.
            e.Handled = true;
        }

        private void InLoopRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button ends both a drop into a loop and a drag-out that has not left
            // it.
            if (_isdropping)
            {
                _isdropping = false;
                _isDragging = false;
                MoveTarget = null;
                ItemMoveType = (int)MoveItemType.NoItem;
            }
            if (_isdragout)
            {
                _isdragout = false;
                _isDragging = false;
                MoveTarget = null;
                ItemMoveType = (int)MoveItemType.NoItem;
            }
        }
        //在循环体中作删除
        private void EditMenu_inLoopPos_Delete_Cliced(Object sender, RoutedEventArgs e)
        {
            // This uses Current_LoopItem and Current_PosItem as they stand. Rows below the deleted
            // block move up one slot, as in the drag-out path.
            foreach (ActionRectangle item in Current_LoopItem.ActionRectangleContainer.Children)
            {
                if (item.Item_Number > Current_PosItem.Item_Number)
                {
                    // The top is computed from the new slot. For example, old slot 2 lands at 10 +
                    // 1 × 64 = 74.
                    InkCanvas.SetTop(item, 10+(item.Item_Number-1) * 64);
                    Current_LoopItem.PosesinLoop[item.Item_Number - 1] = item;
                    item.Text_Content.Text = item.Item_Number.ToString();
                    item.Item_Number--;
                }

            }
            // The block is removed after the foreach, so the collection is not changed during
            // enumeration.
            Current_LoopItem.ActionRectangleContainer.Children.Remove(Current_PosItem);
            Current_LoopItem.Item_Content--;
            Current_LoopItem.PosesinLoop[Current_LoopItem.Item_Content] = null;
            if (Current_LoopItem.Item_Content == 0)
            { Current_LoopItem.Loop_Seted = false; }
            // The height is set to fit the remaining rows exactly. For example, 2 items give 10 +
            // 2 × 64 = 138.
            Current_LoopItem.ActionRectangleContainer.Height =10+Current_LoopItem.Item_Content * 64;
        }
        #endregion
    }
}
