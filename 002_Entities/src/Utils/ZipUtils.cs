/*
 * Packs every file under a directory into one gzip stream using its own record format rather than
 * a zip archive, and unpacks such data into a directory. Each record holds a four-byte name
 * length, the name as two-byte chars, a four-byte data length and the raw bytes, all in
 * BitConverter's machine byte order. Only file names are stored, so subfolders are flattened on
 * unpacking, and a later record with the same name replaces the earlier file. Unpacking reads
 * records until the data runs out and resolves each name inside the destination.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Utils {
	public class ZipUtils {
		public ZipUtils() {
		}

		public static byte[] CompressDirectory(string path) {
			var saveFiles = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
			using (MemoryStream ms = new MemoryStream()) {
				using (GZipStream zipStream = new GZipStream(ms, CompressionMode.Compress)) {
					foreach (var file in saveFiles) { CompressFile(file, zipStream); }
				}
				// The gzip stream is already disposed here, which writes its final block. ToArray
				// still works on a closed MemoryStream.
				ms.Close();
				return ms.ToArray();
			}
		}

		public static void DecompressToDirectory(string compressedFilePath, string destinationDirectory) {
			using (FileStream compressedFileStream = new FileStream(compressedFilePath, FileMode.Open, FileAccess.Read, FileShare.None)) 
				using(GZipStream zipStream = new GZipStream(compressedFileStream, CompressionMode.Decompress, true))
					while (DecompressFile(destinationDirectory, zipStream)) { }
		}

		public static void DecompressToDirectory(byte[] compressedData, string destinationDirectory) {
			using (var ms = new MemoryStream(compressedData))
				using(GZipStream zipStream = new GZipStream(ms, CompressionMode.Decompress, true))
					while (DecompressFile(destinationDirectory, zipStream)) { }
		}

		static void CompressFile(string path, GZipStream zipStream) {
			// The length counts chars, not bytes; a five-char name takes 4 + 10 bytes.
			var nameChars = new FileInfo(path).Name.ToCharArray();
			zipStream.Write(BitConverter.GetBytes(nameChars.Length), 0, 4);
			foreach (var nameChar in nameChars) { zipStream.Write(BitConverter.GetBytes(nameChar), 0, 2); }

			byte[] data = File.ReadAllBytes(path);
			zipStream.Write(BitConverter.GetBytes(data.Length), 0, 4);
			zipStream.Write(data, 0, data.Length);
		}

		static bool DecompressFile(string destinationPath, GZipStream zipStream) {
			byte[] intBytes = new byte[4];
			var nBytes = ReadFully(zipStream, intBytes, 0, 4);
			// Fewer than four bytes left marks the normal end of the record sequence.
			if (nBytes < 4) return false; // end of file

			var nameLength = BitConverter.ToInt32(intBytes, 0);
			if (nameLength < 0) throw new InvalidDataException("Invalid file name length in archive.");
			var charBytes = new byte[2];
			var name = new StringBuilder();
			for (int i = 0; i < nameLength; ++i) {
				ReadFully(zipStream, charBytes, 0, 2);
				name.Append(BitConverter.ToChar(charBytes, 0));
			}
			var filename = name.ToString();

			intBytes = new byte[4];
			ReadFully(zipStream, intBytes, 0, 4);
			int dataLength = BitConverter.ToInt32(intBytes, 0);
			if (dataLength < 0) throw new InvalidDataException("Invalid file length in archive.");

			var data = new byte[dataLength];
			ReadFully(zipStream, data, 0, data.Length);

			var fullPath = ResolveEntryPath(destinationPath, filename);
			// Creates the destination on demand before the file is opened for writing.
			if (!Directory.Exists(destinationPath)) { Directory.CreateDirectory(destinationPath); }
			using (FileStream fileStream = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None)) {
				fileStream.Write(data, 0, dataLength);
			}
			return true;
		}

		/// <summary>
		/// Loops because Stream.Read may return fewer bytes than asked for. It returns the count
		/// actually read, which is below count only at the end of the stream.
		/// </summary>
		private static int ReadFully(Stream stream, byte[] buffer, int offset, int count) {
			var total = 0;
			while (total < count) {
				var read = stream.Read(buffer, offset + total, count - total);
				if (read <= 0) break;
				total += read;
			}
			return total;
		}

		private static string ResolveEntryPath(string destinationPath, string filename) {
			var basePath = Path.GetFullPath(string.IsNullOrEmpty(destinationPath) ? "." : destinationPath);
			// An empty destination resolves to the current directory. The trailing separator stops
			// a sibling such as /out2 from passing the prefix check for /out.
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
				basePath += Path.DirectorySeparatorChar;
			}
			var fullPath = Path.GetFullPath(Path.Combine(basePath, filename));
			// GetFullPath resolves .. segments, so a name like ../x under /tmp/out/ becomes /tmp/x
			// and is rejected. The ordinal check is case-sensitive.
			if (!fullPath.StartsWith(basePath, StringComparison.Ordinal)) {
				throw new InvalidDataException("Archive entry '" + filename + "' is outside the destination directory.");
			}
			return fullPath;
		}
	}
}
