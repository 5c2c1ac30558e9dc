namespace WPFPriviRel
{
    /// <summary>
    /// What a Connector joins: the source item first, the sink item second. Connector.ConnectionType
    /// holds it as an int.
    /// </summary>
    public enum ConnectionType
    {
        PosItemSourceToPosItemSink = 1,
        PosItemSourceToLoopItemSink = 2,
        LoopItemSourceToLoopItemSink = 3,
        LoopItemSourceToPosItemSink = 4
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
