/*
 * Drives the magic grabber's visuals. While enabled, it plays a looping sound attached to this
 * transform. It switches between a default and a selected state, each showing one of two particle
 * objects and fading the light to its colour and intensity (5 default, 8 selected). isSelected
 * survives a disable, so OnEnable restores the last state.
 */
using System.Collections;
using UnityEngine;

public class MagicEffectsSwitcher:MonoBehaviour
{
    [SerializeField] private GameObject defaultParticle;
    [SerializeField] private GameObject selectedParticle;
    [SerializeField] private Light light;
    [SerializeField] private Color defaultLightColor;
    [SerializeField] private Color selectedLightColor;

    private int magicSoundId;
    private bool isSelected;

    private void OnEnable()
    {
        // The returned id is kept so OnDisable can stop this particular loop.
        magicSoundId = Singleton<SoundManager>.Instance.StartSound(SoundType.MagicGrabberLoop, true, transform);

        SetSelectedState(isSelected);
    }

    private void OnDisable()
    {
        // If the SoundManager instance is null, the stop call is skipped.
        if (Singleton<SoundManager>.Instance == null)
        {
            return;
        }

        Singleton<SoundManager>.Instance.StopSound(magicSoundId);
    }

    public void SwitchToDefaultState()
    {
        SetSelectedState(false);
    }

    public void SwitchToSelectedState()
    {
        SetSelectedState(true);
    }

    private void SetSelectedState(bool isSelected)
    {
        this.isSelected = isSelected;

        defaultParticle.SetActive(!isSelected);
        selectedParticle.SetActive(isSelected);

        // Any fade still running is stopped, so two fades never write the light at once.
        StopAllCoroutines();

        if (isSelected)
        {
            SetLightSettings(selectedLightColor, 8f);
        }
        else
        {
            SetLightSettings(defaultLightColor, 5f);
        }
    }

    private void SetLightSettings(Color color, float intensity)
    {
        // A coroutine cannot start on an inactive object, so in that case the values are set at
        // once.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ChangeLightSettings(color, intensity));
        }
        else
        {
            light.color = color;
            light.intensity = intensity;
        }
    }

    private IEnumerator ChangeLightSettings(Color color, float intensity)
    {
        Color startColor = light.color;
        float startIntensity = light.intensity;
        float time = 0;
        float totalTime = 0.5f;

        // Color.Lerp and Mathf.Lerp clamp t to 1, so the final step, where time passes 0.5, lands
        // exactly on the target values.
        while (time < totalTime)
        {
            time += Time.deltaTime;
            float t = time / totalTime;
            light.color = Color.Lerp(startColor, color, t);
            light.intensity = Mathf.Lerp(startIntensity, intensity, t);
            yield return new WaitForEndOfFrame();
        }
    }

}
