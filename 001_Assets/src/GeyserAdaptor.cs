/*
 * Splits the config at a comma and hands the first part to Geyser.Configure; an optional second
 * part sets the x and y scale of the linked transform and keeps z. For example, "12-4,1.5".
 */
using System;
using System.Globalization;
using UnityEngine;

public class GeyserAdaptor : MonoBehaviour, IConfigurable
{
    [SerializeField] private Geyser _geyser;
    [SerializeField] private Transform _transform;
    private const char COFIG_DIVIDER = ',';

    public void Configure(string config)
    {
        var configParts = config.Split(COFIG_DIVIDER);
        
        _geyser.Configure(configParts[0]);

        if (configParts.Length < 2)
            return;
        
        var scale = float.Parse(configParts[1], CultureInfo.InvariantCulture);
        _transform.localScale = new Vector3(scale, scale, _transform.localScale.z);
    }

    public void Reset()
    {
    }
}
