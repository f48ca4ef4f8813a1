/*
 * A base for panels bound to a data object. SetData shows the window only for non-null data, and
 * subclasses override the virtual hooks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DataBinded : MonoBehaviour
{
    public virtual void SetData(object data) => ShowDataWindow(data != null);

    /// <summary>
    /// The callback runs right away, while the Action&lt;object&gt; overload stores its callback
    /// for later use by subclasses.
    /// </summary>
    public virtual void SetData(object data, Action callback)
    {
        SetData(data);
        callback.Invoke();
    }

    public virtual void SetData(object data, Action<object> callback)
    {
        SetData(data);
        this.transmitDataCallback = callback;
    }

    /// <summary>
    /// Shows the window, whereas SetData(null) hides it.
    /// </summary>
    public virtual void SetNullData() => ShowDataWindow(true);

    public virtual void ResetData()
    {

    }
	public virtual object GetData() => null;

    protected void ShowDataWindow(bool show) => window.SetActive(show);

    public bool WindowShowed => window.activeSelf;

    [SerializeField] protected GameObject window;
    protected Action<object> transmitDataCallback;

	public virtual void EditData()
	{
	}

    public virtual void OnClick()
	{
	}
}
