using System.Windows;

namespace WPFPriviRel
{
    /// <summary>
    /// App.xaml 的交互逻辑: starts FlowChartContent (StartupUri).
    /// </summary>
    public partial class App : Application
    {
    }
}
