/*
 * Base for components that show one child object per skin. SetPermanentSkin hides the current
 * skin's object, lets the subclass pick the new one through one of four abstract setters, and then
 * activates it. Each setter must assign CurrentSkinGameObject, because that object is activated
 * right after.
 */
using UnityEngine;

public abstract class SkinnableGameObjects : MonoBehaviour, ISkinnable
{
    public Skin CurrentSkin { get; private set; }
    protected GameObject CurrentSkinGameObject { get; set; }

    protected virtual void Awake()
    {
        CurrentSkin = Skin.Default;
    }

    public void SetPermanentSkin(Skin skin)
    {
        if (CurrentSkin != Skin.None && CurrentSkinGameObject != null)
            CurrentSkinGameObject.SetActive(false);

        CurrentSkin = skin;
        switch (skin)
        {
            // Any skin other than Flat, Holographic or Medieval, including Magic and None, uses
            // the default setter.
            default:
                SetDefaultSkin();
                break;
            case Skin.Flat:
                SetFlatSkin();
                break;
            case Skin.Holographic:
                SetHolographicSkin();
                break;
            case Skin.Medieval:
                SetMedievalSkin();
                break;
        }

        CurrentSkinGameObject.SetActive(true);
    }

    public virtual void SetMeshVisibility(bool value)
    {

    }

    protected abstract void SetDefaultSkin();
    protected abstract void SetFlatSkin();
    protected abstract void SetHolographicSkin();
    protected abstract void SetMedievalSkin();
}
