using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace WPFPriviRel
{
    /// <summary>
    /// One action block (96 x 54) of a chart.
    /// </summary>
    public partial class ActionRectangle : UserControl
    {
        #region Fields
        public double[] Position;
        public FlowChartContent.Connector _connect_from, _connect_to;
        public int Item_Speed, Item_Delay, Item_Music_State, Item_Music_Number, Item_Number, Item_Belonged;
        public bool _Is_Seted, Is_Special_Item, Item_Connected, Item_be_Connected, Is_In_Loop, Is_Start_Item, _Is_Loop_End;
        private int Item_Serial;
        #endregion

        public ActionRectangle()
        {
            InitializeComponent();
            Position = new double[24];

            // "maketostart": rounds both rectangles to the start look. Targets are set directly
            // so a bare Begin() works without a name scope, even before the block is in a tree.
            Storyboard Make_To_Start = new Storyboard();
            foreach (Rectangle Part in new Rectangle[] { rectangle, rectangle_Copy })
            {
                foreach (DependencyProperty Radius in new DependencyProperty[] { Rectangle.RadiusXProperty, Rectangle.RadiusYProperty })
                {
                    DoubleAnimation Round = new DoubleAnimation(40, new Duration(TimeSpan.FromSeconds(0.3)));
                    Storyboard.SetTarget(Round, Part);
                    Storyboard.SetTargetProperty(Round, new PropertyPath(Radius));
                    Make_To_Start.Children.Add(Round);
                }
            }
            Resources.Add("maketostart", Make_To_Start);
        }

        public ActionRectangle(int itemNumber) : this()
        {
            Item_Serial = itemNumber;
        }
    }
}
