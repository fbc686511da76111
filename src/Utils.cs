/*
 * DelayBy is a coroutine body: once passed to StartCoroutine, it calls the action after the given
 * seconds of scaled game time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Utils
{
    public static IEnumerator DelayBy(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    public static string GetVersionQueryString()
    {
        return $"?version={Application.version}";
    }
}
