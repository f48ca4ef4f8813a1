/*
 * Builds a level boundary segment between two configured points and detects the balloon crossing
 * it. Configure parses the endpoints, and Start waits briefly before moving, stretching and
 * rotating the RectTransform and box collider to span the segment. Entering the trigger reports
 * the balloon as outside the level. Leaving it casts a ray along the border and calls
 * BaloonAfterAbroadLevel only if that ray meets a balloon body part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System.Globalization;

namespace Assets.Scripts.Baloon
{
    public class LevelBorder : MonoBehaviour, IConfigurable
    {
        [SerializeField]
        private float startX;

        [SerializeField]
        private float startY;

        [SerializeField]
        private float finishX;

        [SerializeField]
        private float finishY;

        [SerializeField]
        private bool upBorder;

        [SerializeField]
        private LayerMask layerMask;

        [SerializeField]
        private BoxCollider borderCollider;

        [SerializeField]
        List<Transform> transforms; // 0, 1 - вехний борд, 2, 3 - нижний борд

        private readonly char DELIMITER = ',';
        private float currentDeltaX;
        private float currentDeltaY;

        private float borderOffsetX = 2f;
        private float borderOffsetY = 4f;

        private RectTransform rectTransform;

        /// <summary>
        /// This is the segment midpoint in local space; for example, start (0,0) and finish (4,3)
        /// give (2, 1.5).
        /// </summary>
        private Vector3 CurrentPosition => new Vector3(startX + currentDeltaX * 0.5f, startY + currentDeltaY * 0.5f, gameObject.transform.localPosition.z);
        /// <summary>
        /// Angle in radians of the border line; a vertical line (zero X delta) gives a right angle
        /// rather than dividing by zero.
        /// </summary>
        private float CurrentRotation => currentDeltaX == 0 ? Convert.ToSingle(Math.PI / 2) : Convert.ToSingle(Math.Atan(Convert.ToDouble(currentDeltaY / currentDeltaX)));

       
        /// <summary>
        /// Needs at least five comma-separated fields in the order startX, finishX, startY,
        /// finishY, side, with invariant-culture decimals; "0,4,0,3,up" gives start (0,0), finish
        /// (4,3) and an upper border, and any side other than "up" gives a lower border.
        /// </summary>
        public void Configure(string config)
        {
            var parts = config.Split(DELIMITER).ToList();
            startX = float.Parse(parts[0], CultureInfo.InvariantCulture);
            finishX = float.Parse(parts[1], CultureInfo.InvariantCulture);
            startY = float.Parse(parts[2], CultureInfo.InvariantCulture);
            finishY = float.Parse(parts[3], CultureInfo.InvariantCulture);
            upBorder = parts[4] == "up";
        }

        public void Reset() { }

        private IEnumerator Start()
        {
            // Geometry is read after 0.2 s of unscaled time, so a Configure call before then still
            // takes effect, even with time scale at zero.
            yield return new WaitForSecondsRealtime(0.2f);
            {
                currentDeltaX = finishX - startX;
                currentDeltaY = finishY - startY;

                gameObject.transform.localPosition = CurrentPosition;

                rectTransform = (RectTransform)transform;
                // The width becomes the segment length, so deltas 4 and 3 give 5.
                rectTransform.sizeDelta = new Vector2(Mathf.Sqrt(Mathf.Pow(currentDeltaX, 2) + Mathf.Pow(currentDeltaY, 2)), rectTransform.sizeDelta.y);

                // Rotate adds to the current rotation; from zero, deltas 4 and 3 give atan(0.75),
                // about 36.87 degrees.
                gameObject.transform.Rotate(0, 0, CurrentRotation * 180 / Convert.ToSingle(Math.PI));

                borderCollider.size = new Vector3(Mathf.Sqrt(Mathf.Pow(currentDeltaX, 2) + Mathf.Pow(currentDeltaY, 2)), borderCollider.size.y, 50);
            }
            yield break;
        }


        public void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag(AirBaloonController.instance.BALOON_TAG))
                return;

            // This skips reporting again while the controller already flags the balloon as
            // outside.
            if (AirBaloonController.instance.abroadLevel)
                return;
            AirBaloonController.instance.BaloonAbroadLevel();
        }

        public void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag(AirBaloonController.instance.BALOON_TAG))
                return;

            // Upper borders use transforms 0 and 1 shifted down by 4, and lower borders use 2 and
            // 3 shifted up by 4. Both ends are pushed 2 units outward in x.
            var startX = upBorder ? transforms[0].position.x - borderOffsetX : transforms[2].position.x - borderOffsetX;
            var finishX = upBorder ? transforms[1].position.x + borderOffsetX : transforms[3].position.x + borderOffsetX;

            var startY = upBorder ? transforms[0].position.y - borderOffsetY : transforms[2].position.y + borderOffsetY;
            var finishY = upBorder ? transforms[1].position.y - borderOffsetY : transforms[3].position.y + borderOffsetY;

            Vector3 startPosition = new Vector3(startX, startY, AirBaloonController.instance.gameObject.transform.position.z);
            Vector3 finishPosition = new Vector3(finishX, finishY, AirBaloonController.instance.gameObject.transform.position.z);

            var hits = Physics.RaycastAll(new Ray(startPosition, finishPosition - startPosition), Mathf.Infinity, layerMask);

            if (hits.Any(hit => hit.collider != null && AirBaloonController.instance.BODY_TAGS.Any(hit.collider.CompareTag)))
                AirBaloonController.instance.BaloonAfterAbroadLevel();
        }
    }
}
