namespace WPFPriviRel
{
    /// <summary>
    /// What a Connector joins: the source item first, the sink item second.
    /// </summary>
    public enum ConnectionType
    {
        PosItemSourceToPosItemSink = 1,
        PosItemSourceToLoopItemSink = 2,
        LoopItemSourceToLoopItemSink = 3,
        LoopItemSourceToPosItemSink = 4
    }

    /// <summary>
    /// The same codes as ConnectionType, as plain ints for Connector.ConnectionType.
    /// </summary>
    public static class ConnectorType
    {
        public const int NORMAL = 1;
        public const int NORMAL_TO_LOOP = 2;
        public const int Loop_TO_Loop = 3;
        public const int Loop_TO_NORMAL = 4;
    }

    /// <summary>
    /// What MoveTarget holds while a drag runs: a workspace block, a loop, or a block taken out of a loop.
    /// </summary>
    public enum MoveItemType
    {
        NoItem = 0,
        InItem = 1,
        LoopItem = 2,
        OutItem = 3
    }

    /// <summary>
    /// 机器人模式 (Mode_Code).
    /// </summary>
    public enum RunModes
    {
        X4 = 1
    }

    /// <summary>
    /// Index of an item on the workspace menu that the multi-selection enables.
    /// </summary>
    public enum ContextMenuMultiItems
    {
        ClearConnection = 5
    }
}
