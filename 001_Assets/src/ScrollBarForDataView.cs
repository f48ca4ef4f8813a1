/*
 * Implements the data-view scroll interface with empty bodies, so setting up, jumping to either
 * end or showing the slider does nothing here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScrollBarForDataView : MonoBehaviour, IScrollElementDataView
{
    [SerializeField] private Scrollbar scrollbar;

    #region Public methods
    /// <summary>
    /// Virtual so a subclass can supply the setup.
    /// </summary>
    public virtual void SetUp<D, M>(List<D> dataElements, List<M> viewElements)
        where D: class
        where M: DataHolderGUI<D>
    {

    }

    public void GoToBeginning()
    {
       
    }

    public void GoToEnd()
    {
        
    }

    protected void ShowSlider(bool show)
    {

    }
    #endregion
}
