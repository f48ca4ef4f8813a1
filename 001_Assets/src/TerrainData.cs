/*
 * Turns normalized curve points into height sections over totalPoints integer columns and samples
 * heights from them. After deserialization, TotalPointsCalculate gives each curve segment a
 * section whose width is totalPoints times its x extent. Level segments go to Devide, which splits
 * them into 3 or 4 slightly raised or lowered pieces. getCurvePoint finds the section for column x
 * and adds a linear rise, a cosine ripple, and a dip of up to fixHeight as y falls below
 * totalPoints/2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class TerrainData : ISerializationCallbackReceiver
{
    public List<Point> curve;

    public int totalPoints;

    public Point size;
    public float fixHeight = .15f;

    /// <summary>
    /// Разбиение кривой на участки
    /// </summary>
    public void TotalPointsCalculate(int totalPoints)
    {
        _sections = new List<CurveSection>();

        // Sections lie end to end. With 100 columns and curve x values 0, 0.3, 1, the first
        // section covers 0..30, and the last starts at 31 and is forced to end at 99.
        var lastStopPoint = -1;

        for (int i = 0; i < curve.Count - 1; i++)
        {
            var mediator = curve[i + 1] - curve[i];

            var startPoint = lastStopPoint + 1;
            lastStopPoint = startPoint + (int) (totalPoints * mediator.x);

            if (mediator.y == 0f)
            {
                _sections.AddRange(Devide(
                    startPoint,
                    i == curve.Count - 2 ? totalPoints - 1 : lastStopPoint,
                    curve[i].y));
                continue;
            }

            var section = new CurveSection
            {
                startPoint = startPoint,
                endPoint = i == curve.Count - 2 ? totalPoints - 1 : lastStopPoint,
                startHeight = curve[i].y,
                endHeight = curve[i + 1].y,
            };
            _sections.Add(section);
        }
    }

    /// <summary>
    /// Раздробить пологий участок на несколько случайных 
    /// </summary>
    private List<CurveSection> Devide(int startX, int endX, float height)
    {
        var result = new List<CurveSection>();
        var totalPoints = endX - startX + 1;
        // Next(3,5) yields 3 or 4 pieces. With 40 columns and 4 pieces, unitStep is 10, giving
        // 0..10, 11..21, 22..32 and 33..39.
        var cnt = _random.Next(3, 5);
        var unitStep = totalPoints / cnt;
        var x = startX - 1;
        var startHeight = height;
        for (var i = 0; i < cnt; i++)
        {
            var beginning = x + 1;
            x = beginning + unitStep;
            // Each inner height moves up to ±0.002 from the previous one, while the last piece
            // returns to the original height so it rejoins the neighbouring sections.
            var height1 = startHeight + (float) (_random.NextDouble() * 2 - 1) * FLAT_HILL;
            var section = new CurveSection
            {
                startPoint = beginning,
                endPoint = i == cnt - 1 ? endX : x,
                startHeight = startHeight,
                endHeight = i == cnt - 1 ? height : height1,
            };
            startHeight = height1;
            result.Add(section);
        }

        return result;
    }

    private CurveSection GetSection(int x)
    {
        // Sections are ordered by endPoint, so the first whose end reaches x contains it; an x
        // past the last section throws.
        for (var i = 0; i < _sections.Count; i++)
            if (x <= _sections[i].endPoint)
                return _sections[i];

        throw new Exception("Point is out of the setcions!");
    }

    public void Add(float x, float y)
    {
        curve.Add(new Point {x = x, y = y});
    }

    public float XMax =>
        curve is null || curve.Count == 0 ? 0 : curve.Select(point => point.x).Max();

    /// <summary>
    /// Математическая логика рельефа для создания ландшафта
    /// </summary>
    public float getCurvePoint(int x, int y)
    {
        var mod = y * 1f > totalPoints / 2f
            ? 0f
            : Mathf.Cos(Mathf.PI / 2 * (1 + 2 * (y - totalPoints / 2f) / totalPoints));
        var section = GetSection(x);
        var offset = section.GetOffset(x);
        var part3 = Mathf.Cos(Mathf.PI * 2 * offset + 1.13f);
        // At offset 0 the ripple term is Elevation/(2π)*(cos 1.13 - 0.43), and with cos 1.13 about
        // 0.427 it is nearly zero at each section start.
        return section.startHeight - mod * fixHeight +
               Mathf.Lerp(0, section.Elevation, offset)
               + section.Elevation / (2f * Mathf.PI) * (part3 - .43f);
    }

    private List<CurveSection> _sections;
    private const float FLAT_HILL = 0.002f;
    private readonly System.Random _random = new System.Random();

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        TotalPointsCalculate(totalPoints);
    }
}
