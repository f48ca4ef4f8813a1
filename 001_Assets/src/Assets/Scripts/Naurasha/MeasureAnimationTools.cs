using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// Borders of one task's reaction animations, read from tag data; Id is the task id, or the
    /// default entry's name.
    /// </summary>
    public interface IAnimationBordersData
    {
        string Id { get; }
    }

    public static class MeasureAnimationTools
    {
        /// <summary>
        /// The borders given for the task, else the default entry; throws when the data has neither.
        /// </summary>
        public static T GetBordersData<T>(HashSet<T> animationBorders, string taskId, string defaultBordersId) where T : IAnimationBordersData
        {
            foreach (var borders in animationBorders)
            {
                if (borders.Id == taskId)
                    return borders;
            }
            return animationBorders.First(borders => borders.Id == defaultBordersId);
        }
    }
}
