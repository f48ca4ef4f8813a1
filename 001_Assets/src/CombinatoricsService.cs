using UnityEngine;

public static class CombinatoricsService
{
    /// <summary>
    /// Вычищает факториал
    /// </summary>
    /// <param name="number">входное значение </param>
    /// <returns>полученное значение</returns>
    public static uint Factorial(uint number)
    {
        // uint overflow: results above 12! wrap around.
        if (number == 0)
        {
            return 1;
        }

        return number * Factorial(number - 1);
    }

    /// <summary>
    /// Вычисляет количество вариантов сочитаний без повторения
    /// </summary>
    /// <param name="sample">Выборка</param>
    /// <param name="maxElements">Количество элементов</param>
    /// <returns></returns>
    public static uint CalculateCombinationWithoutRepeat(uint sample, uint maxElements)
    {
        // если выборка равна словарному запасу: то 1 сочитание
        if (sample == maxElements)
        {
            // Checked before sample == 0, so C(0,0) gives 1.
            return 1;
        }

        // если выборка равна 0: то 0 сочитание
        if (sample == 0)
        {
            return 0;
        }

        // если выборка равна 1: то выместо сочитания весь словарный запас
        if (sample == 1)
        {
            // When sample is greater than maxElements, the uint subtraction below wraps around.
            return maxElements;
        }

        // вычилсяем количество сочитаний без повторения
        ulong combinations = 1;
        for (uint index = 1; index <= sample; ++index)
        {
            // Each step is an exact integer: after step i the value is C(n-k+i, i), e.g. C(5,2):
            // 1*4/1=4, then 4*5/2=10.
            combinations = combinations * (maxElements - sample + index) / index;
        }

        // Results above uint range are truncated.
        return (uint) combinations;
    }
}
