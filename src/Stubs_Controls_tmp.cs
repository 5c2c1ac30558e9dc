using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using HidSharp;

namespace WPFPriviRel
{
    public class ActionRectangle : UserControl
    {
        public ActionRectangle() { Position = new double[24]; }
        public ActionRectangle(int itemNumber) : this() { ItemNumber = itemNumber; }
        public int ItemNumber;
        public double[] Position;
        public FlowChartContent.Connector _connect_from, _connect_to;
        public int Item_Speed, Item_Delay, Item_Music_State, Item_Music_Number, Item_Number, Item_Belonged;
        public bool _Is_Seted, Is_Special_Item, Item_Connected, Item_be_Connected, Is_In_Loop, Is_Start_Item, _Is_Loop_End;
        public TextBlock Text_Content = new TextBlock();
        public Rectangle rectangle = new Rectangle(), rectangle_Copy = new Rectangle(), BorderRectangle = new Rectangle();
    }
    public class LoopItemVerLabView : UserControl
    {
        public LoopItemVerLabView() { }
        public LoopItemVerLabView(int loopTime) { Loop_Number = loopTime; }
        public FlowChartContent.Connector _connect_from, _connect_to;
        public int Item_Content, Loop_Number = 1;
        public ActionRectangle[] PosesinLoop = new ActionRectangle[100];
        public bool Item_Connected, Item_Be_Connected, Loop_Seted;
        public InkCanvas ActionRectangleContainer = new InkCanvas();
        public TextBlock LoopNumberTextBlock = new TextBlock();
        public Border LayoutRoot = new Border();
    }
    public class NumberControl : UserControl
    {
        public NumberControl(string name, int number) { }
        public int GetNumber() { return 0; }
        public string GetName() { return null; }
        public void ChangeName() { }
        public delegate void NameChangedEventHandler(object sender, NameChangedEventArgs e);
        public event NameChangedEventHandler NameChangedEvent;
        public class NameChangedEventArgs : EventArgs { public string Name; public string OldName; }
    }
}
