/*
 * Each frame, when a local user exists, steps one static boat engine shared by all instances by
 * the frame time, using that user's displayed state and setup.
 */
using UnityEngine;

using AlvaRen.Common;
using AlvaRen.Common.Config;

public class TestBoat : MonoBehaviour
{
	static BoatEngine engine = new BoatEngine();
	
	void Update ()
	{
		if (Singleton<UsersManager>.Instance.LocalUser != null)
		{
			BoatState state = Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState;
			BoatConfig cfg = Singleton<UsersManager>.Instance.LocalUser.BoatData.Setup;
			engine.Run(Time.deltaTime, ref state, cfg);
		}
	}
}
