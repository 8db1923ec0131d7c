/// <summary>
/// Block kinds with DEFLATE's block-type codes: 0 stored, 1 fixed Huffman, 2 dynamic Huffman.
/// </summary>
internal enum BlockType
{
    Uncompressed = 0,
    Static = 1,
    Dynamic = 2,
}
