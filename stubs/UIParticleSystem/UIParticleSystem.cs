// Stand-in for UIParticleSystem (global namespace), a community script that draws a particle system inside a
// uGUI canvas. Particles are not drawn here, so playing, stopping and clearing change nothing the game sees.
using UnityEngine.UI;

public class UIParticleSystem : Graphic
{
	public void Play()
	{
	}

	public void Stop()
	{
	}

	public void Clear()
	{
	}
}
