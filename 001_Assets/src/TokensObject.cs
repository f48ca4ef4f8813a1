/*
 * Hides or removes configured components when none of their products is licensed, checked once
 * during Awake. Awake picks the action from mode, then CheckProducts asks AuthorizationController
 * about each entry's products and applies that action to the entry's script.
 */
using UnityEngine;
using System;
using Authorization;

public class TokensObject : MonoBehaviour
{
    [Serializable]
    public class ScriptWithProducts
    {
        public MonoBehaviour script;
        public StatisticsProduct[] products; 
    }
    
    [SerializeField] Mode mode;
    [SerializeField] ScriptWithProducts[] scripts; 

    Action<MonoBehaviour> showJob;

    private void Awake()
    {
        switch (mode)
        {
            case Mode.ShowManage:
                showJob = (MonoBehaviour mono) => { mono.gameObject.SetActive(false); };
                break;
            case Mode.EnableManage:
                showJob = (MonoBehaviour mono) => { Destroy(mono); };
                break;
            default:
                break;
        }
        CheckProducts();
    }
    void CheckProducts()
    {
        foreach (var item in scripts)
        {
            bool foundtoken = false;
            // An entry is acted on only if it lists at least one product and none of them is
            // licensed; an empty list leaves foundtoken false, so the script is kept.
            foreach (var product in item.products)
            {
                if (AuthorizationController.Instance.LicenseAvailable(product.ToStringEnum()))
                {
                    foundtoken = false; break;
                }
                foundtoken = true;
            }
            if (foundtoken)
            {
                showJob(item.script);
            }
        }
    }

    public enum Mode { ShowManage, EnableManage }
}
