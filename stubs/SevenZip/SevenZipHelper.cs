/*
 * Stands in for the LZMA SDK helper SevenZipHelper (namespace SevenZip.Compression.LZMA):
 * Decompress takes .lzma "alone" data (5 property bytes, 8-byte size, stream) and hands it on to
 * the system's liblzma (lzma_alone_decoder, lzma_code, lzma_end). Bad data throws
 * ApplicationException, as the SDK's data errors did.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SevenZip.Compression.LZMA
{
	public static class SevenZipHelper
	{
		const string Lib = "liblzma.so.5";
		const int LZMA_OK = 0, LZMA_STREAM_END = 1, LZMA_FINISH = 3;

		/// <summary>lzma_stream from lzma/base.h, all zero as LZMA_STREAM_INIT.</summary>
		[StructLayout(LayoutKind.Sequential)]
		struct LzmaStream
		{
			public IntPtr next_in;
			public UIntPtr avail_in;
			public ulong total_in;
			public IntPtr next_out;
			public UIntPtr avail_out;
			public ulong total_out;
			public IntPtr allocator, internal_state, reserved_ptr1, reserved_ptr2, reserved_ptr3, reserved_ptr4;
			public ulong reserved_int1, reserved_int2;
			public UIntPtr reserved_int3, reserved_int4;
			public int reserved_enum1, reserved_enum2;
		}

		[DllImport(Lib)] static extern int lzma_alone_decoder(ref LzmaStream strm, ulong memlimit);
		[DllImport(Lib)] static extern int lzma_code(ref LzmaStream strm, int action);
		[DllImport(Lib)] static extern void lzma_end(ref LzmaStream strm);

		public static unsafe byte[] Decompress(byte[] inputBytes)
		{
			LzmaStream strm = new LzmaStream();
			int ret = lzma_alone_decoder(ref strm, ulong.MaxValue);
			if (ret != LZMA_OK)
			{
				throw new ApplicationException("lzma_alone_decoder failed: " + ret);
			}
			MemoryStream output = new MemoryStream();
			byte[] buffer = new byte[65536];
			try
			{
				fixed (byte* input = inputBytes)
				fixed (byte* outBuf = buffer)
				{
					strm.next_in = (IntPtr)input;
					strm.avail_in = (UIntPtr)inputBytes.Length;
					do
					{
						strm.next_out = (IntPtr)outBuf;
						strm.avail_out = (UIntPtr)buffer.Length;
						ret = lzma_code(ref strm, LZMA_FINISH);
						output.Write(buffer, 0, buffer.Length - (int)strm.avail_out);
					}
					while (ret == LZMA_OK);
				}
			}
			finally
			{
				lzma_end(ref strm);
			}
			if (ret != LZMA_STREAM_END)
			{
				throw new ApplicationException("LZMA data error: " + ret);
			}
			return output.ToArray();
		}
	}
}
