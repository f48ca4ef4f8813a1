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
        // Config is "geyserConfig,scale"; the first part goes to the geyser and the optional
        // second sets the X and Y scale.
        var arr = config.Split(COFIG_DIVIDER);
        
        _geyser.Configure(arr[0]);

        if (arr.Length < 2)
            return;
        
        var scale = float.Parse(arr[1], CultureInfo.InvariantCulture);
        _transform.localScale = new Vector3(scale, scale, _transform.localScale.z);
    }

    public void Reset()
    {
    }
}
