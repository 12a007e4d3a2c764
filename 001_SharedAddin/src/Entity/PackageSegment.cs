/*
 * Reusable segment buffer for a PackageFile: UpdateInfo tags the data with an ID, size and file,
 * and Initialize clears those tags.
 */
namespace SharedAddin.Entity
{
	internal sealed class PackageSegment
	{
		public PackageFile File { get; set; }
		public int Size { get; set; }
		public long ID { get; set; }
		public byte[] Data { get; set; }

		public PackageSegment(int pSegmentSize)
		{
			this.Data = new byte[pSegmentSize];
		}

		public void UpdateInfo(long pIdentifier, int pSize, PackageFile pFile)
		{
			ID = pIdentifier;
			Size = pSize;
			File = pFile;
		}

		public void Initialize()
		{
			ID = 0;
			Size = 0;
			File = null;
			Data.Initialize();
		}
	}
}
