/// <summary>
/// Pairs and triples for the files that name Tuple without importing System (the engine's old
/// .NET profile had no System.Tuple).
/// </summary>
public class Tuple<T1, T2>
{
	public T1 Item1 { get; private set; }
	public T2 Item2 { get; private set; }

	public Tuple(T1 item1, T2 item2)
	{
		Item1 = item1;
		Item2 = item2;
	}
}

public class Tuple<T1, T2, T3>
{
	public T1 Item1 { get; private set; }
	public T2 Item2 { get; private set; }
	public T3 Item3 { get; private set; }

	public Tuple(T1 item1, T2 item2, T3 item3)
	{
		Item1 = item1;
		Item2 = item2;
		Item3 = item3;
	}
}
