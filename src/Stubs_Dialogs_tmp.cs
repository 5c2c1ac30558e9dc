using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using HidSharp;

namespace WPFPriviRel
{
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
}
