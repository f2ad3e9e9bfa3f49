// Stand-in for the "brotli" native plugin: compresses and decompresses with .NET's System.IO.Compression Brotli; optional 4-byte little-endian uncompressed-size footer.
using System;
using System.Buffers;
using System.IO.Compression;

public static class brotli
{
	// theProgress[0] gets the size of the compressed stream (without footer); with theIncludeSize the
	// uncompressed length follows as a 4-byte little-endian footer.
	public static bool compressBuffer(byte[] inBuffer, ref byte[] outBuffer, int[] proc, bool includeSize = false, int quality = 9, int lgwin = 19, int mode = 0, int lgblock = 0)
	{
		if (inBuffer == null)
		{
			return false;
		}
		try
		{
			int aQuality = Math.Max(0, Math.Min(11, quality));
			int aWindow = Math.Max(10, Math.Min(24, lgwin));
			int aMaxLength = BrotliEncoder.GetMaxCompressedLength(inBuffer.Length);
			byte[] aCompressed = new byte[aMaxLength];
			int aWritten;
			if (!BrotliEncoder.TryCompress(inBuffer, aCompressed, out aWritten, aQuality, aWindow))
			{
				return false;
			}
			int aFooterLength = includeSize ? 4 : 0;
			byte[] aResult = new byte[aWritten + aFooterLength];
			Array.Copy(aCompressed, aResult, aWritten);
			if (includeSize)
			{
				int aSize = inBuffer.Length;
				aResult[aWritten] = (byte)aSize;
				aResult[aWritten + 1] = (byte)(aSize >> 8);
				aResult[aWritten + 2] = (byte)(aSize >> 16);
				aResult[aWritten + 3] = (byte)(aSize >> 24);
			}
			if (proc != null && proc.Length > 0)
			{
				proc[0] = aWritten;
			}
			outBuffer = aResult;
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	// With useFooter the last 4 bytes of inBuffer hold the uncompressed size (little-endian) and are not part of the stream.
	public static bool decompressBuffer(byte[] inBuffer, ref byte[] outBuffer, bool useFooter = false)
	{
		if (inBuffer == null || inBuffer.Length == 0)
		{
			return false;
		}
		int aStreamLength = inBuffer.Length;
		int anExpectedSize = -1;
		if (useFooter)
		{
			if (inBuffer.Length < 4)
			{
				return false;
			}
			aStreamLength = inBuffer.Length - 4;
			anExpectedSize = inBuffer[aStreamLength] | (inBuffer[aStreamLength + 1] << 8) | (inBuffer[aStreamLength + 2] << 16) | (inBuffer[aStreamLength + 3] << 24);
			if (anExpectedSize < 0)
			{
				return false;
			}
		}
		try
		{
			// the whole input must be one complete brotli stream, as the native decoder demands
			ReadOnlySpan<byte> anInput = new ReadOnlySpan<byte>(inBuffer, 0, aStreamLength);
			byte[] aBuffer = new byte[Math.Max(1024, anExpectedSize >= 0 ? Math.Min(anExpectedSize, 1 << 24) : aStreamLength * 4)];
			int aTotalWritten = 0;
			// BrotliDecoder is a mutable struct: keep it in a plain local, not a readonly using variable
			BrotliDecoder aDecoder = new BrotliDecoder();
			try
			{
				while (true)
				{
					OperationStatus aStatus = aDecoder.Decompress(anInput, new Span<byte>(aBuffer, aTotalWritten, aBuffer.Length - aTotalWritten), out int aConsumed, out int aWritten);
					anInput = anInput.Slice(aConsumed);
					aTotalWritten += aWritten;
					if (aStatus == OperationStatus.Done)
					{
						break;
					}
					if (aStatus == OperationStatus.DestinationTooSmall)
					{
						Array.Resize(ref aBuffer, aBuffer.Length * 2);
						continue;
					}
					return false;
				}
			}
			finally
			{
				aDecoder.Dispose();
			}
			if (anInput.Length != 0 || (anExpectedSize >= 0 && aTotalWritten != anExpectedSize))
			{
				return false;
			}
			Array.Resize(ref aBuffer, aTotalWritten);
			outBuffer = aBuffer;
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
