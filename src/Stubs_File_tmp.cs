using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using HidSharp;

namespace WPFPriviRel
{
    public static class shrFileIO
    {
        public static FlowChartContent.PosData[] SHRFileLoader(string path, out SortedDictionary<int, string> names) { names = null; return null; }
        public static void SHRFileSaver(FlowChartContent.PosData[] datas, string path, double[] proof, SortedDictionary<int, string> names) { }
    }
}
