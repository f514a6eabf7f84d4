/*
 * Checks that AOLProjectObjectLock is exclusive: while it is held, a second ObtainLock returns the
 * localized failure message, and after UnLock it succeeds again.
 */
using AlbeDex.WindowsClientAppContent;
using Xunit;

namespace AlbeDex.Tests
{
    public class ProjectObjectLockTests
    {
        [Fact]
        public void SecondLockFailsUntilUnlocked()
        {
            Assert.Equal("", AOLProjectObjectLock.ObtainLock(false));
            try
            {
                Assert.Equal(AOLLocalization.Properties.Resources.FailedToObtainALockToCallAlbeDexServicePleaseTryLater,
                    AOLProjectObjectLock.ObtainLock(false));
            }
            finally
            {
                // UnLock sits in finally, so a failed assertion cannot leave the lock held.
                AOLProjectObjectLock.UnLock();
            }
            Assert.Equal("", AOLProjectObjectLock.ObtainLock(false));
            AOLProjectObjectLock.UnLock();
        }
    }
}
