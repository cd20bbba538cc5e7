/*
 * Wraps a DecoData dictionary keyed by int in one cloud-serialized field.
 */
using System.Collections.Generic;

public class DecoDataProxy
{
	[Persister.CloudSerialized] public Dictionary<int, DecoData> proxy = new Dictionary<int, DecoData>();

	public DecoDataProxy() { }

	public DecoDataProxy(Dictionary<int, DecoData> data) { proxy = data; }
}
