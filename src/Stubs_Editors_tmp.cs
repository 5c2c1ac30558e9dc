using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using HidSharp;

namespace WPFPriviRel
{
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
}
