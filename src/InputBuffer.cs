// The gzip reader input that IFileFormatReader names; GZipStream does the reading here, so it has no members.
internal class InputBuffer
{
}
