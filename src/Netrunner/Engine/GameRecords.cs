/*
 * Pairs a text record with its source card instance, and issues increasing integer ids whose
 * counter a copy can carry on.
 */
namespace Netrunner.Engine
{
	public class Record
	{
		public string mRecord;
		public CardInstance mSource;
		
		public Record(string record, CardInstance source)
		{
			mRecord = record;
			mSource = source;
		}
	}

	public class IdGenerator
	{
		public int GetNextId()
		{
			// Pre-increment from the default zero makes the first id 1.
			return ++mNextID;
		}
		
		public IdGenerator()
		{
		}

		public IdGenerator(IdGenerator original)
		{
			// Original and copy then count on separately, so both can hand out the same ids.
			mNextID = original.mNextID;
		}
		
		// data
		private int mNextID;
	}
}
