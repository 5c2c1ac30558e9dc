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
    public class PositionEditControl : UserControl
    {
        public void open(HidStream stream, double[] absPose, bool isSet, double[] proof, int speed, int delay, int musicState, int musicNumber) { }
        public void open(double[] absPose, double[] proof, int speed, int delay, int musicState, int musicNumber) { }
        public void openFreeMode(HidStream stream, double[] absPose, double[] proof) { }
        public void close() { }
        public delegate void ExitEventHandler(object sender, ExitEventArgs e);
        public event ExitEventHandler ExitEvent;
        public class ExitEventArgs : EventArgs { public int Type; public double[] Positions; public int Speed, Delay, MusicState, MusicNumber; }
    }
    public class InstructPosWindow : Window
    {
        public InstructPosWindow(int instructNo, int modeCode, int musicNumber, int musicState, int delay) { }
        public InstructPosWindow(int modeCode) { }
        public bool Is_Canceled = true;
        public int Instruct_Pos_Number, Music_Bit, Music_State, Delay;
    }
    public class PrimalPositionEditWindow : Window
    {
        public PrimalPositionEditWindow(HidStream stream, double[] pose, bool isSet, double[] proof, int a, int b) { }
        public PrimalPositionEditWindow(HidStream stream, double[] walkPose, double[] proof) { }
        public bool IsError;
        public double[] Downloaded_Primal_Positions;
    }
    public class PrimalJeepPositionEditWindow : Window
    {
        public PrimalJeepPositionEditWindow(HidStream stream, double[] pose, bool isSet, double[] proof, int a, int b) { }
        public bool IsError;
        public double[] Downloaded_Primal_Positions;
    }
    public class ClearPosWindow : Window { public ClearPosWindow(HidStream stream) { } }
    public class DownloadWindow : Window { public DownloadWindow(HidStream stream, double[] proof, FlowChartContent.PosData[] datas, SortedDictionary<int, string> names, DateTime firmwareDate) { } }
    public class UploadPositionWindow : Window
    {
        public UploadPositionWindow(HidStream stream, SortedDictionary<int, string> names) { }
        public bool Is_Successed;
        public SortedDictionary<int, string> NameDict;
        public FlowChartContent.PosData[] Up_Load_Datas;
    }
    public static class shrFileIO
    {
        public static FlowChartContent.PosData[] SHRFileLoader(string path, out SortedDictionary<int, string> names) { names = null; return null; }
        public static void SHRFileSaver(FlowChartContent.PosData[] datas, string path, double[] proof, SortedDictionary<int, string> names) { }
    }
}
