/// <summary>
/// Which way the tutorial hand pointer faces: fixed left or right, or Auto to face towards the
/// middle of the screen.
/// </summary>
public enum FlipDir
{
	Left,
	Right,
	Auto,
}
