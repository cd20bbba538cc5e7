// Stand-in for DOTween (Demigiant, DG.Tweening 1.1.x): the callback and getter/setter delegate types.
namespace DG.Tweening
{
	public delegate void TweenCallback();
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}
