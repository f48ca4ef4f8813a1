/*
 * Binds one DeviceData to a list row showing its name, model, a type icon and a check toggle;
 * EditData copies the toggle back and passes the device to MasterSettings.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeviceGUI : DataBinded
{
    [SerializeField] private Text name;
    [SerializeField] private Text model;
    [SerializeField] private Toggle _toggle;
    [SerializeField] private Image _image;
    [SerializeField] private Sprite pc;
    [SerializeField] private Sprite tablet;

    private DeviceData _data;

    public override void SetData(object data)
    {
        _data = data as DeviceData;
        base.SetData(_data);

        // Data that is not a DeviceData is stored as null and leaves the row unchanged.
        if (_data == null) return;

        name.text = _data.name;
        model.text = _data.model;
        // Type "Handheld" gets the tablet sprite, and any other value gets the PC sprite.
        _image.sprite = _data.type == "Handheld" ? tablet : pc;
        _toggle.isOn = _data.isChecked;
    }

    public override object GetData()
    {
        return _data;
    }

    public override void EditData()
    {
        _data.isChecked = _toggle.isOn;
        MasterSettings.Instance.EditDeviceData(_data);
    }
}
