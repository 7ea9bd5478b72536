/*
 * Adds policy around an inner compression service. Strings are compressed only when configuration
 * enables it, they are large enough, and the result is actually shorter. Kept results are prefixed
 * with a text tag so Decompress can tell compressed text from plain text. Byte arrays follow only
 * the configuration switch and carry no tag, so their decompression always runs.
 */
using System;
using System.IO.Compression;
using System.Text;

namespace Torrovio.Shared.Remoting.Services
{
	public class RemotingCompressionService : IRemotingCompressionService, ICompressionService
	{
		private readonly IRemotingConfigurationService mRemotingConfigService;
		private readonly ICompressionService mCompressionService;

		/// <summary>
		/// Measured in UTF-16 bytes, two per char: a 500-char string is 1000 bytes and stays plain,
		/// while 501 chars is compressed.
		/// </summary>
		private const int MIN_DATA_THRESHOLD = 1000;
		/// <summary>
		/// Decompress treats any string that starts with this marker as compressed.
		/// </summary>
		private const string COMPRESSION_TAG = "|compressed|";

		public RemotingCompressionService(IRemotingConfigurationService compressionConfigurationService, ICompressionService compressionService)
		{
			mRemotingConfigService = compressionConfigurationService;
			mCompressionService = compressionService;
		}

		public string Compress(string data, CompressionLevel compressionLevel = CompressionLevel.Fastest)
		{
			// Always tags, so output of this overload round-trips through Decompress(string).
			Compress(data, out string compressedValue, /*addTag*/ true, compressionLevel);
			return compressedValue;
		}

		/// <summary>
		/// Compress a string. Does not compress the input if the compressed value is larger or if the compression
		/// setting is turned off.
		/// NOTE: addTag - Should be true within the Remoting infrastructure and comes into play when utilzing the stream and pipe channels.
		/// </summary>
		public bool Compress(string data, out string compressedValue, bool addTag = true, CompressionLevel compressionLevel = CompressionLevel.Fastest)
		{
			if (string.IsNullOrWhiteSpace(data))
			{
				compressedValue = data;
				return false;
			}

			// If config is turned off, or we are under the threshold.
			if (!mRemotingConfigService.CompressionEnabled
				|| Encoding.Unicode.GetByteCount(data) <= MIN_DATA_THRESHOLD)
			{
				// The false result tells the caller the value was left unchanged.
				compressedValue = data;
				return false;
			}

			if (!addTag)
			{
				compressedValue = mCompressionService.Compress(data, compressionLevel);
			}
			else
			{
				compressedValue = COMPRESSION_TAG + mCompressionService.Compress(data, compressionLevel);
			}

			// The length includes the 12-char tag, so compression is kept only if it shrinks the
			// text by more than the tag adds.
			if (compressedValue.Length >= data.Length)
			{
				compressedValue = data;
				return false;
			}

			return true;
		}

		public byte[] Compress(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			// Unlike strings, bytes have no size threshold or length check here.
			if (!mRemotingConfigService.CompressionEnabled)
			{
				return data;
			}

			return mCompressionService.Compress(data);
		}

		/// <summary>
		/// Decompress a string if it is in the proper format
		/// NOTE: Should be called within the Remoting infrastructure and comes into play when utilzing the stream and pipe channels.
		/// Generally the specific implementation of RemoteCallProcessor should be called which will override this function.
		/// </summary>
		public string Decompress(string data)
		{
			if (string.IsNullOrWhiteSpace(data))
			{
				return data;
			}

			// Untagged text is returned as is, so strings that were below the threshold pass
			// straight through.
			if (!data.StartsWith(COMPRESSION_TAG))
			{
				return data;
			}

			string dataWithoutTag = data.Remove(0, COMPRESSION_TAG.Length);
			return mCompressionService.Decompress(dataWithoutTag);
		}

		/// <summary>
		/// Directly decompress a string without checking for or removing compression tags.
		/// NOTE: Should NOT be called within the Remoting infrastructure.
		/// Generally the specific implementation of CompressionService should be used.
		/// </summary>
		public string DecompressNoTag(string data)
		{
			if (string.IsNullOrWhiteSpace(data))
			{
				return data;
			}

			// Counterpart to Compress with addTag false, whose output carries no tag.
			return mCompressionService.Decompress(data);
		}

		public byte[] Decompress(byte[] data)
		{
			if (data == null)
			{
				// Null in gives null out, unlike Compress(byte[]), which throws on null.
				return null;
			}

			return mCompressionService.Decompress(data);
		}
	}
}
