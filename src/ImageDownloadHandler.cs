/*
 * Unity calls ReceiveData for each chunk, which appends it at the running count that GetLength
 * later reports beside the announced size.
 */
using System;
using UnityEngine.Networking;

public class ImageDownloadHandler : DownloadHandlerScript
{
	private int headerLength;

	private int actualLength;

	private byte[] rawImageBuffer;

	public ImageDownloadHandler(byte[] destination)
	{
		rawImageBuffer = destination;
	}

	public ImageDownloadHandler(byte[] buffer, byte[] destination)
		: base(buffer)
	{
		rawImageBuffer = destination;
	}

	protected override byte[] GetData()
	{
		// Bytes live only in the caller's array.
		return null;
	}

	protected override bool ReceiveData(byte[] data, int dataLength)
	{
		if (data == null || dataLength < 1)
		{
			return false;
		}
		int val = actualLength + dataLength;
		// Example: 130000 bytes stored plus a 2000-byte chunk makes 132000, over 131072, so
		// returning false aborts the request.
		if (val > Const.ImageSize)
		{
			return false;
		}
		// actualLength is also the write offset, so chunks land back to back.
		Array.Copy(data, 0, rawImageBuffer, actualLength, dataLength);
		actualLength = val;
		return true;
	}

	protected override void CompleteContent()
	{
	}

	protected override void ReceiveContentLength(int contentLength)
	{
		headerLength = contentLength;
	}

	public int GetLength()
	{
		return actualLength;
	}

	public int GetHeaderLength()
	{
		return headerLength;
	}
}
