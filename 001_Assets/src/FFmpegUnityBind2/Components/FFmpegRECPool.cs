/*
 * Hands out webcam recorders from a serialized list, reusing an idle one or cloning the first
 * entry when every recorder is busy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FFmpegUnityBind2.Components
{
    internal class FFmpegRECPool : MonoBehaviour
    {
        [SerializeField]
        List<FFmpegRECforWebcam> recorders;

        public FFmpegRECforWebcam GetWhichIdle()
        {
            // Unity's bool conversion skips destroyed entries, so only live recorders in the Idle
            // state qualify.
            var recorder = recorders.FirstOrDefault(r => r && r.State == FFmpegRECState.Idle);
            if (recorder)
            {
                return recorder;
            }
            // If no recorder is idle, the first entry is cloned as a template; an empty list makes
            // First throw.
            recorder = Instantiate(recorders.First());
            recorders.Add(recorder);
            return recorder;
        }
    }
}
