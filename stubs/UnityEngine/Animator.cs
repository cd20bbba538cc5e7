// Stand-in for UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController, AnimatorOverrideController and
// StateMachineBehaviour. Nothing plays: the animator keeps its current state and speed so the game can read them
// back; parameters are not kept.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		sealed class State
		{
			public int StateHash;
			public float NormalizedTime;
		}

		// Keyed by the animator itself, so a copy made by Instantiate starts fresh, as Unity's does.
		static readonly ConditionalWeakTable<Animator, State> s_States = new ConditionalWeakTable<Animator, State>();

		State state => s_States.GetValue(this, _ => new State());

		public float speed { get; set; } = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		/// <summary>True while the animator is enabled and its object active (Unity: bound to its objects).</summary>
		public bool isInitialized => isActiveAndEnabled;

		public static int StringToHash(string name)
		{
			unchecked
			{
				int hash = (int)2166136261;
				foreach (char c in name)
					hash = (hash ^ c) * 16777619;
				return hash;
			}
		}

		public void SetTrigger(string name) { }
		public void ResetTrigger(string name) { }
		public void SetBool(string name, bool value) { }
		public void SetInteger(string name, int value) { }

		public void Play(string stateName) => Play(StringToHash(stateName), -1, float.NegativeInfinity);
		public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			state.StateHash = stateNameHash;
			state.NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
			new AnimatorStateInfo(state.StateHash, state.NormalizedTime, 1f);
	}

	public struct AnimatorStateInfo
	{
		internal AnimatorStateInfo(int shortNameHash, float normalizedTime, float speed)
		{
			this.shortNameHash = shortNameHash;
			this.normalizedTime = normalizedTime;
			this.speed = speed;
		}

		public int shortNameHash { get; }
		public float normalizedTime { get; }
		/// <summary>The state's own playback speed (1 in the stand-in; the animator's speed is separate).</summary>
		public float speed { get; }
	}

	public class RuntimeAnimatorController : Object
	{
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}
