/*
 * Unity calls ReceiveData for each chunk of an event file, which collects it. CompleteContent
 * then replaces the caller's list with the whole file, inflated first when it is gzip data, so a
 * request that fails leaves the list untouched and GetInflatedLength stays 0 until the end.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Networking;

public class EventDownloadHandler : DownloadHandlerScript
{
	private MemoryStream receivedBytes = new MemoryStream();

	private List<byte> eventContents;

	private int inflatedLength;

	public EventDownloadHandler(byte[] preallocatedBuffer, List<byte> destination)
		: base(preallocatedBuffer)
	{
		eventContents = destination;
	}

	protected override bool ReceiveData(byte[] data, int dataLength)
	{
		if (data == null || dataLength < 1)
		{
			return false;
		}
		receivedBytes.Write(data, 0, dataLength);
		return true;
	}

	protected override void CompleteContent()
	{
		byte[] bytes = receivedBytes.ToArray();
		// Gzip data starts with the magic bytes 31, 139.
		if (bytes.Length >= 2 && bytes[0] == GZipConstants.ID1 && bytes[1] == GZipConstants.ID2)
		{
			using (var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
			using (var inflated = new MemoryStream())
			{
				gzip.CopyTo(inflated);
				bytes = inflated.ToArray();
			}
		}
		eventContents.Clear();
		eventContents.AddRange(bytes);
		inflatedLength = bytes.Length;
	}

	public int GetInflatedLength()
	{
		return inflatedLength;
	}
}
