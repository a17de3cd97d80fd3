/// <summary>
/// Node and container types for decoding trees: inner nodes branch Left on bit 0 and Right on bit
/// 1, and leaves hold Symbol; HuffmanTrees pairs the literal and distance roots.
/// </summary>
internal sealed class HuffmanNode {
    internal bool IsLeaf;
    internal ushort Symbol;
    internal HuffmanNode Left;
    internal HuffmanNode Right;
    public HuffmanNode() {
    }
}
internal sealed class HuffmanTrees {
    internal HuffmanNode LiteralTree;
    internal HuffmanNode DistanceTree;
    public HuffmanTrees() {
    }
}
internal struct CodeEntry {
    public int Length;
    public int Code;
}
