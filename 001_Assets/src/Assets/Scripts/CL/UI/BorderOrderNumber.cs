/*
 * Holds an order number and hands it to clickCallback when OnClick runs; the callback must be
 * assigned first, because invoking a null delegate throws.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class BorderOrderNumber : MonoBehaviour
    {
        private int orderNumber;

        public Action<int> clickCallback;

        public void SetOrderNumber(int number)
        {
            orderNumber = number;
        }

        public int GetOrderNumber(int number)
        {
            return orderNumber;
        }

        public void OnClick()
        {
            clickCallback.Invoke(orderNumber);
            
        }
    }
}
