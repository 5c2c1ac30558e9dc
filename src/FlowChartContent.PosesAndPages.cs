/*
 * Handles this window's events for a flow-chart editor made of numbered pages, each a set of
 * WorkSpace elements and ink strokes. Switching pages moves the visible children and strokes into
 * the Works and Works_Strokes dictionaries under Last_Button_Num, restores the target page, then
 * rebuilds the page buttons, so all four page dictionaries share the same keys. Default-pose
 * handlers open modal editors on iStream and keep the positions they download; when an editor
 * fails, the connection is dropped. PEC_ExitEvent applies the result of the embedded position
 * editor, and Coverboard stays visible while that editor is open.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Ink;
using Microsoft.Win32;
using HidSharp;
using System.Threading;
namespace WPFPriviRel
{
  /// <summary>
  /// FlowChartContent.xaml 的交互逻辑
  /// </summary>
  
  public partial class FlowChartContent : Window
  {
    /// <summary>
    /// Shows the chooser grid; each option handler below collapses it again before it opens its
    /// editor.
    /// </summary>
    private void SetDefaultImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DefaultSelectGrid.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Only in the X4 run mode: the dialog is modal, so the proofs are replaced only after it
    /// closes, and only when it reports no error.
    /// </summary>
    private void SetDefaultPosImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {

      if (Mode_Code == (int)RunModes.X4)
      {
        PrimalPositionEditWindow window =
          new PrimalPositionEditWindow(iStream, Proof_Positions, true, Proof_Positions, 0, 0);
        window.ShowDialog();

        if (!window.IsError)
        {
          Proof_Positions = window.Downloaded_Primal_Positions;
        }
        else { disconnect(); ShowMessage(01); }
      }

    }

    private void ClearPosImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Modal dialog on the shared device stream; its result is not read here.
      ClearPosWindow window =
        new ClearPosWindow(iStream);
      window.ShowDialog();
    }

    private void NumberSet_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      
    }

    /// <summary>
    /// Leaving the canvas cancels any gesture in progress, so a half-drawn connector, loop
    /// connector or drag cannot resume when the pointer comes back.
    /// </summary>
    private void WorkSpace_MouseLeave(object sender, MouseEventArgs e)
    {
      // A pending preview stroke means a connection was being drawn; removing it also resets both
      // connection flags.
      if (LastStroke != null)
      {
        WorkSpace.Strokes.Remove(LastStroke);
        LastStroke = null;
        Is_Connecting = false;
        _toConnetct = false;
      }

      // Covers a connection that started before any preview stroke existed.
      if (Is_Connecting)
      {
        Is_Connecting = false;
        _toConnetct = false;
      }

      if (_isLoopConnecting)
      {
        _isLoopConnecting = false;
        _toLoopConnect = false;
        WorkSpace.Strokes.Remove(Last_Loop_Stroke);
        Last_Loop_Stroke = null;
      }

      // Drops the move target and item type so a later mouse-up does not move anything.
      if (_isdropping)
      {
        _isdropping = false;
        _isDragging = false;
        MoveTarget = null;
        ItemMoveType = (int)MoveItemType.NoItem;
      }
    }

    private void JumpToNumber_LostFocus(object sender, RoutedEventArgs e)
    {
      // Discards unconfirmed text and shows the current page name again.
      JumpToNumber.Text = NumberNow.Text;
    }

    /// <summary>
    /// Enter jumps to the page whose name was typed, creating or choosing it through
    /// GetCurrentNumber when no page has that name.
    /// </summary>
    private void JumpToNumber_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        // Names are compared without spaces, so "page 2" and "page2" select the same page.
        string _num_name = JumpToNumber.Text.Replace(" ", "");
        // Saves the current page only when it holds elements; its strokes are saved only in this
        // branch too.
        if (WorkSpace.Children.Count != 0)
        {
          if (!Works.ContainsKey(Last_Button_Num))
            Works.Add(Last_Button_Num, new UIElement[100]);
          // The array is sized exactly to the child count so no empty slots are stored; null slots
          // are still skipped on restore.
          Works[Last_Button_Num] = new UIElement[WorkSpace.Children.Count];
          WorkSpace.Children.CopyTo(Works[Last_Button_Num], 0);
          WorkSpace.Children.Clear();

          if (!Works_Strokes.ContainsKey(Last_Button_Num))
            Works_Strokes.Add(Last_Button_Num, new Stroke[100]);
          Works_Strokes[Last_Button_Num] = new Stroke[WorkSpace.Strokes.Count];
          WorkSpace.Strokes.CopyTo(Works_Strokes[Last_Button_Num], 0);
          WorkSpace.Strokes.Clear();

          // An existing name is kept, so saving never renames a page.
          if (!NameDict.ContainsKey(Last_Button_Num))
            NameDict.Add(Last_Button_Num, NumberNow.Text);
        }
        else
        {
          // A page left with no elements is removed from all four dictionaries, including its
          // start action in Start_AR.
          if (Works.ContainsKey(Last_Button_Num))
          {
            Works.Remove(Last_Button_Num);
            Start_AR.Remove(Last_Button_Num);
            Works_Strokes.Remove(Last_Button_Num);
            NameDict.Remove(Last_Button_Num);
          }
        }

        int Desk_Num = -1;
        // When several pages share the name, the first match in dictionary order is chosen.
        if (NameDict.ContainsValue(_num_name))
        {
          foreach (var px in NameDict)
          {
            if (px.Value.Equals(_num_name))
            {
              Desk_Num = px.Key;
              break;
            }
          }
        }
        else
        {
          Desk_Num = GetCurrentNumber();
        }

        // A target with no saved entry leaves the canvas empty, giving a new blank page.
        if (Works.ContainsKey(Desk_Num))
        {
          foreach (UIElement u_e in Works[Desk_Num])
          {
            if (u_e != null)
            {
              WorkSpace.Children.Add(u_e);
            }
          }
        }

        if (Works_Strokes.ContainsKey(Desk_Num))
        {
          foreach (Stroke s in Works_Strokes[Desk_Num])
          {
            if (s != null)
              WorkSpace.Strokes.Add(s);
          }
        }

        // The typed name becomes the page name shown in both boxes, but it is written to NameDict
        // only when this page is saved on a later switch.
        Last_Button_Num = Desk_Num;
        NumberNow.Text = _num_name;
        JumpToNumber.Text = _num_name;
        // Buttons are rebuilt from Works.Keys, so a new page gets no button until it has been
        // saved with content; NameDict[i] assumes every key in Works also has a name.
        NumberContainer.Children.Clear();

        NumberControl x;


        foreach (int i in Works.Keys)
        {
          x = new NumberControl(NameDict[i], i);
          x.NameChangedEvent += currentNumber_NameChangedEvent;
          x.MouseLeftButtonUp += currentNumber_MouseLeftButtonUp;

          ContextMenu xMenu = new ContextMenu();
          MenuItem MenuItem_rename = new MenuItem();
          MenuItem_rename.Header = "Rename";
          MenuItem_rename.Click += NumberControlRename;
          // The Tag carries the page key so the rename and delete handlers know which page the
          // menu belongs to.
          MenuItem_rename.Tag = i;
          xMenu.Items.Add(MenuItem_rename);

          MenuItem MenuItem_delete = new MenuItem();
          MenuItem_delete.Header = "Delete";
          MenuItem_delete.Click += NumberControlDelete;
          MenuItem_delete.Tag = i;
          xMenu.Items.Add(MenuItem_delete);

          x.ContextMenu = xMenu;

          NumberContainer.Children.Add(x);
        }
      }
      else if (e.Key == Key.Space)
      {
        // Space is marked handled so the box does not act on it; TextChanged also strips any space
        // that gets through.
        e.Handled = true;
      }
    }

    private void JumpToNumber_TextChanged(object sender, TextChangedEventArgs e)
    {
      // For example "my  page" becomes "mypage", and a 30-character entry is cut to its first 25
      // characters.
      string _num_name = JumpToNumber.Text.Replace(" ", "");
      if (_num_name.Length > 25)
      {
        _num_name = _num_name.Substring(0, 25);
      }
      JumpToNumber.Text = _num_name;
    }

    /// <summary>
    /// Switches to the page of the clicked button; it runs the same save, restore and rebuild steps
    /// as the Enter path above.
    /// </summary>
    private void currentNumber_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Only NumberControl instances get this handler, as attached in the rebuild loop.
      NumberControl desk = sender as NumberControl;
      // Clicking the button of the page already shown does nothing, which avoids saving the page
      // and restoring it onto itself.
      if (Last_Button_Num != desk.GetNumber())
      {

        int Desk_Num = desk.GetNumber();

        if (WorkSpace.Children.Count != 0)
        {
          if (!Works.ContainsKey(Last_Button_Num))
            Works.Add(Last_Button_Num, new UIElement[100]);
          Works[Last_Button_Num] = new UIElement[WorkSpace.Children.Count];
          WorkSpace.Children.CopyTo(Works[Last_Button_Num], 0);
          WorkSpace.Children.Clear();

          if (!Works_Strokes.ContainsKey(Last_Button_Num))
            Works_Strokes.Add(Last_Button_Num, new Stroke[100]);
          Works_Strokes[Last_Button_Num] = new Stroke[WorkSpace.Strokes.Count];
          WorkSpace.Strokes.CopyTo(Works_Strokes[Last_Button_Num], 0);
          WorkSpace.Strokes.Clear();

          if (!NameDict.ContainsKey(Last_Button_Num))
            NameDict.Add(Last_Button_Num, NumberNow.Text);
        }
        else
        {
          if (Works.ContainsKey(Last_Button_Num))
          {
            Works.Remove(Last_Button_Num);
            Start_AR.Remove(Last_Button_Num);
            Works_Strokes.Remove(Last_Button_Num);
            NameDict.Remove(Last_Button_Num);
          }
        }

        if (Works.ContainsKey(Desk_Num))
        {
          foreach (UIElement u_e in Works[Desk_Num])
          {
            if (u_e != null)
            {
              WorkSpace.Children.Add(u_e);
            }
          }
        }

        if (Works_Strokes.ContainsKey(Desk_Num))
        {
          foreach (Stroke s in Works_Strokes[Desk_Num])
          {
            if (s != null)
              WorkSpace.Strokes.Add(s);
          }
        }

        Last_Button_Num = Desk_Num;
        // Unlike the Enter path, the name comes from NameDict, since every page with a button has
        // an entry there.
        NumberNow.Text = NameDict[Desk_Num];
        JumpToNumber.Text = NameDict[Desk_Num];
        NumberContainer.Children.Clear();

        NumberControl x;


        foreach (int i in Works.Keys)
        {
          x = new NumberControl(NameDict[i], i);
          x.NameChangedEvent += currentNumber_NameChangedEvent;
          x.MouseLeftButtonUp += currentNumber_MouseLeftButtonUp;

          ContextMenu xMenu = new ContextMenu();
          MenuItem MenuItem_rename = new MenuItem();
          MenuItem_rename.Header = "Rename";
          MenuItem_rename.Click += NumberControlRename;
          MenuItem_rename.Tag = i;
          xMenu.Items.Add(MenuItem_rename);

          MenuItem MenuItem_delete = new MenuItem();
          MenuItem_delete.Header = "Delete";
          MenuItem_delete.Click += NumberControlDelete;
          MenuItem_delete.Tag = i;
          xMenu.Items.Add(MenuItem_delete);

          x.ContextMenu = xMenu;

          NumberContainer.Children.Add(x);
        }
      }
    }

    /// <summary>
    /// Type 1 stores the edit into the selected item, type 2 keeps only the positions, type 3 adds
    /// a new action block, and type 4 handles a device error.
    /// </summary>
    private void PEC_ExitEvent(object sender, PositionEditControl.ExitEventArgs e)
    {
      if (e.Type == 1)
      {
        // Current_Positions is updated as well as the item, so free mode later opens from these
        // values.
        e.Positions.CopyTo(Current_Positions, 0); 
        e.Positions.CopyTo(Current_PosItem.Position, 0);
        Current_PosItem.Item_Speed = e.Speed;
        Current_PosItem.Item_Delay = e.Delay;
        Current_PosItem.Item_Music_State = e.MusicState;
        Current_PosItem.Item_Music_Number = e.MusicNumber;
        // Marks the item as configured, as happens for blocks created in the type 3 branch.
        Current_PosItem._Is_Seted = true;
        Coverboard.Visibility = Visibility.Collapsed;
      }
      else if (e.Type == 2)
      {
        // Positions only: no item is touched and speed, delay and music are ignored.
        e.Positions.CopyTo(Current_Positions, 0); 
        Coverboard.Visibility = Visibility.Collapsed;
      }
      else if (e.Type == 3)
      {
        // ItemNumber is incremented after use, so each new block gets its own number.
        ActionRectangle new_ar = new ActionRectangle(ItemNumber);
        ItemNumber++;
        ContextMenu contextmenu = new ContextMenu();

        DropShadowEffect dropShadowEffect = new DropShadowEffect();
        contextmenu.Effect = dropShadowEffect;
        contextmenu.Opacity = 0.8;

        MenuItem menu_toStart = new MenuItem();
        menu_toStart.Header = "Set to start action";
        menu_toStart.Click += Menu_SetAsStart_Click;

        Separator separator_01 = new Separator();

        MenuItem menu_editPos = new MenuItem();
        menu_editPos.Header = "Editing action";
        menu_editPos.Click += EditMenu_Pos_Click;

        Separator separator_02 = new Separator();

        MenuItem menu_connectPos = new MenuItem();
        menu_connectPos.Header = "Connection module";
        menu_connectPos.Click += Menu_ConnetPos_Click;

        Separator separator_03 = new Separator();

        MenuItem menu_deletePos = new MenuItem();
        menu_deletePos.Header = "Remove module";
        menu_deletePos.Click += Menu_DeletePos_Click;

        MenuItem menu_clearLink = new MenuItem();
        menu_clearLink.Header = "Clear connection";
        menu_clearLink.Click += Clear_Connector_Click;

        MenuItem menu_copyPos = new MenuItem();
        menu_copyPos.Header = "Replication module";
        menu_copyPos.Click += Menu_Copy_Click;

        Separator separator_04 = new Separator();

        contextmenu.Items.Add(menu_toStart);
        contextmenu.Items.Add(separator_01);
        contextmenu.Items.Add(menu_editPos);
        contextmenu.Items.Add(separator_02);
        contextmenu.Items.Add(menu_connectPos);
        contextmenu.Items.Add(separator_03);
        contextmenu.Items.Add(menu_deletePos);
        contextmenu.Items.Add(menu_clearLink);
        contextmenu.Items.Add(separator_04);
        contextmenu.Items.Add(menu_copyPos);

        new_ar.ContextMenu = contextmenu;

        new_ar.PreviewMouseLeftButtonDown += NewRect_PreviewMouseLeftButtonDown;
        new_ar.PreviewMouseDown += NewRect_PreviewMouseDown;
        new_ar.MouseDoubleClick += NewRect_MouseDoubleClick;
        new_ar.MouseLeftButtonDown += NewRect_MouseLeftButtonDown;
        new_ar.MouseLeftButtonUp += NewRect_MouseLeftButtonUp;
        new_ar.MouseEnter += NewRect_MouseEnter;
        new_ar.MouseLeave += NewRect_MouseLeave;

        e.Positions.CopyTo(new_ar.Position, 0); 
        new_ar.Item_Speed = e.Speed;
        new_ar.Item_Delay = e.Delay;
        new_ar.Item_Music_State = e.MusicState;
        new_ar.Item_Music_Number = e.MusicNumber;
        new_ar._Is_Seted = true;

        // Inserting at index 0 places the block first among the children, behind elements added
        // later.
        WorkSpace.Children.Insert(0, new_ar);

        // Maps the minimap dragger to workspace coordinates, then adds half the viewer size: for
        // example a dragger top of 10 with a workspace of 2000, a minimap of 200 and a viewer of
        // 600 gives 10*2000/200 + 300 - 48 = 352.
        double _temp_position_top = (Canvas.GetTop(Dragger) * WorkSpace.ActualHeight) / MiniMap.ActualHeight + WorkspaceViewer.ActualHeight/2 - 48;
        double _temp_position_left = (Canvas.GetLeft(Dragger) * WorkSpace.ActualWidth) / MiniMap.ActualWidth + WorkspaceViewer.ActualWidth/2 - 27;
        InkCanvas.SetLeft(new_ar, _temp_position_left);
        InkCanvas.SetTop(new_ar, _temp_position_top);
      }else if(e.Type == 4)
      {
        Coverboard.Visibility = Visibility.Collapsed;
        disconnect();
        ShowMessage(01);
      }
    }

    /// <summary>
    /// Opens the jeep default-pose editor, only in the X4 run mode; on success Proof_JeepPositions
    /// is replaced with the downloaded values.
    /// </summary>
    private void SetDefaultJJeepPosImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DefaultSelectGrid.Visibility = Visibility.Collapsed;

      if (Mode_Code == (int)RunModes.X4)
      {
        PrimalJeepPositionEditWindow window =
          new PrimalJeepPositionEditWindow(iStream, Proof_JeepPositions, true, Proof_JeepPositions, 0, 0);

        window.ShowDialog();

        if (!window.IsError)
        {
          Proof_JeepPositions = window.Downloaded_Primal_Positions;
        }
        else
        {
          // On error the cover is hidden before disconnecting, so no editing overlay is left over
          // the window.
          Coverboard.Visibility = Visibility.Collapsed;
          disconnect();
          ShowMessage(01);
        }
      }
    }

    /// <summary>
    /// Opens the walk default-pose editor in any run mode, passing Proof_Positions as the base
    /// alongside the walk values.
    /// </summary>
    private void SetDefaultWalkPosImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DefaultSelectGrid.Visibility = Visibility.Collapsed;

        PrimalPositionEditWindow window =
          new PrimalPositionEditWindow(iStream, Proof_WalkPositions, Proof_Positions);

        window.ShowDialog();

        if (!window.IsError)
        {
          Proof_WalkPositions = window.Downloaded_Primal_Positions;
        }
        else
        {
          Coverboard.Visibility = Visibility.Collapsed;
          disconnect();
          ShowMessage(01);
        }
    }

    /// <summary>
    /// Opens the default-pose editor in any run mode, unlike the mouse-up handler above, which
    /// first checks for X4.
    /// </summary>
    private void SetDefaultPosImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DefaultSelectGrid.Visibility = Visibility.Collapsed;

        PrimalPositionEditWindow window =
          new PrimalPositionEditWindow(iStream, Proof_Positions, true, Proof_Positions, 0, 0);
        window.ShowDialog();

        if (!window.IsError)
        {
          Proof_Positions = window.Downloaded_Primal_Positions;
        }
        else {
          Coverboard.Visibility = Visibility.Collapsed;
          disconnect();
          ShowMessage(01); }
    }

    /// <summary>
    /// Free mode works in absolute values: each of the 24 entries is the stored offset plus its
    /// proof, for example 5 + 90 = 95. Both arrays need at least 24 entries.
    /// </summary>
    private void FreeModeBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      double[] True_Positions = new double[24];
      for (int i = 0; i < 24; i++)
      {
        True_Positions[i] = Current_Positions[i] + Proof_Positions[i];
      }
      PEC.openFreeMode(iStream, True_Positions, Proof_Positions); 
      // The cover blocks the canvas until PEC_ExitEvent collapses it.
      Coverboard.Visibility = Visibility.Visible; 
    }

    private void CloseDefaultSelectGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DefaultSelectGrid.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Blocks the calling thread, forcing a full garbage collection once a second until isWorking
    /// is cleared.
    /// </summary>
    private static void collect()
    {
      // The flag is checked only once per second, so the loop can run up to about one more second
      // after it is cleared.
      while (isWorking)
      {
        Thread.Sleep(1000);
        GC.Collect();
      }
    }
  }
}
