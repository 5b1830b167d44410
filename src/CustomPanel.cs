/*
 * Each panel holds a serialized PanelType and passes it to GlobalCalls.Instance.CallRotateToPanel
 * when opening; closing passes PanelType.Settings instead.
 */
using UnityEngine;
using UnityEngine.Events;

public class CustomPanel : MonoBehaviour
{
    [SerializeField]
    protected PanelType type;
    
    public PanelType Type { get { return type; } }
    
    /// <summary>
    /// Overrides should call base.Start so the panel still begins inactive.
    /// </summary>
    protected virtual void Start()
    {
        gameObject.SetActive(false);
    }
    
    public virtual void OpenPanel()
    {
        GlobalCalls.Instance.CallRotateToPanel(type);
    }
    
    public virtual void AfterOpen()
    {
    }
    
    public virtual void ClosePanel()
    {
        GlobalCalls.Instance.CallRotateToPanel(PanelType.Settings);
    }
}
