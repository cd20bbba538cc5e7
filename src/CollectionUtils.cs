using System.Collections.Generic;
using CollectionExtensions;

public static class CollectionUtils
{
	/// <summary>
	/// Reads numbered (id, quantity) column pairs from a table row: prefix1 with prefix1+qtySuffix,
	/// prefix2 ..., from firstIndex on, stopping at the first missing or zero id.
	/// </summary>
	public static IEnumerable<Tuple<int, int>> GetQtyPairsFromRecord(Dictionary<string, object> record, string prefix, int firstIndex, string qtySuffix)
	{
		var pairs = new List<Tuple<int, int>>();
		for (int i = firstIndex; ; ++i)
		{
			int id = record.GetAs(prefix + i, 0);
			if (0 == id)
			{
				break;
			}
			pairs.Add(new Tuple<int, int>(id, record.GetAs(prefix + i + qtySuffix, 0)));
		}
		return pairs;
	}
}
