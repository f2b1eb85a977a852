using Android.App;
using zenneTo;
using zenneTo.Droid;

namespace zenneTo
{
    public class AndroidStartup
    {
        int totalCtr = 0;


        public AndroidStartup()
        {
            Starting();
        }

        void Starting()
        {

            Application.Context.StartActivity(typeof(MainActivity));

           
        }
    }
}
