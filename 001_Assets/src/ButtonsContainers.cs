/*
 * Holds an inspector-filled list of ButtonsContainer objects and returns one by zero-based index;
 * an index out of range throws.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Коллекция контейнеров кнопок
/// </summary>
public class ButtonsContainers : MonoBehaviour
{
    [SerializeField] private List<ButtonsContainer> containers;

    public ButtonsContainer ChooseContainer(int number)
    {
        return containers[number];
    }
}
