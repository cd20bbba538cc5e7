/// <summary>
/// A room's score from the decorations in it: the total deco points, the star rating they give
/// (RoomStaticData.GetStarRatingFromTotalDecoPoint, 0..5 with fractions) and the style points per
/// DecoStaticData.StyleCategory (index 0 = no style).
/// </summary>
public struct RoomScoreInfo
{
	public float starRating;
	public int totalPoint;
	public int[] styleCounts;
}
