using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Ink;
using Microsoft.Win32;


using HidSharp;



namespace WPFPriviRel
{
    /// <summary>
    /// FlowChartContent.xaml 的互動邏輯
    /// </summary>
    public partial class FlowChartContent : Window
    {
        private static Boolean isWorking = true;
        private static Boolean Is_Connected = false;
        /// <summary>
        /// Static, so all windows of this class share the same buffer.
        /// </summary>
        private static double[] Data = new double[100];
        private static double[] Default_Positions = new double[24];
        private static double[] Default_JeepPositions = new double[24];
        private static double[] Default_WalkPositions = new double[24];

        /// <summary>
        /// Links two chart items; Parent and Child are plain objects, so callers must cast them
        /// back to the actual item type.
        /// </summary>
        public struct Connector
        {
            public Object Parent;
            public Object Child;
            public System.Windows.Ink.Stroke ConnectorStroke;
            public int ConnectionType;
            public int ConnectionNumber;
        }

        /// <summary>
        /// One flowchart node; Music_State decides whether playback continues, plays a cue, or
        /// treats this node as the last one.
        /// </summary>
        public struct PosData
        {
            public int number;  //ChartPosition in the Chart
            public string Name; //Name of the position, this is optional!
            /// <summary>
            /// Holds one entry per motor; its length is not fixed here, so it is null
            /// until assigned.
            /// </summary>
            public int[] Pos;   //Goal position for all motors
            public int Speed;   //Duration to execute the current position
            public int Delay;   //Period of staying in the position (unit: ms)

            public int Loop_Time; //Loop_time will stop counting when Loop_Flag changes to False
            public Boolean Is_Loop_Start;//True for starting a loop
            public Boolean Is_Loop_End;   //True for finishing a loop    
            public int Music_State;   //0: Do not play music, 1:Play, 2:This is the end of the flowchart 
            public int Music_Number;
        }
    }
}
