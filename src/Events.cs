/*
 * Declares concrete UnityEvent subclasses that carry a string, a float, two ints, or a
 * FullScreenMode.
 */
using UnityEngine;
using UnityEngine.Events;

public class ChangeSceneEvent : UnityEvent<string> { }
public class VolumeChangeEvent : UnityEvent<float> { }
public class ChangeResolutionEvent : UnityEvent<int, int> { }
public class ChangeScreenModeEvent : UnityEvent<FullScreenMode> { }
