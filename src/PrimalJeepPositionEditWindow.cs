using HidSharp;

namespace WPFPriviRel
{
    /// <summary>
    /// The pose window for the jeep table (1).
    /// </summary>
    public class PrimalJeepPositionEditWindow : PrimalPositionEditWindow
    {
        public PrimalJeepPositionEditWindow(HidStream stream, double[] pose, bool isSet, double[] proof, int a, int b)
            : base(stream, pose, 1, "Jeep pose")
        {
        }
    }
}
