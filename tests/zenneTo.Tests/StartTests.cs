/*
 * Boots a fresh phone without a stored group and checks that it reaches MainActivity, posts the
 * foreground service's notification and logs no error.
 */
using System.Linq;
using System.Threading.Tasks;
using Phone;
using Xunit;

namespace zenneTo.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task AppStartReachesMainActivityAndForegroundService()
        {
            await TestApp.StartAsync();

            Assert.IsType<zenneTo.Droid.MainActivity>(Handset.CurrentActivity);
            Assert.True(await TestApp.WaitFor(() => Handset.Notifications.Any(n => n.StartsWith("ZenneTo:"))));
            Assert.Empty(Handset.Errors);
        }
    }
}
