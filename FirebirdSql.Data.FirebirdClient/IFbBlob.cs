/*
 * Declares members for segment-wise blob access: creating or opening, getting and putting byte
 * segments, closing and cancelling.
 */
namespace FirebirdSql.Data.FirebirdClient
{
	public interface IFbBlob
	{
		#region Properties

		int SegmentSize { get; }

		bool EOF { get; }

		#endregion

		#region Methods

		void Create();

		void Open();

		byte[] GetSegment();

		void PutSegment(byte[] buffer);

		void Close();

		void Cancel();

		#endregion
	}
}
