/*
 * Creates, copies and pastes the blocks on the flow-chart workspace. Three factories build
 * ActionRectangle blocks: in-loop copies, numbered special blocks and per-flow start blocks. Each
 * gets its own mouse handlers and its own context menu. Copying enables the workspace menu's
 * "Paste" item and records CopyType, plus Copy_Target for a single block or loop. Pasting reads
 * that state and rebuilds the blocks at Menu_Point with their settings but without connections.
 * The copy handlers must run before Menu_Prase_Click, because paste acts only when CopyType is 1,
 * 2 or 3, and only the copy handlers set those values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace WPFPriviRel
{
    /// <summary>
    /// FlowChartContent.xaml 的交互逻辑
    /// </summary>
    #region 流程管理单元

    public partial class FlowChartContent : Window
    {
        //复制带位置信息的 循环模块复制,传入目标模块,返回一个新的循环模块
        private ActionRectangle Creat_In_Loop_Rec(ActionRectangle _tartgetAR)
        {
            // Uses the constructor without a number, unlike Creat_Special_Rec, so an in-loop copy
            // takes no value from ItemNumber.
            ActionRectangle TempRecMode = new ActionRectangle();
            if (_tartgetAR.Is_Special_Item)
            {
                TempRecMode.Is_Special_Item = true;
            }
            // Delay, speed, music and pose come across only when the source is marked as set;
            // otherwise only the speed is set, to the same 30 that Creat_Special_Rec uses.
            if (_tartgetAR._Is_Seted)
            {
                TempRecMode.Item_Delay = _tartgetAR.Item_Delay;
                TempRecMode.Item_Speed = _tartgetAR.Item_Speed;
                TempRecMode.Item_Music_State = _tartgetAR.Item_Music_State;
                TempRecMode.Item_Music_Number = _tartgetAR.Item_Music_Number;
                // Fills the new block's existing Position from index 0 instead of reusing the
                // source's reference, so the destination must be at least as long as the source.
                _tartgetAR.Position.CopyTo(TempRecMode.Position, 0);
                TempRecMode._Is_Seted = true;
            }
            else
            {
                TempRecMode.Item_Speed = 30;
            }
            // In-loop copies get the InLoopRect_ mouse handlers rather than the NewRect_ ones, and no
            // hover handlers. Their menu offers only edit and remove.
            TempRecMode.MouseDoubleClick += InLoopRect_MouseDoubleClick;
            // Only the preview handler is shared with top-level blocks; no MouseEnter or
            // MouseLeave handlers are attached to in-loop copies.
            TempRecMode.PreviewMouseDown += NewRect_PreviewMouseDown;
            TempRecMode.MouseLeftButtonUp += InLoopRect_MouseLeftButtonUp;
            TempRecMode.MouseLeftButtonDown += InLoopRect_MouseLeftButtonDown;
            //右键菜单的设置
            ContextMenu TempRectMenu = new ContextMenu();
            DropShadowEffect TempDropShadowEffect = new DropShadowEffect();
            TempRectMenu.Effect = TempDropShadowEffect;
            TempRectMenu.Opacity = 0.8;
            //菜单选项
            MenuItem mymenu1 = new MenuItem();
            mymenu1.Header = "Editing action";
            mymenu1.Click += EditMenu_Pos_Click;
            Separator TempSeqarator1 = new Separator();
            MenuItem mymenu3 = new MenuItem();
            mymenu3.Header = "Remove module";
            // Removal of an in-loop block goes through its own delete handler, while editing
            // reuses EditMenu_Pos_Click like top-level blocks.
            mymenu3.Click += EditMenu_inLoopPos_Delete_Cliced;

            //在菜单加入选项
            TempRectMenu.Items.Add(mymenu1);
            TempRectMenu.Items.Add(TempSeqarator1);
            TempRectMenu.Items.Add(mymenu3);
            TempRecMode.ContextMenu = TempRectMenu;
            // The block is returned without being added to any panel; Paste_Loop places it in the
            // loop's ActionRectangleContainer.
            return TempRecMode;
        }
        //特殊模块会带有序号
        private ActionRectangle Creat_Special_Rec()
        {
            // The block takes the current counter value, then the counter advances: with
            // ItemNumber at 5 this block is numbered 5 and the next gets 6. Pasting a special
            // block also consumes a number.
            ActionRectangle TempRec = new ActionRectangle(ItemNumber);
            ItemNumber++;
            //右键菜单的设置
            ContextMenu TempRectMenu = new ContextMenu();
            DropShadowEffect TempDropShadowEffect = new DropShadowEffect();
            TempRectMenu.Effect = TempDropShadowEffect;
            TempRectMenu.Opacity = 0.8;
            //菜单选项
            MenuItem mymenu1 = new MenuItem();
            mymenu1.Header = "Set to start action";
            mymenu1.Click += Menu_SetAsStart_Click;
            Separator TempSeqarator1 = new Separator();
            MenuItem mymenu2 = new MenuItem();
            mymenu2.Header = "Editing action";
            mymenu2.Click += EditMenu_Pos_Click;
            Separator TempSeqarator2 = new Separator();
            MenuItem mymenu3 = new MenuItem();
            mymenu3.Header = "Connection module";
            mymenu3.Click += Menu_ConnetPos_Click;
            Separator TempSeqarator3 = new Separator();
            MenuItem mymenu5 = new MenuItem();
            mymenu5.Header = "Remove module";
            mymenu5.Click += Menu_DeletePos_Click;
            MenuItem mymenu6 = new MenuItem();
            mymenu6.Header = "Clear connection";
            mymenu6.Click += Clear_Connector_Click;
            MenuItem mymenu7 = new MenuItem();
            mymenu7.Header = "Replication module";
            mymenu7.Click += Menu_Copy_Click;
            Separator TempSeqarator7 = new Separator();

            //在菜单加入选项
            TempRectMenu.Items.Add(mymenu1);
            TempRectMenu.Items.Add(TempSeqarator1);
            TempRectMenu.Items.Add(mymenu2);
            TempRectMenu.Items.Add(TempSeqarator2);
            TempRectMenu.Items.Add(mymenu3);
            TempRectMenu.Items.Add(TempSeqarator3);
            TempRectMenu.Items.Add(mymenu5);
            TempRectMenu.Items.Add(mymenu6);
            TempRectMenu.Items.Add(TempSeqarator7);
            TempRectMenu.Items.Add(mymenu7);


            TempRec.ContextMenu = TempRectMenu;
            // Special blocks get the full handler set, including double-click and hover, unlike
            // start blocks (no double-click) and in-loop copies (no hover).
            TempRec.PreviewMouseLeftButtonDown += NewRect_PreviewMouseLeftButtonDown;
            TempRec.PreviewMouseDown += NewRect_PreviewMouseDown;
            TempRec.MouseDoubleClick += NewRect_MouseDoubleClick;
            TempRec.MouseLeftButtonDown += NewRect_MouseLeftButtonDown;
            TempRec.MouseLeftButtonUp += NewRect_MouseLeftButtonUp;
            TempRec.MouseEnter += NewRect_MouseEnter;
            TempRec.MouseLeave += NewRect_MouseLeave;
            // New special blocks start with speed 30, the special flag that Paste_Rect uses to
            // pick this factory, and the label "Instruct".
            TempRec.Item_Speed = 30;
            TempRec.Is_Special_Item = true;
            TempRec.Text_Content.Text = "Instruct";
            return TempRec;
        }
        //使用方向和数字按钮时 选择面板切换
        private void Change_Selected_Button(int Number)
        {
            // Every button is first reset to black so that at most one stays red after the switch.
            Button_0.Foreground = Brushes.Black;
            Button_1.Foreground = Brushes.Black;
            Button_2.Foreground = Brushes.Black;
            Button_3.Foreground = Brushes.Black;
            Button_4.Foreground = Brushes.Black;
            Button_5.Foreground = Brushes.Black;
            Button_6.Foreground = Brushes.Black;
            Button_7.Foreground = Brushes.Black;
            Button_8.Foreground = Brushes.Black;
            Button_9.Foreground = Brushes.Black;
            Button_10.Foreground = Brushes.Black;
            Button_11.Foreground = Brushes.Black;

            Button_Left.Foreground = Brushes.Black;
            Button_Right.Foreground = Brushes.Black;
            Button_Up.Foreground = Brushes.Black;
            Button_Down.Foreground = Brushes.Black;
            Button_Menu.Foreground = Brushes.Black;

            Button_OuterPort_1.Foreground = Brushes.Black;
            Button_OuterPort_2.Foreground = Brushes.Black;
            Button_OuterPort_3.Foreground = Brushes.Black;
            Button_OuterPort_4.Foreground = Brushes.Black;
            Button_OuterPort_5.Foreground = Brushes.Black;
            Button_OuterPort_6.Foreground = Brushes.Black;
            Button_OuterPort_7.Foreground = Brushes.Black;
            Button_OuterPort_8.Foreground = Brushes.Black;
            // Numbers 0–11 map to Button_0–Button_11, 12–15 to Up, Down, Left, Right in that
            // order, 16 to Menu, and 17–24 to OuterPort_1–8 (port = Number − 16). For example, 19
            // highlights OuterPort_3. Any other value leaves every button black.
            switch (Number)
            {
                case 0:
                    Button_0.Foreground = Brushes.Red;
                    break;
                case 1:
                    Button_1.Foreground = Brushes.Red;
                    break;
                case 2:
                    Button_2.Foreground = Brushes.Red;
                    break;
                case 3:
                    Button_3.Foreground = Brushes.Red;
                    break;
                case 4:
                    Button_4.Foreground = Brushes.Red;
                    break;
                case 5:
                    Button_5.Foreground = Brushes.Red;
                    break;
                case 6:
                    Button_6.Foreground = Brushes.Red;
                    break;
                case 7:
                    Button_7.Foreground = Brushes.Red;
                    break;
                case 8:
                    Button_8.Foreground = Brushes.Red;
                    break;
                case 9:
                    Button_9.Foreground = Brushes.Red;
                    break;
                case 10:
                    Button_10.Foreground = Brushes.Red;
                    break;
                case 11:
                    Button_11.Foreground = Brushes.Red;
                    break;

                case 12:
                    Button_Up.Foreground = Brushes.Red;
                    break;

                case 13:
                    Button_Down.Foreground = Brushes.Red;
                    break;

                case 14:
                    Button_Left.Foreground = Brushes.Red;
                    break;

                case 15:
                    Button_Right.Foreground = Brushes.Red;
                    break;

                case 16:
                    Button_Menu.Foreground = Brushes.Red;
                    break;

                case 17:
                    Button_OuterPort_1.Foreground = Brushes.Red;
                    break;

                case 18:
                    Button_OuterPort_2.Foreground = Brushes.Red;
                    break;

                case 19:
                    Button_OuterPort_3.Foreground = Brushes.Red;
                    break;

                case 20:
                    Button_OuterPort_4.Foreground = Brushes.Red;
                    break;

                case 21:
                    Button_OuterPort_5.Foreground = Brushes.Red;
                    break;

                case 22:
                    Button_OuterPort_6.Foreground = Brushes.Red;
                    break;

                case 23:
                    Button_OuterPort_7.Foreground = Brushes.Red;
                    break;

                case 24:
                    Button_OuterPort_8.Foreground = Brushes.Red;
                    break;

                default:
                    break;
            }
        }
        //流起始点模块
        private void Creat_StartRect(int Number)
        {
            ActionRectangle TempStartRec = new ActionRectangle();
            // A corner radius of 40 on both rectangles gives the start block its rounded look,
            // setting it apart from ordinary blocks.
            TempStartRec.rectangle.RadiusX = 40;
            TempStartRec.rectangle.RadiusY = 40;

            TempStartRec.rectangle_Copy.RadiusX = 40;
            TempStartRec.rectangle_Copy.RadiusY = 40;

            TempStartRec.Text_Content.Text = "初始位置";
            // Start blocks begin marked as connected and set, with _Is_Loop_End true, and are
            // never edited through a settings menu.
            TempStartRec.Item_be_Connected = true;
            // The block joins the workspace before its menu and handlers are attached; all wiring
            // below still applies because it happens before any user input.
            WorkSpace.Children.Add(TempStartRec);
            //右键菜单的设置
            ContextMenu TempRectMenu = new ContextMenu();
            DropShadowEffect TempDropShadowEffect = new DropShadowEffect();
            TempRectMenu.Effect = TempDropShadowEffect;
            TempRectMenu.Opacity = 0.8;
            //菜单选项
            MenuItem mymenu1 = new MenuItem();
            mymenu1.Header = "Connection module";
            mymenu1.Click += Menu_ConnetPos_Click;

            MenuItem mymenu2 = new MenuItem();
            mymenu2.Header = "Clear connection";
            mymenu2.Click += Clear_Connector_Click;

            Separator TempSeqarator = new Separator();
            //在菜单加入选项
            TempRectMenu.Items.Add(mymenu1);
            TempRectMenu.Items.Add(TempSeqarator);
            TempRectMenu.Items.Add(mymenu2);

            // The start block's menu offers only connect and clear-connection; it has no remove,
            // edit or copy entries and no double-click handler.
            TempStartRec.ContextMenu = TempRectMenu;
            TempStartRec.PreviewMouseLeftButtonDown += NewRect_PreviewMouseLeftButtonDown;
            TempStartRec.PreviewMouseDown += NewRect_PreviewMouseDown;
            TempStartRec.MouseLeftButtonDown += NewRect_MouseLeftButtonDown;
            TempStartRec.MouseLeftButtonUp += NewRect_MouseLeftButtonUp;
            TempStartRec.MouseEnter += NewRect_MouseEnter;
            TempStartRec.MouseLeave += NewRect_MouseLeave;
            TempStartRec.Is_Start_Item = true;
            TempStartRec._Is_Seted = true;
            // Every start block is placed at the same fixed point (450, 100), so several flows'
            // start blocks overlap until moved.
            InkCanvas.SetLeft(TempStartRec, 450);
            InkCanvas.SetTop(TempStartRec, 100);
            TempStartRec._Is_Loop_End = true;
            TempStartRec.Item_Belonged = Number;
            // Stores the block in slot Number, replacing any earlier start block recorded there;
            // Number must be a valid index of Start_AR.
            Start_AR[Number] = TempStartRec;
        }
        //关于弹窗按钮
        private void MessageConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            //close
            WarningGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// On window closing, PEC is closed first, then isWorking is cleared.
        /// </summary>
        private void FlowChartContent_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            PEC.close();
            isWorking = false;
        }

        //模块复制
        private void Menu_Copy_Click(object sender, RoutedEventArgs e)
        {
            // A single block and a multi-selection share the same Paste-enabling scan and differ
            // only in what they record.
            if (!Is_Multi_Chosed)
            {
                // Finds the workspace menu's item by exact header text "Paste", so renaming that
                // header stops Copy from enabling it. Separators yield null from the as-cast and
                // fail the is-test.
                foreach (object i in WorkSpace.ContextMenu.Items)
                {
                    MenuItem TempItem = i as MenuItem;
                    if (TempItem is MenuItem)
                    {
                        if (TempItem.Header.ToString() == "Paste")
                        {
                            TempItem.IsEnabled = true;
                            break;
                        }
                    }
                }
                // Only a reference to the current block is stored, so a later paste copies the
                // block's settings as they are at paste time.
                CopyType = 1;
                Copy_Target = Current_PosItem;
            }
            else
            {
                foreach (object i in WorkSpace.ContextMenu.Items)
                {
                    MenuItem TempItem = i as MenuItem;
                    if (TempItem is MenuItem)
                    {
                        if (TempItem.Header.ToString() == "Paste")
                        {
                            TempItem.IsEnabled = true;
                            break;
                        }
                    }
                }
                // Nothing is recorded for a multi-selection; paste reads Multi_Chose_Collection as
                // it is when Paste runs.
                CopyType = 3;
            }

        }

        //循环体复制
        private void Loop_Copy_Click(object sender, RoutedEventArgs e)
        {
            // Paste is enabled as for a block; a single loop is stored with CopyType 2.
            Menu_Copy_Click(sender, e);
            // A multi-selection keeps CopyType 3 from Menu_Copy_Click; only a single loop
            // overrides it with 2.
            if (!Is_Multi_Chosed)
            {
                CopyType = 2;
                Copy_Target = Current_LoopItem;
            }
        }

        //粘贴: 放在右键菜单打开处, 复制品不带连接
        private void Menu_Prase_Click(object sender, RoutedEventArgs e)
        {
            // The copy is placed with its top-left at the point where the workspace menu was
            // opened.
            if (CopyType == 1)
            {
                Paste_Rect(Copy_Target as ActionRectangle, Menu_Point.X, Menu_Point.Y);
            }
            else if (CopyType == 2)
            {
                Paste_Loop(Copy_Target as LoopItemVerLabView, Menu_Point.X, Menu_Point.Y);
            }
            else if (CopyType == 3)
            {
                // The selection keeps its layout: its top-left corner goes to the menu point.
                double Min_Left = double.MaxValue;
                double Min_Top = double.MaxValue;
                foreach (UIElement UIE_Temp in Multi_Chose_Collection)
                {
                    Min_Left = Math.Min(Min_Left, InkCanvas.GetLeft(UIE_Temp));
                    Min_Top = Math.Min(Min_Top, InkCanvas.GetTop(UIE_Temp));
                }
                foreach (UIElement UIE_Temp in Multi_Chose_Collection)
                {
                    // Each element keeps its offset from that origin. For example, elements at
                    // (200,150) and (260,300) give an origin of (200,150); with the menu at
                    // (50,40) they land at (50,40) and (110,190).
                    double Left = Menu_Point.X + InkCanvas.GetLeft(UIE_Temp) - Min_Left;
                    double Top = Menu_Point.Y + InkCanvas.GetTop(UIE_Temp) - Min_Top;
                    // Any selected element that is not an ActionRectangle is handled as a
                    // LoopItemVerLabView.
                    if (UIE_Temp is ActionRectangle)
                    {
                        Paste_Rect(UIE_Temp as ActionRectangle, Left, Top);
                    }
                    else
                    {
                        Paste_Loop(UIE_Temp as LoopItemVerLabView, Left, Top);
                    }
                }
            }
        }

        //粘贴一个模块, 带设置和姿态
        private void Paste_Rect(ActionRectangle _tartgetAR, double Left, double Top)
        {
            // The factory follows the source's special flag, so a pasted special block gets fresh
            // menus, handlers and a new number rather than the source's.
            ActionRectangle TempRec = _tartgetAR.Is_Special_Item ? Creat_Special_Rec() : Create_Rect();
            TempRec.Item_Speed = _tartgetAR.Item_Speed;
            TempRec.Item_Delay = _tartgetAR.Item_Delay;
            TempRec.Item_Music_State = _tartgetAR.Item_Music_State;
            TempRec.Item_Music_Number = _tartgetAR.Item_Music_Number;
            _tartgetAR.Position.CopyTo(TempRec.Position, 0);
            // The set flag is copied as is, so pasting an unset block yields an unset copy
            // carrying the source's speed and other values.
            TempRec._Is_Seted = _tartgetAR._Is_Seted;
            InkCanvas.SetLeft(TempRec, Left);
            InkCanvas.SetTop(TempRec, Top);
            // The block is inserted first in WorkSpace.Children, whereas Paste_Loop appends its
            // loop at the end.
            WorkSpace.Children.Insert(0, TempRec);
        }

        //粘贴一个循环体, 带次数和其中的模块 (放置同 ActionRectangleContainer_MouseEnter)
        private void Paste_Loop(LoopItemVerLabView _tartgetLoop, double Left, double Top)
        {
            // A new empty loop is created, and then the repeat count and its label text are copied
            // across.
            LoopItemVerLabView TempLoop = Create_Loop();
            TempLoop.Loop_Number = _tartgetLoop.Loop_Number;
            TempLoop.LoopNumberTextBlock.Text = _tartgetLoop.Loop_Number.ToString();
            // At most 100 inner blocks are copied, even if the source's Item_Content is larger.
            for (int i = 0; i < _tartgetLoop.Item_Content && i < 100; i++)
            {
                ActionRectangle In_Loop = Creat_In_Loop_Rec(_tartgetLoop.PosesinLoop[i]);
                In_Loop.Item_Number = i;
                // The container grows by 64 once a block's top passes Height − 100. For example,
                // at Height 300 the block at i=3 (top 202) makes it 364, and at i=4 (top 266) it
                // grows to 428.
                if ((10 + i * 64) > (TempLoop.ActionRectangleContainer.Height - 100))
                {
                    TempLoop.ActionRectangleContainer.Height += 64;
                }
                // The visible label is one-based while Item_Number is zero-based: the first block
                // is numbered 0 and shows "1".
                In_Loop.Text_Content.Text = (i + 1).ToString();
                TempLoop.ActionRectangleContainer.Children.Add(In_Loop);
                TempLoop.PosesinLoop[i] = In_Loop;
                InkCanvas.SetLeft(In_Loop, 20);
                InkCanvas.SetTop(In_Loop, 10 + i * 64);
                // Item_Content counts up as blocks are added, so it ends equal to the number
                // copied. Loop_Seted becomes true only if at least one block was copied.
                TempLoop.Item_Content++;
                TempLoop.Loop_Seted = true;
            }
            InkCanvas.SetLeft(TempLoop, Left);
            InkCanvas.SetTop(TempLoop, Top);
            WorkSpace.Children.Add(TempLoop);
        }
    }
    #endregion
}
