/*
 * Fills a device title with a copy of another image's sprite and a name, then adds the given
 * callback to the Button on this same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.CL.UI
{
    public class TitleDeviceInitializer : MonoBehaviour
    {
        [SerializeField] private Image imageOfDevice;
        [SerializeField] private TextMeshProUGUI nameOfDevice;

        public void InitializeSensorBlockTitleDevice(Image imageOfTitleDevice, string nameofTitleDevice, UnityEngine.Events.UnityAction btnCallback)
        {
            imageOfDevice.sprite = imageOfTitleDevice.sprite;
            nameOfDevice.text = nameofTitleDevice;
            // GetComponent needs a Button on this GameObject.
            GetComponent<Button>().onClick.AddListener(btnCallback);
        }
    }
}
