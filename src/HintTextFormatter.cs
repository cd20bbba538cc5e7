/// <summary>
/// Fills a hint's dialogue template ({0}...) with what the hint's query found, such as the name of
/// a room or a mill. GetTextKey names the fact it reads; analytics report it.
/// </summary>
public interface HintTextFormatter
{
	string GetTextKey();

	string Format(string template);
}
