using System;
using System.Collections;
using UnityEngine;

public static class Utilities
{
    /// <summary>
    /// A coroutine that waits the given seconds, then runs the action.
    /// </summary>
    public static IEnumerator SetTimeout(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }
}
