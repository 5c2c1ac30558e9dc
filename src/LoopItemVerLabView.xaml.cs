/*
 * Holds one loop block's state: its two connectors, connection flags, a repeat count shown in
 * LoopNumberTextBlock, and room for 100 action blocks inside it; the parameterless constructor
 * starts the count at 1.
 */
using System.Windows.Controls;

namespace WPFPriviRel
{
    /// <summary>
    /// One loop block (240 x 200, grows with its blocks) of a chart.
    /// </summary>
    public partial class LoopItemVerLabView : UserControl
    {
        #region Fields
        public FlowChartContent.Connector _connect_from, _connect_to;
        public int Item_Content, Loop_Number;
        /// <summary>
        /// All 100 slots start null until filled.
        /// </summary>
        public ActionRectangle[] PosesinLoop = new ActionRectangle[100];
        public bool Item_Connected, Item_Be_Connected, Loop_Seted;
        #endregion

        public LoopItemVerLabView() : this(1)
        {
        }

        public LoopItemVerLabView(int loopTime)
        {
            InitializeComponent();
            // Loop_Number is a plain field, so changing it later does not update the shown text.
            Loop_Number = loopTime;
            LoopNumberTextBlock.Text = loopTime.ToString();
        }
    }
}
