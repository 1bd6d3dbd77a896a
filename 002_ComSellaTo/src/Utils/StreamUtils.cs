/*
 * Reads a stream to its end in fixed-size chunks, either writing each chunk to another stream or
 * handing it to a callback. ToString builds on the callback form to decode a whole stream into
 * text. A caller-supplied buffer is reused for every read, and a null one is replaced with a fresh
 * 128 KB buffer.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Linq;

namespace Com.SellaTo.Utils {
	public static class StreamUtils {
		const int STREAM_BUFFER_SIZE = 128 * 1024; // 128k

		public static void CopyStream(Stream source, Stream target) {
			CopyStream(source, target, new byte[STREAM_BUFFER_SIZE]);
		}

		/// <summary>
		/// Copies from the current position until Read returns 0. Neither stream is rewound,
		/// flushed or closed.
		/// </summary>
		public static void CopyStream(Stream source, Stream target, byte[] buffer) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}

			if (target == null) {
				throw new ArgumentNullException("target");
			}

			if (buffer == null) {
				buffer = new byte[STREAM_BUFFER_SIZE];
			}

			int bufferLength = buffer.Length;

			int bytesRead = 0;

			while ((bytesRead = source.Read(buffer, 0, bufferLength)) > 0) {
				target.Write(buffer, 0, bytesRead);
			}
		}

		public delegate void PassByteArrayIntRetVoid(byte[] b, int i);

		public static void DoStreamWork(Stream source, PassByteArrayIntRetVoid method) {
			DoStreamWork(source, null, method);
		}

		/// <summary>
		/// The callback gets the same buffer every time. Only the first i bytes are valid, and the
		/// contents are overwritten by the next read, so a callback that keeps data must copy it.
		/// </summary>
		public static void DoStreamWork(Stream source, byte[] buffer, PassByteArrayIntRetVoid method) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}

			if (method == null) {
				throw new ArgumentNullException("method");
			}

			if (buffer == null) {
				buffer = new byte[STREAM_BUFFER_SIZE];
			}

			int bufferLength = buffer.Length;

			int bytesRead = 0;

			while ((bytesRead = source.Read(buffer, 0, bufferLength)) > 0) {
				method(buffer, bytesRead);
			}
		}

		/// <summary>
		/// Called as stream.ToString(enc), because Stream has no ToString overload taking an
		/// Encoding. The text is decoded from the stream's current position to its end.
		/// </summary>
		public static string ToString(this Stream source, Encoding enc) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}

			var sb = new StringBuilder();
			// One decoder for all chunks keeps a multi-byte character split across two reads whole.
			var decoder = enc.GetDecoder();

			DoStreamWork(source, (buffer, bytesRead) => {
				var chars = new char[decoder.GetCharCount(buffer, 0, bytesRead)];
				decoder.GetChars(buffer, 0, bytesRead, chars, 0);
				sb.Append(chars);
			});

			return sb.ToString();
		}
	}
}
