/*
 * Times a fixed-length transition against SkinHelper2's animation clock: startAnimationTimer
 * records the start, and either Process method reports true once more than animationDuration
 * seconds have passed.
 */
namespace GBPVRX2
{
    public class AnimationHelper
    {
        protected double animationStartTime;
        protected double animationDuration = 0.3; // 0.3 seconds

        public AnimationHelper()
        {
        }

        public void startAnimationTimer()
        {
            animationStartTime = SkinHelper2.GetAnimationTime();
        }
        public bool ProcessActivation(System.Collections.ArrayList renderList)
        {
            // Both methods measure elapsed time the same way; e.g. started at 10.0 and checked at
            // 10.31, 0.31 exceeds 0.3 and the result is true.
            double aniPos = SkinHelper2.GetAnimationTime() - animationStartTime;
            
            if (aniPos > animationDuration)
            {
                return true;
            }

            return false;
        }

        public bool ProcessDeactivation(System.Collections.ArrayList renderList)
        {
            double aniPos = SkinHelper2.GetAnimationTime() - animationStartTime;

            if (aniPos > animationDuration)
            {
                return true;
            }

            return false;
        }
    }
}
