/*
 * Deactivates each direct child of the object named Clouds while on and reactivates them when off.
 * Nothing happens if no such object is found.
 */
namespace AlvaRen
{
    using UnityEngine;

    public class DebugDisableClouds : DebugOption
    {
        protected override void OnSwitch(bool on)
        {
            base.OnSwitch(on);

            var gameObj = GameObject.Find("Clouds");
            if (gameObj) 
            {
                for (int i = 0; i < gameObj.transform.childCount; i++) 
                {
                    gameObj.transform.GetChild (i).gameObject.SetActive (!on);
                }
            }
        }
    }
}
