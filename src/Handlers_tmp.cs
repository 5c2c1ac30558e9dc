using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPFPriviRel
{
    public partial class FlowChartContent : Window
    {
        private void NewRect_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void NewRect_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void NewRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void NewRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void NewRect_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void LIVLV_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LIVLV_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LIVLV_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void WorkSpace_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void WorkSpace_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void MiniMap_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void MiniMap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
        private void NewRect_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void NewRect_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void WorkSpace_PreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void MiniMap_MouseMove(object sender, MouseEventArgs e)
        {
        }
        private void WorkspaceViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }
        private void EditMenu_Pos_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Menu_ConnetPos_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Menu_DeletePos_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Clear_Connector_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Menu_SetAsStart_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Remove_Start_Flag_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Edit_Menu_Loop_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Menu_LoopDelete_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Loop_Copy_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Menu_AddMotion_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Menu_AddLoop_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Menu_AddSpecialPos_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Menu_Prase_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
