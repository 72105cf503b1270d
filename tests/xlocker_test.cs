/*
 * Shows that get_lock succeeds only while no other xlocker holds the lock, does not succeed twice
 * even for its holder, and that release_lock lets the next locker take it.
 */
using Xunit;

namespace g
{
    public class xlocker_test
    {
        [Fact]
        public void second_locker_waits_for_the_first_to_release()
        {
            var first = new xlocker();
            var second = new xlocker();
            Assert.True(first.get_lock());
            Assert.False(first.get_lock());
            Assert.False(second.get_lock());
            first.release_lock();
            Assert.True(second.get_lock());
            second.release_lock();
        }
    }
}
