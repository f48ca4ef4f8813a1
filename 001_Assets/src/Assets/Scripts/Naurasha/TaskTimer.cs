using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;

namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// Progress bar for the running task. It fills from 0 over playTime minus waitOnEnd seconds,
    /// then holds full for waitOnEnd seconds before dropping back to 0.
    /// </summary>
    public class TaskTimer : MonoBehaviour
    {
        public static TaskTimer taskTimer;

        private Slider slider;              //Слайдер, отображающий прогресс выполнения задачи
        private float startTime;            //Время запуска задачи
        private float playTime;             //Рассчитанное время задачи
        private static readonly float waitOnEnd = 0.5f;         //Время между показом слайдера и задачи и сбросом слайдера в ноль

        private Image fill;

        private Color speechColor;
        private Color measureColor;

        public enum Type
        {
            Speech,
            Measure
        }

        #region Unity methods

        private void Awake()
        {
            taskTimer = this;

            slider = GetComponent<Slider>();            //Выборка слайдера
            var sliderImages = slider.GetComponentsInChildren<Image>();    //Выборка заливки
            // Finds the fill image by the child name "Fill", so renaming that child breaks the
            // colouring.
            fill = sliderImages.FirstOrDefault(t => t.name == "Fill");
            
            measureColor = new Color32(82, 151, 22, 255);
            speechColor = new Color32(83, 108, 235, 255);
        }

        private void Update()
        {
            //Двигаем слайдер
            if (!PauseController.instance.isPaused && playTime > waitOnEnd)
            {
                // The bar advances 1/playTime per second, 1/4 when playTime is 4.
                slider.value += Time.deltaTime / playTime;
                // The bar stops at (playTime − waitOnEnd)/playTime, which is 0.875 when playTime
                // is 4, reached after playTime − waitOnEnd seconds, 3.5 s.
                if (slider.value >= (playTime - waitOnEnd) / playTime)
                {
                    Stop();    //Останавливаем слайдер
                }
            }
        }
        #endregion


        //Запуск слайдера
        public void StartTimer(float time, Type type)
        {
            MissionControl.missionControl.ChangeSkipSpeedUpButtonSprite(true);
            fill.color = GetTypeColor(type);
            startTime = Time.time;
            playTime = time;
            slider.value = 0;
        }


        private void Stop()
        {
            MissionControl.missionControl.ChangeSkipSpeedUpButtonSprite(false);
            playTime = 0;
            startTime = 0;
            slider.value = 1;
            // The coroutine is started by name so the string must match Clear. The reset waits in
            // real time, so pausing does not delay it.
            StartCoroutine("Clear", waitOnEnd);
        }

        private IEnumerator Clear(float startDelay)
        {
            yield return new CustomWaitForSecondsRealtime(startDelay, () =>
            {
                slider.value = 0;
            });
        }

        private Color GetTypeColor(Type type)
        {
            switch (type)
            {
                case Type.Speech:
                    return speechColor;

                default: return measureColor;
            }
        }
    }
}
