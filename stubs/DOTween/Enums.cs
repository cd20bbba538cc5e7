// Stand-in for DOTween (Demigiant, DG.Tweening 1.1.x): the enums the game uses (only the values it names,
// plus LoopType.Restart, the default loop type).
namespace DG.Tweening
{
	public enum Ease
	{
		Linear,
		InSine,
		InOutSine,
		OutQuad,
		InCubic,
		OutCubic,
		OutCirc,
		OutElastic,
		InBack,
		OutBack,
		InOutBack
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public enum LogBehaviour
	{
		ErrorsOnly
	}
}
