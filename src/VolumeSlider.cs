/*
 * Shows the music volume on a slider. When FireEvent is called, it asks AudioManager to move the
 * volume one 0.1 step toward the slider's normalized value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class VolumeSlider : MonoBehaviour
{
    public Slider slider;
    private VolumeChangeEvent volumeChange = new VolumeChangeEvent();

    private void Awake()
    {
        slider.value = AudioManager.Instance.Source.volume * 10;
    }

    private void Start()
    {
        volumeChange.AddListener((float i) => 
        {
            AudioManager.Instance.ChangeVolume(slider.normalizedValue);
        });
    }

    public void FireEvent() 
    {
        volumeChange.Invoke(slider.normalizedValue);
    }
}
