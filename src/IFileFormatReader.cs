/// <summary>
/// Contract for a container-format reader: header and footer parsing, byte tracking, and
/// validation.
/// </summary>
internal interface IFileFormatReader
{
    bool ReadHeader(InputBuffer input);
    bool ReadFooter(InputBuffer input);
    void UpdateWithBytesRead(byte[] buffer, int offset, int bytesToCopy);
    void Validate();
}
