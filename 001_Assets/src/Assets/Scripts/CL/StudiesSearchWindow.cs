/*
 * A Unity component that calls UpdateWindow, and through it UpdateStudyList, each time it is
 * enabled; its search filter is assigned in the Inspector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class StudiesSearchWindow : MonoBehaviour
    {
        [SerializeField] private SearchStudiesFilter searchStudiesFilter;

        void OnEnable()
        {
            UpdateWindow();
        }

        public void UpdateWindow()
        {
            UpdateStudyList();
        }

        void UpdateStudyList()
        {
        }

    }
}
