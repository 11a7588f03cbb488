using System.Collections;
using System.Threading;
using GBPVRX2;
using Xunit;

namespace GBPVR.Tests
{
    public class AnimationTests : SkinTest
    {
        [Fact]
        public void ActivationAndDeactivationAreDoneAfterTheirDuration()
        {
            AnimationHelper animation = new AnimationHelper();
            animation.startAnimationTimer();
            Assert.False(animation.ProcessActivation(new ArrayList()));
            Assert.False(animation.ProcessDeactivation(new ArrayList()));
            Thread.Sleep(350);
            Assert.True(animation.ProcessActivation(new ArrayList()));
            Assert.True(animation.ProcessDeactivation(new ArrayList()));
        }
    }
}
