/*
 * Runs a callback after a delay through a coroutine on this component, and instantiates a
 * GameObject loaded from Resources, giving null if the asset isn't a GameObject.
 */
using System;
using System.Collections;
using UnityEngine;

public class CoroutineProxy : MonoBehaviour
{
    public void DelayedCall(Action callback, float delayS = 0.01f)
    {
        if (callback == null)
            return;
        
        // Zero or negative delays call the callback right away, without a coroutine.
        if (delayS <= 0)
        {
            callback();
            return;
        }

        StartCoroutine(_DelayedCall(callback, delayS));
    }

    public GameObject InstantiateGameObject(string resourcesPath)
    {
        return UnityEngine.Object.Instantiate(Resources.Load(resourcesPath)) as GameObject;
    }

    private IEnumerator _DelayedCall(Action callback,float delayS)
    {
        yield return new WaitForSeconds(delayS);
        
        callback();
    }
}
