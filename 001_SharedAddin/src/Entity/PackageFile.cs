/*
 * Describes one file attached to a package and computes its SHA-1 digest as lowercase hex, either
 * in one pass over a stream or segment by segment. The file-info constructor chooses between the
 * attached file and a surrogate copy when the display name ends with the surrogate suffix.
 * HashFileBlock reads segments from a stream and feeds them to the incremental hash, finalizing
 * once the bytes read in that call reach Size. All hashing methods share one SHA-1 instance, so
 * InitializeHash should precede a new pass and passes on one file must not interleave.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing.Printing;
using SharedAddin.Log;
using SharedAddin.Services;
using System.Security.Cryptography;

namespace SharedAddin.Entity
{
	[Serializable()]
	public sealed class PackageFile
	{
		#region members

		/// <summary>
		/// Running SHA-1 state used by both hashing paths; it is excluded from serialization.
		/// </summary>
		[NonSerialized()]
		private readonly SHA1CryptoServiceProvider _sha;
		public static readonly string SurrogateSuffix = SurrogateAttachments.Suffix;

		#endregion

		#region properties

		public string ID { get; set; }
		public string Alias { get; set; }
		public string Name { get; set; }
		public string Path { get; set; }
		public string Digest { get; set; }
		public long Size { get; set; }
		public long StartingSegmentID { get; set; }
		public long DigestTimeout { get; set; }
		public int UploadAttempts { get; set; }
		public bool IsSurrogate { get; set; }
        public bool WasSurrogate { get; set; }
		public bool AbortUpload { get; set; }
		public bool UploadComplete { get; set; }
		public bool Uploaded { get; set; }
		public bool Valid { get; set; }
		public string[] PrivateDownloadURLs { get; set; }
		public string AnonymousDownloadURL { get; set; }
		public ServiceResult TransferResult { get; set; }

		#endregion

		#region constructors

		/// <summary>
		/// Only creates the hasher, so TransferResult stays null and Valid stays false.
		/// </summary>
		public PackageFile()
		{
			_sha = new SHA1CryptoServiceProvider();
		}

		/// <summary>
		/// Constructs a class to describe a file attached to a package.
		/// </summary>
		/// <param name="pFileInfo"></param>
		/// <param name="pDisplayName"></param>
		/// <param name="pAlias"></param>
		public PackageFile(FileInfo pFileInfo, string pDisplayName, string pAlias)
		{
			TransferResult = new ServiceResult();
			Valid = true;

			this.Alias = pAlias;

			// For a surrogate, Name, Size and Path come from the surrogate file rather than
			// pFileInfo.
			if (pDisplayName.EndsWith(SurrogateSuffix))
			{
				IsSurrogate = true;
				ProcessSurrogateFile(pFileInfo, pDisplayName);
			}
			else
			{
				IsSurrogate = false;
				this.Path = pFileInfo.FullName;
				this.Size = pFileInfo.Length;
				this.Name = pDisplayName;
			}
			_sha = new SHA1CryptoServiceProvider();
		}

		#endregion

		#region methods

		/// <summary>
		/// ComputeHash reads from the stream's current position to its end; on failure the error is
		/// logged and Digest keeps its previous value.
		/// </summary>
		public void ComputeNonIncrementalHash(FileStream pFileStream)
		{
			try
			{
				byte[] hash = _sha.ComputeHash(pFileStream);
				Digest = ToHexString(hash);
			}
			catch (Exception e)
			{
				Logger.Log.Error("Hashing file", e);
			}
		}

		/// <summary>
		/// Non-final blocks only update the hash state; the final block completes it and sets
		/// Digest.
		/// </summary>
		public void ComputeIncrementalHash(byte[] pRaw, int pLength, bool pFinalize)
		{
			try
			{
				if (pFinalize == false)
				{
					_sha.TransformBlock(pRaw, 0, pLength, null, 0);
				}
				else
				{
					_sha.TransformFinalBlock(pRaw, 0, pLength);
					Digest = ToHexString(_sha.Hash);
				}
			}
			catch (Exception e)
			{
				Logger.Log.Error("Incrementally hashing file", e);
			}
		}

		public void HashFileBlock(PackageFile pPackageFile, FileStream pStream, long pNumBytesToRead, int pSegmentSize)
		{
			try
			{
				// When Size is positive but no bytes are requested, nothing is hashed.
				if (pPackageFile.Size > 0 && pNumBytesToRead > 0)
				{
					HashFileBlockHelper(pPackageFile, pStream, pNumBytesToRead, pSegmentSize);
				}
				else if (pPackageFile.Size == 0)
				{
					ComputeNonIncrementalHash(pStream);
				}
			}
			catch (Exception e)
			{
				Logger.Log.Error("Hashing file block", e);
			}
		}

		private void HashFileBlockHelper(
			PackageFile pPackageFile,
			FileStream pStream,
			long pNumBytesToRead,
			int pSegmentSize)
		{
			int currentBytesRead = 0;
			long totalBytesRead = 0;
			byte[] data = new byte[pSegmentSize];

			// WaitOne(0) polls the exit signal without blocking, so reading stops as soon as the
			// application is exiting.
			while (pNumBytesToRead > 0 && Addin.ApplicationExiting.WaitOne(0, false) == false)
			{
				currentBytesRead = pStream.Read(data, 0, pSegmentSize);

				// If the stream ends early, the hash is never finalized and Digest is not set.
				if (currentBytesRead == 0)
				{
					return;
				}

				pNumBytesToRead -= currentBytesRead;
				totalBytesRead += currentBytesRead;

				// With Size 10 and segment size 4, reads of 4, 4 and 2 bytes give totals 4 and 8
				// (not final) and then 10 (final).
				if (totalBytesRead < pPackageFile.Size)
				{
					ComputeIncrementalHash(data, currentBytesRead, false);
				}
				else
				{
					ComputeIncrementalHash(data, currentBytesRead, true);
				}
			}
		}

		public void InitializeHash()
		{
			_sha.Initialize();
			Digest = String.Empty;
		}

		/// <summary>
		/// Private URLs are indexed per recipient; without them every recipient gets the anonymous
		/// URL.
		/// </summary>
		public string GetFileDownloadUrl(int pRecipientIndex)
		{
			if (PrivateDownloadURLs != null)
			{
				return PrivateDownloadURLs[pRecipientIndex];
			}
			else
			{
				return AnonymousDownloadURL;
			}
		}

		private void ProcessSurrogateFile(FileInfo pFileInfo, string pDisplayName)
		{
			string SurrogateAttachmentFullPath = SurrogateAttachments.GetSurrogatePath(pFileInfo);

			// A missing surrogate keeps the display name and marks the entry invalid, leaving Path
			// and Size unset.
			if (File.Exists(SurrogateAttachmentFullPath))
			{
				var f = new FileInfo(SurrogateAttachmentFullPath);
				this.Name = f.Name;
				this.Size = f.Length;
				this.Path = SurrogateAttachmentFullPath;
				this.Valid = true;
			}
			else
			{
				this.Name = pDisplayName;
				this.Valid = false;
			}
		}

		private string ToHexString(byte[] pRaw)
		{
			// Each byte becomes two hex digits, so a 20-byte SHA-1 hash gives 40 characters.
			var hex = new StringBuilder(pRaw.Length * 2);
			foreach (byte b in pRaw)
			{
				hex.AppendFormat("{0:x2}", b);
			}
			return hex.ToString();
		}

		#endregion
	}
}
