/*
 * Base scene controller; Intro and Outro report completion through listener actions.
 */
using System;
using UnityEngine;

public abstract class SceneController : MonoBehaviour
{
    public Action introListeners;
    public Action outroListeners;

    public abstract void Intro();
    public abstract void Outro();
}
